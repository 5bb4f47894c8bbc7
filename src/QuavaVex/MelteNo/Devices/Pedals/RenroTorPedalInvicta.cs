namespace QuavaVex.MelteNo.Devices.Pedals
{
    using System.Collections.Generic;
    using Microsoft.Win32.SafeHandles;
    using Race_Hub_Scripts.MelteNo.DataObjects;

    /// <summary>
    /// Invicta pedal set: throttle, brake and an optional clutch.
    /// </summary>
    public class RenroTorPedalInvicta : RenroTorPedal
    {
        /// <summary>
        /// Name and UiName hold the same text, so GetDeviceName and GetDeviceUiName return equal
        /// strings.
        /// </summary>
        private static string Name => "Invicta Pedals";
        private static string UiName => "Invicta Pedals";

        /// <summary>
        /// HID instance id fragment matched to recognise this model.
        /// </summary>
        public static string[] DeviceIds => new string[]
        {
            "vid_2433&pid_f100&rev_0200&col02",
        };

        /// <summary>
        /// One identifier instance is shared by every Invicta pedal, and GetDeviceIdentifier always
        /// returns that same object.
        /// </summary>
        private static RenroTorDeviceIdentifier DeviceIdentifier { get; } = new RenroTorDeviceIdentifier(
            SimDeviceType.Pedal,
            SimDeviceClass.Invicta,
            SimDeviceManufacturer.Calvelin);

        /// <summary>
        /// The 64 is fixed for this model and never comes from the caller. Without gamepad handles
        /// the base receives null.
        /// </summary>
        public RenroTorPedalInvicta(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
            : base(USBPath, writeHandle, readHandle, 64, gamepadSafeFileHandles)
        {
        }

        public override string GetDeviceName()
        {
            return Name;
        }

        public override string GetDeviceUiName()
        {
            return UiName;
        }

        public override RenroTorDeviceIdentifier GetDeviceIdentifier()
        {
            return DeviceIdentifier;
        }
    }
}
