namespace QuavaVex.MelteNo.Devices.Wheel
{
    /// <summary>
    /// Direction of a hat switch as the low nibble of the HID report: 0 is centred, then clockwise from up.
    /// </summary>
    public enum HatSwitchInput : byte
    {
        Centered,
        Up,
        UpRight,
        Right,
        DownRight,
        Down,
        DownLeft,
        Left,
        UpLeft
    }
}
