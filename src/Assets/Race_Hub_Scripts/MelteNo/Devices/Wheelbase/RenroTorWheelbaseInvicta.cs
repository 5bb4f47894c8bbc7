using QuavaVex.MelteNo;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.MelteNo.DataObjects;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.MelteNo.Devices.Wheelbase
{
    /// <summary>
    /// Invicta wheelbase. Its identity and strings come from static members.
    /// </summary>
    public class RenroTorWheelbaseInvicta : RenroTorWheelbase
    {
        /// <summary>
        /// Name and UiName are fixed for the class, so every Invicta instance reports the same
        /// strings.
        /// </summary>
        private static string Name => "Invicta Wheelbase";
        private static string UiName => "Invicta";
        /// <summary>
        /// HID instance id fragments matched to recognise this model.
        /// </summary>
        public static string[] DeviceIds => new string[]
        {
            "vid_2433&pid_f300",
        };

        /// Motor torque constant in Nm/A.
        private const float TorqueConstant = 1.5f;

        /// <summary>
        /// One identifier is shared by all instances, and GetSupportedDeviceType reads its
        /// DeviceType, so the two always agree.
        /// </summary>
        private static RenroTorDeviceIdentifier DeviceIdentifier { get; } = new RenroTorDeviceIdentifier(
            SimDeviceType.Wheelbase,
            SimDeviceClass.Invicta,
            SimDeviceManufacturer.Calvelin);

        public RenroTorWheelbaseInvicta(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
            : base(USBPath, writeHandle, readHandle, BufferSize, gamepadSafeFileHandles)
        {
        }

        /// <summary>
        /// Torque in Nm is this constant times the motor current in A; for example, 2 A gives 3 Nm.
        /// </summary>
        public override float GetTorqueConstant()
        {
            return TorqueConstant;
        }

        public override SimDeviceType GetSupportedDeviceType()
        {
            return DeviceIdentifier.DeviceType;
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
