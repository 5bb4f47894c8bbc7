using Assets.Race_Hub_Scripts.MelteNo.DataObjects;
using QuavaVex.MelteNo.Devices.Wheel;

/// <summary>
/// Builds the analog packets of the PIC-based devices (see GeneralFunctionsUtilPIC for the
/// layout). An analog value is read with command 30 and written with command 31; byte 2 is the
/// value's GetAnalogOptionRequest_tag number, byte 3 the pin, and the value's data starts at
/// byte 4, in the reply to a read as in a write, which the device echoes:
/// sensitivity, analog mode and response curve active state 1 byte; calibration max/min and
/// deadzone max/min a ushort each; calibration and deadzone values: calibration max, calibration
/// min, deadzone max, deadzone min, then the response curve active byte; response curve values:
/// the six outputs (row 0) then the six inputs (row 1); analog inputs (read only): the pin's input raw,
/// linearized, calibrated, after the deadzones and after the response curve, a ushort each.
/// Command 32 asks for the peripheral state (reply byte 2: 1 when the clutch is connected);
/// command 33 turns the pedals' gamepad data on (byte 2 = 1) or off (0).
/// </summary>
public static class AnalogUtilPIC
{
    public const int DataIndex = 4;

    private const byte GetAnalogOptionCommand = 30;
    private const byte SetAnalogOptionCommand = 31;
    private const byte GetPeripheralConnectionStateCommand = 32;
    private const byte SetPadDataCommand = 33;

    public static byte[] GetAnalogOptionDataPackage(GetAnalogOptionRequest_tag option, int pinNum)
    {
        byte[] packet = GeneralFunctionsUtilPIC.CreatePacket(GetAnalogOptionCommand);
        packet[2] = (byte)option;
        packet[3] = (byte)pinNum;
        return packet;
    }

    public static byte[] SetAnalogOptionDataPackage(GetAnalogOptionRequest_tag option, int pinNum, params byte[] data)
    {
        byte[] packet = GeneralFunctionsUtilPIC.CreatePacket(SetAnalogOptionCommand);
        packet[2] = (byte)option;
        packet[3] = (byte)pinNum;
        data.CopyTo(packet, DataIndex);
        return packet;
    }

    public static byte[] SetAnalogOptionDataPackage(GetAnalogOptionRequest_tag option, int pinNum, ushort value)
    {
        return SetAnalogOptionDataPackage(option, pinNum, (byte)(value >> 8), (byte)(value & 0xFF));
    }

    public static byte[] SetCalibrationsAndDeadzonesDataPackage(int pinNum, ushort calibrationMax, ushort calibrationMin, ushort deadzoneMax, ushort deadzoneMin, bool responseCurveActive)
    {
        byte[] packet = SetAnalogOptionDataPackage(GetAnalogOptionRequest_tag.Get_Calibration_And_Deadzone_Values, pinNum);
        WriteUShort(packet, DataIndex, calibrationMax);
        WriteUShort(packet, DataIndex + 2, calibrationMin);
        WriteUShort(packet, DataIndex + 4, deadzoneMax);
        WriteUShort(packet, DataIndex + 6, deadzoneMin);
        packet[DataIndex + 8] = (byte)(responseCurveActive ? 1 : 0);
        return packet;
    }

    public static byte[] SetResponseCurveDataPackage(int pinNum, byte[,] responseCurve)
    {
        byte[] packet = SetAnalogOptionDataPackage(GetAnalogOptionRequest_tag.Get_Response_Curve_Values, pinNum);
        int points = responseCurve.GetLength(1);
        for (int i = 0; i < points; i++)
        {
            packet[DataIndex + i] = responseCurve[0, i];
            packet[DataIndex + points + i] = responseCurve[1, i];
        }
        return packet;
    }

    public static byte[,] ReadResponseCurve(byte[] reply, int points)
    {
        byte[,] responseCurve = new byte[2, points];
        for (int i = 0; i < points; i++)
        {
            responseCurve[0, i] = reply[DataIndex + i];
            responseCurve[1, i] = reply[DataIndex + points + i];
        }
        return responseCurve;
    }

    public static PedalInputHolder ReadAnalogInputs(byte[] reply)
    {
        return new PedalInputHolder
        {
            raw = ReadUShort(reply, DataIndex),
            linearized = ReadUShort(reply, DataIndex + 2),
            calibrated = ReadUShort(reply, DataIndex + 4),
            deadzone = ReadUShort(reply, DataIndex + 6),
            responseCurve = ReadUShort(reply, DataIndex + 8),
        };
    }

    public static byte[] GetPeripheralConnectionStateDataPackage()
    {
        return GeneralFunctionsUtilPIC.CreatePacket(GetPeripheralConnectionStateCommand);
    }

    public static byte[] SetPadDataDataPackage(bool enabled)
    {
        byte[] packet = GeneralFunctionsUtilPIC.CreatePacket(SetPadDataCommand);
        packet[2] = (byte)(enabled ? 1 : 0);
        return packet;
    }

    /// <summary>
    /// True when the reply answers the request: the same report id, command, option and pin.
    /// </summary>
    public static bool IsReplyTo(byte[] reply, byte[] request)
    {
        return reply[0] == request[0] && reply[1] == request[1] && reply[2] == request[2] && reply[3] == request[3];
    }

    public static ushort ReadUShort(byte[] buffer, int index)
    {
        return (ushort)((buffer[index] << 8) | buffer[index + 1]);
    }

    private static void WriteUShort(byte[] buffer, int index, ushort value)
    {
        buffer[index] = (byte)(value >> 8);
        buffer[index + 1] = (byte)(value & 0xFF);
    }
}
