namespace QuavaVex.Utils
{
    public static class BitUtil
    {
        /// <summary>
        /// One entry per bit, bit 0 first, so index 5 is true when bit 5 is set.
        /// </summary>
        public static bool[] BitfieldToBooleans(this uint bitfield)
        {
            var booleans = new bool[32];
            for (int i = 0; i < booleans.Length; i++)
            {
                booleans[i] = ((bitfield >> i) & 1) == 1;
            }
            return booleans;
        }
    }
}
