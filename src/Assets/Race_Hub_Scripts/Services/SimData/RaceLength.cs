namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// A race is either a number of laps or a time. The unused one stays 0 or null.
    /// </summary>
    public class RaceLength
    {
        public int laps;
        public CustomTimes time;

        public RaceLength(int laps)
        {
            this.laps = laps;
        }

        public RaceLength(CustomTimes time)
        {
            this.time = time;
        }
    }
}
