using System;

namespace Assets.Race_Hub_Scripts.Services.SimData.Translation_Objects
{
    /// <summary>
    /// A fraction of 1 (such as the rev bar) sent as a percentage. Values above 1 are kept, so a
    /// full bar forced to 1.1 reaches a blink limit of 110 percent.
    /// </summary>
    public class SimDataCustomDoubleAsPercent<T> : SimDataObject<T> where T : Enum
    {
        public SimDataCustomDoubleAsPercent(T identifier, CustomDouble customDouble) : base(identifier)
        {
            CustomDouble = customDouble;
        }

        public CustomDouble CustomDouble { get; private set; }

        public override ushort GetSimDataBufferValue()
        {
            return ConverterUtil.ToUshortWithPercent((float)CustomDouble.val, false, true);
        }

        protected override void SetValue(object value)
        {
            switch (value)
            {
                case CustomDouble customDouble:
                    CustomDouble = customDouble;
                    break;
                case CustomInt customInt:
                    CustomDouble = new CustomDouble(customInt.val, customInt.signOn, 0);
                    break;
                default:
                    CustomDouble = new CustomDouble(Convert.ToDouble(value), CustomDouble.signOn, CustomDouble.dec);
                    break;
            }
        }

        protected override void ResetValue()
        {
            CustomDouble = new CustomDouble(0, CustomDouble.signOn, CustomDouble.dec);
        }
    }
}
