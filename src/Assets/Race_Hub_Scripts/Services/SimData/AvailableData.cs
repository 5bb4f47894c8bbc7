using System;
using System.Collections.Generic;
using System.Linq;
using static Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Which values, LED events and flags each sim provides. Only sims that have a game class are
    /// listed; for any other sim GlobalData answers null.
    /// </summary>
    public static class AvailableData
    {
        /// <summary>
        /// Values every F1 sim sends directly; each becomes availableNew.Yes.
        /// </summary>
        private static readonly KeyShort[] F1Keys =
        {
            KeyShort.Name, KeyShort.Car, KeyShort.CarClass, KeyShort.Session, KeyShort.Track,
            KeyShort.Elapsedtime, KeyShort.SC_Dlta, KeyShort.Speed, KeyShort.RPM, KeyShort.Gear,
            KeyShort.OrigRevPercent, KeyShort.DRS, KeyShort.DrsAllowed, KeyShort.ABS, KeyShort.TC,
            KeyShort.BBias, KeyShort.FuelMap, KeyShort.Diff_1, KeyShort.Diff_2, KeyShort.ARB_F,
            KeyShort.ARB_R, KeyShort.Bat_Lvl, KeyShort.Bat_Lvl_Bar, KeyShort.Kers, KeyShort.Kers_Bar,
            KeyShort.E_DeployMode, KeyShort.E_LapUsed, KeyShort.E_LapUsed_Bar, KeyShort.E_LapLeft,
            KeyShort.E_LapLeft_Bar, KeyShort.Compound, KeyShort.FLTyretemp, KeyShort.FRTyretemp,
            KeyShort.RLTyretemp, KeyShort.RRTyretemp, KeyShort.FLTyrePress, KeyShort.FRTyrePress,
            KeyShort.RLTyrePress, KeyShort.RRTyrePress, KeyShort.FLBrakeTemp, KeyShort.FRBrakeTemp,
            KeyShort.RLBrakeTemp, KeyShort.RRBrakeTemp, KeyShort.Wear_FL, KeyShort.Wear_FR,
            KeyShort.Wear_RL, KeyShort.Wear_RR, KeyShort.Wear_FL_Bar, KeyShort.Wear_FR_Bar,
            KeyShort.Wear_RL_Bar, KeyShort.Wear_RR_Bar, KeyShort.OilTemp, KeyShort.AirTemp,
            KeyShort.TrackTemp
        };

        /// <summary>
        /// Every sim listed here gets the same keys, LED events and flags.
        /// </summary>
        private static readonly Sim_ID[] F1Sims = { Sim_ID.F1_2021, Sim_ID.F1_2022 };

        public static Dictionary<Sim_ID, Dictionary<KeyShort, availableNew>> GetDictionary()
        {
            return ForF1Sims(() =>
            {
                // ToDictionary throws on a duplicate key, so each key may appear only once in
                // F1Keys, and RPM_Bar must stay out of it or Add throws.
                Dictionary<KeyShort, availableNew> keys = F1Keys.ToDictionary(key => key, key => availableNew.Yes);
                // Worked out from the RPM and the car's maximum RPM.
                keys.Add(KeyShort.RPM_Bar, availableNew.Calculated);
                return keys;
            });
        }

        public static Dictionary<Sim_ID, Dictionary<LED_EventNew, availableNew>> GetLEDDictionary()
        {
            // Only the events listed are reported for these sims.
            return ForF1Sims(() => new Dictionary<LED_EventNew, availableNew>
            {
                { LED_EventNew.PitLimiter, availableNew.Yes },
                { LED_EventNew.DRS_NextZone, availableNew.Yes },
                { LED_EventNew.DRS_Allowed, availableNew.Yes },
                { LED_EventNew.DRS_Active, availableNew.Yes },
                { LED_EventNew.OSP, availableNew.Calculated }
            });
        }

        public static Dictionary<Sim_ID, Dictionary<FIA_Flags, availableNew>> GetFlagDictionary()
        {
            return ForF1Sims(() => new Dictionary<FIA_Flags, availableNew>
            {
                { FIA_Flags.GreenFlag, availableNew.Yes },
                { FIA_Flags.YellowFlag, availableNew.Yes },
                { FIA_Flags.DoubleYellow, availableNew.Yes },
                { FIA_Flags.BlueFlag, availableNew.Yes },
                { FIA_Flags.WhiteFlag, availableNew.Yes },
                { FIA_Flags.BlackFlag, availableNew.Yes },
                { FIA_Flags.ChequeredFlag, availableNew.Yes },
                { FIA_Flags.SafetyCar, availableNew.Yes },
                { FIA_Flags.VSC, availableNew.Yes }
            });
        }

        /// <summary>
        /// A dictionary of its own for each F1 sim.
        /// </summary>
        private static Dictionary<Sim_ID, Dictionary<T, availableNew>> ForF1Sims<T>(Func<Dictionary<T, availableNew>> available)
        {
            // available runs once per sim, so each sim gets a dictionary of its own, and a change
            // to one leaves the others as they were.
            return F1Sims.ToDictionary(sim => sim, sim => available());
        }
    }
}
