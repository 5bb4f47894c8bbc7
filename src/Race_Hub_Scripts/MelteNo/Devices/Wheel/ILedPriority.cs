namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    /// <summary>
    /// Priority data of a led or a led group that a priority handler hands to the device
    /// </summary>
    public interface ILedPriority
    {
    }
}
