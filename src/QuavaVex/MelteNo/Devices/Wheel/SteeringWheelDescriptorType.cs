namespace QuavaVex.MelteNo.Devices.Wheel
{
    /// <summary>
    /// HID layout the wheel reports its inputs in: three gamepad collections (the default) or one gamepad with every input.
    /// </summary>
    public enum SteeringWheelDescriptorType : byte
    {
        ThreeGamepads,
        OneGamepad
    }
}
