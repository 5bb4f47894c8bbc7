namespace QuavaVex.Services.Analog.Enums
{
    /// <summary>
    /// HID collection a command goes to; General is the command collection (report id 2).
    /// </summary>
    public enum DeviceCollection
    {
        General = 2
    }
}
