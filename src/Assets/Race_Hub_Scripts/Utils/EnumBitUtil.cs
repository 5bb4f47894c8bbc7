namespace Assets.Race_Hub_Scripts.Utils
{
    using System;

    /// <summary>
    /// Bit operations where an enum member's value is the number of the bit, so a member with
    /// value 3 stands for bit 3.
    /// </summary>
    public static class EnumBitUtil
    {
        /// <summary>
        /// The field with the enum's bit set to value; the other bits are kept.
        /// </summary>
        public static uint SetBitInFieldFromEnum(this bool value, Enum bit, uint field)
        {
            var mask = 1u << Convert.ToInt32(bit);
            return value ? field | mask : field & ~mask;
        }

        public static bool BitShiftAndConvertToBool(this uint field, Enum bit)
        {
            return ((field >> Convert.ToInt32(bit)) & 1) == 1;
        }
    }
}
