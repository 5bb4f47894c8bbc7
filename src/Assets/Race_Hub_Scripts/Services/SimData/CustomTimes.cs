using System;

namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// A time as published to the sim data. Games send whole numbers in milliseconds and floats in
    /// seconds, so the float constructor converts seconds to milliseconds.
    /// </summary>
    public class CustomTimes
    {
        public long totalTimeInMS;
        public bool invalid;
        public SetLapTimeType type;
        /// <summary>
        /// True for deltas, which keep their sign when shown.
        /// </summary>
        public bool signed;

        public CustomTimes(float seconds, bool invalid, SetLapTimeType type, bool signed = false)
            : this((long)Math.Round(seconds * 1000d), invalid, type, signed)
        {
        }

        public CustomTimes(int milliseconds, bool invalid, SetLapTimeType type = SetLapTimeType.millis)
            : this((long)milliseconds, invalid, type, false)
        {
        }

        public CustomTimes(uint milliseconds, bool invalid, SetLapTimeType type = SetLapTimeType.millis)
            : this((long)milliseconds, invalid, type, false)
        {
        }

        private CustomTimes(long milliseconds, bool invalid, SetLapTimeType type, bool signed)
        {
            totalTimeInMS = milliseconds;
            this.invalid = invalid;
            this.type = type;
            this.signed = signed;
        }
    }
}
