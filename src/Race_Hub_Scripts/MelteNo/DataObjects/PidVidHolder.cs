/*
 * Holds a USB vendor id, a product id and a wait time in milliseconds.
 */
namespace Race_Hub_Scripts.MelteNo.DataObjects
{
    using System.Globalization;

    public record PidVidHolder
    {
        public int Vid;

        public int Pid;
        public uint MaxWaitTimeMs;

        private PidVidHolder()
        {
        }

        public PidVidHolder(int vid, int pid, uint maxWaitTimeMs)
        {
            Vid = vid;
            Pid = pid;
            MaxWaitTimeMs = maxWaitTimeMs;
        }

        /// <summary>
        /// Reads four hex digits at index 4 and four at index 13, so "VID_1234&amp;PID_ABCD" gives
        /// Vid 0x1234 and Pid 0xABCD. MaxWaitTimeMs stays 0, and record equality compares all three
        /// fields, so the result equals only holders with zero wait. Shorter ids throw
        /// ArgumentOutOfRangeException, and non-hex digits throw FormatException.
        /// </summary>
        public static PidVidHolder FromUsbDeviceId(string id)
        {
            return new PidVidHolder()
            {
                Vid = int.Parse(id.Substring(4, 4), NumberStyles.HexNumber),
                Pid = int.Parse(id.Substring(13, 4), NumberStyles.HexNumber)
            };
        }
    }
}
