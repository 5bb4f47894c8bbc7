namespace QuavaVex.MelteNo.Devices.Wheel
{
    /// <summary>
    /// Collection byte of the LED commands; the LED commands go through the general collection.
    /// </summary>
    public enum USB_REPORT_COLLECTION_TYPE : byte
    {
        LED = 0x02
    }
}
