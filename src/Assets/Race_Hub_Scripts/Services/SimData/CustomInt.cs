namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// A whole number as published to the sim data. signOn shows a plus sign on positive values.
    /// </summary>
    public class CustomInt
    {
        public int val;
        public bool signOn;

        public CustomInt(int val, bool signOn)
        {
            this.val = val;
            this.signOn = signOn;
        }
    }
}
