namespace Race_Hub_Scripts.MelteNo.XML
{
    /// <summary>
    /// Keeps the profiles of one device type, loaded from and saved to xml files
    /// </summary>
    public interface IDeviceProfileManager
    {
    }
}
