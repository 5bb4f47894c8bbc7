/*
 * Defines the vocabulary for attached devices: compatibility results, LED and display versions,
 * device class, manufacturer, type and wheel type, the device contract, the hardware id numbering,
 * and the wheel's command codes and packed byte structs. Several wheel enums name USB commands,
 * and LED_COMMANDS_ENUM values are cast to bytes when the switch LED commands are built, so
 * inserting a member there shifts every later code.
 */
namespace QuavaVex.MelteNo
{
    /// <summary>
    /// The default value 0 is Incompatible, and the compatible case is last.
    /// </summary>
    public enum Compatible
    {
        Incompatible,
        NeedFirmwareUpdate,
        NeedSoftwareUpdate,
        isCompatible
    }

    public enum ExternalLedVersion
    {
        No,
        NonRGB,
        RGB1
    }

    public enum RGBVersion
    {
        NonRGB,
        RGB1
    }

    public enum RaceLCDFeatureVersion
    {
        fv1_0,
        fv2_0,
        fv2_1,
        fv2_2,
        fv2_3
    }

    public enum RaceLCDHardwareVersion
    {
        RaceLCDv1,
        RaceLCDv2,
        RaceLCDv2RGB,
        CSX1,
        CSX2,
        GTX
    }

    public enum SimDeviceClass
    {
        Invicta,
        Forte,
        LaPrima
    }

    public enum SimDeviceManufacturer
    {
        Calvelin,
        Tellaza,
        DorbeNix
    }

    public enum SimDeviceType
    {
        SteeringWheel,
        Wheelbase,
        Pedal,
        GearShifter,
        Handbrake,
        ButtonBox,
        Display,
        MotionRig,
        None
    }

    public enum SimDeviceWheelType
    {
        Formula,
        GT
    }
}

namespace QuavaVex.MelteNo.Devices
{
    using System;

    /// <summary>
    /// Extends IDisposable, so whoever holds a device must dispose it. GetDeviceIdentifier returns
    /// the type, class and manufacturer triple, which compares by value.
    /// </summary>
    public interface IRenroTorDevice : IDisposable
    {
        int NUMBER_OF_ANALOG_PINS { get; }
        SimDeviceType GetSupportedDeviceType();
        string GetDeviceName();
        Race_Hub_Scripts.MelteNo.DataObjects.RenroTorDeviceIdentifier GetDeviceIdentifier();
        string GetDeviceUSBPath();
        int GetDeviceHashId();
        string GetFirmwareString();
    }

    /// <summary>
    /// No member is 0 or 5. The numbers differ from RenroTorPedalHardwareId for DorbeNix (6 here, 7
    /// there), so convert between the two by name, not by casting.
    /// </summary>
    public enum RenroTorDeviceHardwareId
    {
        Invicta = 1,
        Forte = 2,
        Tellaza = 3,
        LaPrima = 4,
        DorbeNix = 6,
        TonyKanaan = 7,
        Pagani = 8
    }
}

namespace QuavaVex.MelteNo.Devices.Pedals
{
    public enum ProcessorType
    {
        PIC,
        STM
    }

    /// <summary>
    /// Implicit values 0 to 7 with Default as 0. InvictaS and ForteS take 5 and 6, which shifts
    /// DorbeNix to 7.
    /// </summary>
    public enum RenroTorPedalHardwareId
    {
        Default,
        Invicta,
        Forte,
        Tellaza,
        LaPrima,
        InvictaS,
        ForteS,
        DorbeNix
    }
}

namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Byte-sized, so it takes one byte in a packed layout. The default 0 is CHECKING.
    /// </summary>
    public enum ANALOG_CONNECTION : byte
    {
        CHECKING,
        CONNECTED,
        DISCONNECTED
    }

    /// <summary>
    /// Codes are implicit, 0 to 9 in declaration order, with the setters before the getters.
    /// </summary>
    public enum BUTON_COMMANDS_ENUM
    {
        USB_ROTARY_SET_MODE,
        USB_UNIT_SET_MODE_AND_BP,
        USB_UNIT_SET_MODE,
        USB_UNIT_SET_BPOINT,
        USB_UNIT_SET_LINK,
        USB_ROTARY_GET_MODE,
        USB_UNIT_GET_CONNECT,
        USB_UNIT_GET_MODE,
        USB_UNIT_GET_BPOINT,
        USB_UNIT_GET_LINK
    }

    public enum ENCODER_ENUM
    {
        ENCODER_NO_CHANGE,
        ENCODER_CW,
        ENCODER_CCW
    }

    /// <summary>
    /// Pack = 1 with three byte fields gives a three-byte struct with no padding, laid out in the
    /// order MAJOR, MINOR, BUILD.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FW_VERSION_STRUCT
    {
        public byte MAJOR;
        public byte MINOR;
        public byte BUILD;
    }

    /// <summary>
    /// Request codes run from 1 to 16, with no member at 0.
    /// </summary>
    public enum GetAnalogOptionRequest_tag
    {
        Get_Analog_Sensitivity = 1,
        Get_Launch_control = 2,
        Get_Calibration_Max = 3,
        Get_Calibration_Min = 4,
        Get_Launch_Biting_Point = 5,
        Get_Analog_Mode = 6,
        Get_Analog_Rotary_Positions = 7,
        Get_Rotary_Press_Mode = 8,
        Get_Analog_To_Digital_Point = 9,
        Get_Launch_Control_Biting_Point = 10,
        Get_Deadzone_MAX = 11,
        Get_Deadzone_MIN = 12,
        Get_Calibration_And_Deadzone_Values = 13,
        Get_Response_Curve_Active_State = 14,
        Get_Response_Curve_Values = 15,
        Get_Analog_Inputs = 16
    }

    internal enum INCREMENTAL_ENUM
    {
        NO_CHANGE,
        CW,
        CCW
    }

    /// <summary>
    /// With Pack = 1, the two sbyte fields take one byte each. The enum field, whose underlying
    /// type is int, takes four, so the marshalled size is six bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct INCREMENTAL_TYPE
    {
        private sbyte value;
        private sbyte value_send;
        private INCREMENTAL_ENUM state_detect;
    }

    /// <summary>
    /// Codes are implicit: USB_SWITCH_BUTTON_LED is 11 and USB_SWITCH_ALL_LEDS is 19, the values
    /// the switch LED classes send as UsbLedCommand.
    /// </summary>
    public enum LED_COMMANDS_ENUM
    {
        USB_LED_SET_OVERALL_STATE,
        USB_LED_SET_STANDALONE_STATE_SETTINGS,
        USB_LED_SET_IDLE_STATE_SETTINGS,
        USB_LED_SET_RPM_GROUP,
        USB_LED_SET_RPM_LED,
        USB_LED_SET_RPM_LED_PRIORITIES,
        USB_LED_SET_FLAG_GROUP,
        USB_LED_FLAG,
        USB_LED_FLAG_SET_FLAG_PRIORITIES,
        USB_LED_SET_PUSH_BUTTON_GROUP,
        USB_LED_SET_PUSH_BUTTON_LED,
        USB_SWITCH_BUTTON_LED,
        USB_ROTATRY_SWITCH_LED,
        USB_ROTARY_SWITCH_ALL_LEDS,
        USB_LED_RPM_DEPENDENCY_DATA,
        USB_LED_FLAG_DEPENDENCY_DATA,
        USB_LED_PUSH_BUTTON_DEPENDENCY_DATA,
        USB_LED_SWITCH_DEPENDENCY_DATA,
        USB_LED_GET_OVERALL_STATE,
        USB_SWITCH_ALL_LEDS
    }
}
