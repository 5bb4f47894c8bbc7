// Stands in for setupapi.dll (Windows device installation functions): lists the interfaces of the HID class that the
// stand-in's HID stack has present.
namespace Win32
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;

    using Hardware.Hid;

    public static class SetupApi
    {
        public const uint DIGCF_PRESENT = 0x02;
        public const uint DIGCF_DEVICEINTERFACE = 0x10;

        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        // Device information sets: the interface paths present when the set was made.
        private static readonly ConcurrentDictionary<IntPtr, string[]> sets = new ConcurrentDictionary<IntPtr, string[]>();
        private static int lastSet;

        public static IntPtr SetupDiGetClassDevs(ref Guid classGuid, string enumerator, IntPtr hwndParent, uint flags)
        {
            var set = new IntPtr(Interlocked.Increment(ref lastSet));
            sets[set] = classGuid == HidStack.HidInterfaceGuid ? HidStack.PresentInterfacePaths() : new string[0];
            return set;
        }

        public static bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData, ref Guid interfaceClassGuid, uint memberIndex, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData)
        {
            if (!sets.TryGetValue(deviceInfoSet, out var paths))
                return Kernel32.Fail(Kernel32.ERROR_INVALID_HANDLE);
            if (memberIndex >= paths.Length)
                return Kernel32.Fail(Kernel32.ERROR_NO_MORE_ITEMS);

            deviceInterfaceData.InterfaceClassGuid = interfaceClassGuid;
            deviceInterfaceData.Reserved = new IntPtr(memberIndex);
            return true;
        }

        /// <summary>
        /// The buffer size is ignored: the path is always filled in and true returned, where
        /// setupapi fails with ERROR_INSUFFICIENT_BUFFER when the buffer is too small.
        /// </summary>
        public static bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData, ref SP_DEVICE_INTERFACE_DETAIL_DATA deviceInterfaceDetailData, uint deviceInterfaceDetailDataSize, out uint requiredSize, IntPtr deviceInfoData)
        {
            requiredSize = 0;
            if (!sets.TryGetValue(deviceInfoSet, out var paths))
                return Kernel32.Fail(Kernel32.ERROR_INVALID_HANDLE);

            deviceInterfaceDetailData.DevicePath = paths[(int)deviceInterfaceData.Reserved];
            requiredSize = (uint)(4 + 2 * (deviceInterfaceDetailData.DevicePath.Length + 1));
            return true;
        }

        public static bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet)
        {
            return sets.TryRemove(deviceInfoSet, out _) || Kernel32.Fail(Kernel32.ERROR_INVALID_HANDLE);
        }
    }
}
