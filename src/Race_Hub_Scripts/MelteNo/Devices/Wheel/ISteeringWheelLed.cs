namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    /// <summary>
    /// A steering wheel led that can be sent with its priorities
    /// </summary>
    public interface ISteeringWheelLed
    {
        /// <summary>
        /// Usb command with the led's colours and priorities
        /// </summary>
        byte[] ToPrioritiesUsbCommand(uint bufferSize);
    }
}
