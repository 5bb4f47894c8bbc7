// Stands in for hid.dll (Windows HID): the HID device interface class.
namespace Win32
{
    using System;

    using Hardware.Hid;

    public static class Hid
    {
        public static void HidD_GetHidGuid(out Guid hidGuid)
        {
            hidGuid = HidStack.HidInterfaceGuid;
        }
    }
}
