/// <summary>
/// Builds the general command packets of the PIC-based devices (the pedals). Every packet is 64
/// bytes: byte 0 is the report id 2, byte 1 the command, the data follows from byte 2 and 16-bit
/// values are big-endian. A reply starts with the same two bytes.
/// Commands: 1 factory defaults, 2 firmware version, 3 save all settings, 4 save analog settings,
/// 5 set serial, 6 get serial, 7 bootloader; LED commands 10-20 (LEDUtilPIC); analog commands
/// 30-33 (AnalogUtilPIC).
/// </summary>
public static class GeneralFunctionsUtilPIC
{
    private const int PacketSize = 64;
    private const byte ReportId = 2;

    private const byte SetFactoryDefaultsCommand = 1;
    private const byte SaveAllSettingsCommand = 3;
    private const byte SaveAnalogSettingsCommand = 4;
    private const byte SetProductSerialCommand = 5;
    private const byte GetProductSerialCommand = 6;
    private const byte EnterBootloaderCommand = 7;

    public static byte[] CreatePacket(byte command)
    {
        byte[] packet = new byte[PacketSize];
        packet[0] = ReportId;
        packet[1] = command;
        return packet;
    }

    /// <summary>
    /// Byte 2 is the hardware id to default to. Bytes 3 and 4 stay 0; the caller sets them to 1
    /// and 255 to have the device reboot afterwards.
    /// </summary>
    public static byte[] SetFactoryDefaults(byte deviceDefaultType)
    {
        byte[] packet = CreatePacket(SetFactoryDefaultsCommand);
        packet[2] = deviceDefaultType;
        return packet;
    }

    public static byte[] SaveAllSettingsDataPackage()
    {
        return CreatePacket(SaveAllSettingsCommand);
    }

    public static byte[] SaveAnalogSettingsDataPackage()
    {
        return CreatePacket(SaveAnalogSettingsCommand);
    }

    /// <summary>
    /// The 10 serial bytes go to bytes 2 to 11, where GetProductSerial's reply holds them.
    /// </summary>
    public static byte[] SetProductSerial(byte[] serial)
    {
        byte[] packet = CreatePacket(SetProductSerialCommand);
        serial.CopyTo(packet, 2);
        return packet;
    }

    public static byte[] GetProductSerial()
    {
        return CreatePacket(GetProductSerialCommand);
    }

    public static byte[] EnterBootloaderDataPackage()
    {
        return CreatePacket(EnterBootloaderCommand);
    }
}
