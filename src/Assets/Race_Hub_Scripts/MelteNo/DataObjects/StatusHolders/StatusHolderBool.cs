namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.StatusHolders
{
    /// <summary>
    /// One status bit of a device.
    /// </summary>
    public class StatusHolderBool
    {
        public bool Status { get; set; }

        public StatusHolderBool()
        {
        }

        public StatusHolderBool(bool status)
        {
            Status = status;
        }
    }
}
