using System.Drawing;

/// <summary>
/// Builds the LED packets of the PIC-based devices (see GeneralFunctionsUtilPIC for the layout).
/// Both commands reply with the LED colour in bytes 2 to 4.
/// </summary>
public static class LEDUtilPIC
{
    private const byte SetRGBCommand = 10;
    private const byte GetRGBCommand = 11;

    public static byte[] CreateSetRGBDataPackage(Color color)
    {
        byte[] packet = GeneralFunctionsUtilPIC.CreatePacket(SetRGBCommand);
        packet[2] = color.R;
        packet[3] = color.G;
        packet[4] = color.B;
        return packet;
    }

    public static byte[] CreateGetRGBBrightnessDataPackage()
    {
        return GeneralFunctionsUtilPIC.CreatePacket(GetRGBCommand);
    }
}
