namespace Race_Hub_Scripts.MelteNo.XML
{
    /// <summary>
    /// What an imported or exported xml file holds
    /// </summary>
    public enum XmlImportExportType
    {
        Profile,
        Preset
    }
}
