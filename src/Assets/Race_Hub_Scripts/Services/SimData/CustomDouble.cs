namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// A number as published to the sim data. signOn shows a plus sign on positive values and dec
    /// is the number of decimals to show.
    /// </summary>
    public class CustomDouble
    {
        public double val;
        public bool signOn;
        public int dec;

        public CustomDouble()
        {
        }

        public CustomDouble(double val, bool signOn, int dec)
        {
            this.val = val;
            this.signOn = signOn;
            this.dec = dec;
        }
    }
}
