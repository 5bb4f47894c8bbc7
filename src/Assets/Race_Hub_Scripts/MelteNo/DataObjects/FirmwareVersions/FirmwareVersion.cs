namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions
{
    using QuavaVex.Services.SoftwareUpdate;

    /// <summary>
    /// The firmware a device reports, and how it compares with the newest one online.
    /// </summary>
    public abstract class FirmwareVersion
    {
        public UpdateState UpdateState { get; set; } = UpdateState.Unknown;

        public abstract string PresentableString { get; }
    }
}
