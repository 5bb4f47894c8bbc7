namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Small value types shared by the game classes and GlobalData.
    /// </summary>
    public static class TemporaryObjects
    {
        /// <summary>
        /// How a value is available for a sim: sent by the game, or worked out by the app.
        /// </summary>
        public enum availableNew
        {
            No,
            Yes,
            Calculated
        }

        /// <summary>
        /// A struct, so that a new array of tracks can be filled in place. PlEnt and PlExit are the
        /// pit lane entry and exit, all lengths in meters.
        /// </summary>
        public struct Track
        {
            public string Name;
            public int PlEnt;
            public int PlExit;
            public int length;
        }

        /// <summary>
        /// A 16-bit colour given as its high and low byte.
        /// </summary>
        public struct Col16Bit
        {
            public int high;
            public int low;

            public Col16Bit(int high, int low)
            {
                this.high = high;
                this.low = low;
            }
        }
    }
}
