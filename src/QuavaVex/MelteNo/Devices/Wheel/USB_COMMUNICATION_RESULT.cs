namespace QuavaVex.MelteNo.Devices.Wheel
{
    /// <summary>
    /// First byte of a reply. Success is 2, the same as CommunicationResult.Success.
    /// </summary>
    public enum USB_COMMUNICATION_RESULT : byte
    {
        USB_COMMUNICATION_SUCCESS = 0x02
    }
}
