/*
 * Holds one mutable System.Drawing colour value in a public field.
 */
using System.Drawing;

public class LEDSettingsPWM
{
    public Color rgb;
}
