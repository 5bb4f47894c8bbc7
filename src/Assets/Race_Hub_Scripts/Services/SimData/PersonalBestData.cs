namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// A driver's best lap and best sector times, and the unit the track length is given in.
    /// </summary>
    public class PersonalBestData
    {
        public enum Unit
        {
            meters
        }

        public Unit unit;
        public CustomTimes bestLap;
        public CustomTimes[] bestSectors = new CustomTimes[3];

        public PersonalBestData(Unit unit)
        {
            this.unit = unit;
        }
    }
}
