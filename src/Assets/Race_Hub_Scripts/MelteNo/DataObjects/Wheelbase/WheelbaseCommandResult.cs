namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    /// <summary>
    /// How the wheelbase took a command (WheelbaseCommandHeader.Result of a reply; 0 in a command).
    /// </summary>
    public enum WheelbaseCommandResult : byte
    {
        Done = 0,
        /// A read-only profile, an index it does not have, a full profile list or a wrong challenge value.
        Refused = 1,
        UnknownCommand = 2
    }
}
