namespace Assets.Race_Hub_Scripts.Services.SimData.Preset
{
    /// <summary>
    /// Shift light presets for sims that send no rev lights of their own. The leds then follow the
    /// rev bar (rpm of max rpm).
    /// </summary>
    public static class ShiftLightPresetService
    {
        /// <summary>
        /// Lights from 75 percent of max rpm up to 96, and blinks at the shift point of 98 percent
        /// </summary>
        private static readonly ShiftLightPresetLinear LinearPreset = new ShiftLightPresetLinear(75f, 96f, 98f);

        /// <summary>
        /// Linear preset for a sim. Every sim, and no sim (Sim_ID.None), uses the same one.
        /// </summary>
        public static ShiftLightPresetLinear GetLinearPreset(Sim_ID simId)
        {
            return LinearPreset;
        }
    }
}
