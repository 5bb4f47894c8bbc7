namespace QuavaVex.MelteNo.Manager
{
    using System.Collections.Generic;

    /// <summary>
    /// The USB id fragments and the name that one device class declares.
    /// </summary>
    public class DeviceIdsHolder
    {
        public readonly IEnumerable<string> deviceIds;
        public readonly string deviceName;

        public DeviceIdsHolder(IEnumerable<string> deviceIds, string deviceName)
        {
            this.deviceIds = deviceIds;
            this.deviceName = deviceName;
        }
    }
}
