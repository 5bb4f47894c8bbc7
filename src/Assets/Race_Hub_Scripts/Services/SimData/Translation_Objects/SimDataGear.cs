using System;

namespace Assets.Race_Hub_Scripts.Services.SimData.Translation_Objects
{
    /// <summary>
    /// The gear as shown ("R", "N", "1", ...). It is sent as the gear number, with 0 for reverse
    /// and neutral.
    /// </summary>
    public class SimDataGear<T> : SimDataObject<T> where T : Enum
    {
        private const string Neutral = "N";
        private const string Reverse = "R";

        public SimDataGear(T identifier, string gear) : base(identifier)
        {
            Gear = gear;
        }

        public string Gear { get; private set; }

        public override ushort GetSimDataBufferValue()
        {
            return ushort.TryParse(Gear, out ushort gear) ? gear : (ushort)0;
        }

        protected override void SetValue(object value)
        {
            if (value is string gear)
            {
                Gear = gear;
                return;
            }

            // Numbered gears as the games send them: -1 is reverse, 0 is neutral.
            int gearNumber = Convert.ToInt32(value);
            Gear = gearNumber < 0 ? Reverse : gearNumber == 0 ? Neutral : gearNumber.ToString();
        }

        protected override void ResetValue()
        {
            Gear = Neutral;
        }
    }
}
