using System;

namespace Assets.Race_Hub_Scripts.Services.SimData.Translation_Objects
{
    /// <summary>
    /// An on/off value (a flag, DRS, ...) sent as 0 or 100 percent, so a led priority with an active
    /// value of 1 turns on with it.
    /// </summary>
    public class SimDataBool<T> : SimDataObject<T> where T : Enum
    {
        public SimDataBool(T identifier, bool value = false) : base(identifier)
        {
            Value = value;
        }

        public bool Value { get; private set; }

        public override ushort GetSimDataBufferValue()
        {
            return ConverterUtil.ToUshortWithPercent(Value ? 100f : 0f, true, false);
        }

        protected override void SetValue(object value)
        {
            Value = Convert.ToBoolean(value);
        }

        protected override void ResetValue()
        {
            Value = false;
        }
    }
}
