using System;

namespace Assets.Race_Hub_Scripts.Services.SimData.Translation_Objects
{
    /// <summary>
    /// An on/off value (a flag, DRS, ...) sent as 0 or 100 percent, so a led priority with an active
    /// value of 1 turns on with it.
    /// </summary>
    public class SimDataBool<T> : SimDataObject<T> where T : Enum
    {
        private bool value;

        public SimDataBool(T identifier) : base(identifier)
        {
        }

        public override ushort GetSimDataBufferValue()
        {
            return ConverterUtil.ToUshortWithPercent(value ? 100f : 0f, true, false);
        }

        protected override void SetValue(object value)
        {
            this.value = Convert.ToBoolean(value);
        }

        protected override void ResetValue()
        {
            value = false;
        }
    }
}
