namespace Race_Hub_Scripts.MelteNo.XML
{
    /// <summary>
    /// A device profile that also records which device it was made for
    /// </summary>
    public interface IRenroTorDeviceProfileXMLWithClass : IRenroTorDeviceProfileXML
    {
    }
}
