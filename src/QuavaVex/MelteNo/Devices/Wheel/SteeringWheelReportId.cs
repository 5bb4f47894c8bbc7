namespace QuavaVex.MelteNo.Devices.Wheel
{
    /// <summary>
    /// HID report ids of the gamepad collections, the same as their collection numbers (collection 2 is the command collection).
    /// </summary>
    public enum SteeringWheelReportId : byte
    {
        GamepadCol1 = 0x01,
        GamepadCol2 = 0x03,
        GamepadCol3 = 0x04
    }
}
