namespace Race_Hub_Scripts.MelteNo.XML
{
    /// <summary>
    /// A loaded profile with the file it is saved to
    /// </summary>
    public class DeviceProfileXmlContainer<T> where T : IRenroTorDeviceProfileXML
    {
        public T ProfileXML { get; }

        public string ProfilePath { get; }

        public DeviceProfileXmlContainer(T profileXml, string path)
        {
            ProfileXML = profileXml;
            ProfilePath = path;
        }
    }
}
