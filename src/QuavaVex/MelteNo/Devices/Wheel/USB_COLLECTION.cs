namespace QuavaVex.MelteNo.Devices.Wheel
{
    /// <summary>
    /// Report id of the wheel's command collection; every command and every reply starts with it.
    /// </summary>
    public enum USB_COLLECTION : byte
    {
        USB_COLLECTION_GENERAL = 0x02
    }
}
