/*
 * Concrete Forte Formula wheel. It gives the base wheel a fixed name, UI name and identifier, plus
 * the HID path fragments used to recognise it. All protocol, LED and input logic comes from the
 * base class, with a 64-byte buffer.
 */
using QuavaVex.MelteNo;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.MelteNo.DataObjects;
using System.Collections.Generic;

namespace QuavaVex.MelteNo.Devices.Wheel
{
    public class RenroTorSteeringWheelForteFormula : RenroTorSteeringWheel
    {
        private static string Name => "Forte Formula Wheel";
        private static string UiName => "Forte Formula";
        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;
        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;
        /// <summary>
        /// HID instance-path fragments that identify this model. Both entries refer to the same
        /// collection.
        /// </summary>
        public static string[] DeviceIds => new string[]
        {
            "vid_2433&pid_f200&rev_0200&col02",
            "vid_2433&pid_f201&rev_0200&col02",
        };

        /// <summary>
        /// One shared static instance, returned by both GetDeviceIdentifier and
        /// GetSteeringWheelIdentifier.
        /// </summary>
        private static RenroTorSteeringWheelIdentifier DeviceIdentifier { get; } = new RenroTorSteeringWheelIdentifier(
            SimDeviceType.SteeringWheel,
            SimDeviceClass.Forte,
            SimDeviceManufacturer.Calvelin,
            SimDeviceWheelType.Formula);

        /// <summary>
        /// Fixes the buffer size at 64. The other arguments pass straight through.
        /// </summary>
        public RenroTorSteeringWheelForteFormula(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
            : base(USBPath, writeHandle, readHandle, 64, gamepadSafeFileHandles)
        {
        }

        public override SimDeviceType GetSupportedDeviceType()
        {
            return SimDeviceType;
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

        public override RenroTorSteeringWheelIdentifier GetSteeringWheelIdentifier()
        {
            return DeviceIdentifier;
        }
    }
}
