namespace Assets.Race_Hub_Scripts.Services.SimData.Translation_Objects
{
    /// <summary>
    /// Creates the sim data object that translates a sim value for the wheel
    /// </summary>
    public static class SimDataTranslatorSimple
    {
        /// <summary>
        /// Sim data object for a published value, chosen by the kind of value the key carries
        /// </summary>
        public static SimDataObject<KeyShort> GetValueDataDictionary(KeyShort key)
        {
            switch (key)
            {
                case KeyShort.Gear:
                    return new SimDataGear<KeyShort>(key, "N");
                case KeyShort.DRS:
                case KeyShort.DrsAllowed:
                    return new SimDataBool<KeyShort>(key);
                default:
                    return new SimDataCustomDoubleAsPercent<KeyShort>(key, new CustomDouble());
            }
        }

        /// <summary>
        /// Sim data object for a flag
        /// </summary>
        public static SimDataBool<FIA_Flags> GetValueFlagDictionary(FIA_Flags flag)
        {
            return new SimDataBool<FIA_Flags>(flag);
        }
    }
}
