namespace QuavaVex.MelteNo.Devices.Wheel
{
    using System;
    using System.Runtime.InteropServices;
    using UnityEngine;

    /// <summary>
    /// Colour of an LED as 0-255 channels, with the intensity the wheel drives it at. The colour's alpha is not sent.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct COLOR_LED_STRUCT_TYPE
    {
        public byte R;
        public byte G;
        public byte B;
        public byte Intensity;

        public COLOR_LED_STRUCT_TYPE(Color color, byte intensity)
        {
            R = ToChannel(color.r);
            G = ToChannel(color.g);
            B = ToChannel(color.b);
            Intensity = intensity;
        }

        private static byte ToChannel(float value)
        {
            return (byte)Math.Round(Math.Max(0f, Math.Min(1f, value)) * 255);
        }
    }
}
