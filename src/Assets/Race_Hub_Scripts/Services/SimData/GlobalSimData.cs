using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// The live data of the running sim. The game classes write it from their receive thread while
    /// the UI and the LED service read it, so every member takes the same lock. Events are raised
    /// outside the lock, with a null sender.
    /// </summary>
    public static class GlobalSimData
    {
        private class LapData
        {
            public CustomTimes lapTime;
            public CustomTimes[] sectors = new CustomTimes[3];
        }

        private class DriverData
        {
            public Dictionary<KeyShort, string> info = new Dictionary<KeyShort, string>();
            /// <summary>
            /// The game's current lap number once the first lap was added, so it counts the lap in
            /// progress.
            /// </summary>
            public int lapCount;
            public int lapHistoryLength;
            public List<LapData> laps = new List<LapData>();
            public LapData currentLap = new LapData();
            public int currentSector = 1;
            public CustomTimes currentLapTime;
            public double lapFraction;
            public PitState pitState;
            public ushort trackLength;
            public PersonalBestData personalBest;
            public double gap;

            public double Progress => lapCount + lapFraction;
        }

        private static readonly object lockObj = new object();

        private static readonly Dictionary<KeyShort, object> dataDict = new Dictionary<KeyShort, object>();
        private static readonly Dictionary<KeyShort, DynamicColors> colorDict = new Dictionary<KeyShort, DynamicColors>();
        private static readonly Dictionary<FIA_Flags, bool> flagDict = new Dictionary<FIA_Flags, bool>();
        private static readonly Dictionary<LED_EventNew, bool> ledDict = new Dictionary<LED_EventNew, bool>();
        private static readonly Dictionary<int, DriverData> drivers = new Dictionary<int, DriverData>();
        private static readonly List<int> positions = new List<int>();

        private static int maxGear;
        private static int maxRPM;
        private static int playerID;

        private static string simName;
        private static string carClass;
        private static string track;
        private static string session;
        private static string subFolder;
        private static RaceLength raceLength;
        private static CustomTimes timeLeft;

        private static Unit_Fuel originalFuelUnit = Unit_Fuel.Liter;
        private static double fuelConversionFactor = 1d;
        private static double fuelInTank;
        private static double fuelCapacity;
        private static double fuelPerLap;
        private static readonly SortedDictionary<int, double> fuelAtLapStart = new SortedDictionary<int, double>();

        private static double speedKPH;
        private static readonly bool[] wheelLocked = new bool[4];

        public static event EventHandler ABSChangedEvent;
        public static event EventHandler BrakeBiasChangedEvent;
        public static event EventHandler FuelModeChangedEvent;
        public static event EventHandler TCChangedEvent;
        public static event EventHandler ERSDeployModeChangedEvent;
        public static event EventHandler RaceStartEvent;
        public static event EventHandler SimDataUpdatedEvent;
        public static event EventHandler CarTrackSessionChangedEvent;

        #region Clear
        /// <summary>
        /// clearLevel 1 clears the values and colours, 2 also the flags and LED events, 3 also the
        /// car, track and session information. clearDrivers also clears drivers, positions and fuel
        /// history.
        /// </summary>
        public static void Clear(int clearLevel = 3, bool clearDrivers = true)
        {
            lock (lockObj)
            {
                if (clearLevel >= 1)
                {
                    dataDict.Clear();
                    colorDict.Clear();
                    speedKPH = 0;
                    Array.Clear(wheelLocked, 0, wheelLocked.Length);
                }
                if (clearLevel >= 2)
                {
                    flagDict.Clear();
                    ledDict.Clear();
                }
                if (clearLevel >= 3)
                {
                    maxGear = 0;
                    maxRPM = 0;
                    simName = null;
                    carClass = null;
                    track = null;
                    session = null;
                    subFolder = null;
                    raceLength = null;
                    timeLeft = null;
                    originalFuelUnit = Unit_Fuel.Liter;
                    fuelConversionFactor = 1d;
                }
                if (clearDrivers)
                {
                    drivers.Clear();
                    positions.Clear();
                    fuelAtLapStart.Clear();
                    fuelInTank = 0;
                    fuelCapacity = 0;
                    fuelPerLap = 0;
                }
            }
        }

        /// <summary>
        /// The unit the game gives fuel in, and the factor from it to litres (kilograms times 0.75
        /// for example).
        /// </summary>
        public static void SetOriginalFuelUnit(Unit_Fuel unit, double conversionFactor)
        {
            lock (lockObj)
            {
                originalFuelUnit = unit;
                fuelConversionFactor = conversionFactor;
            }
        }
        #endregion

        #region Dictionaries
        public static void AddorUpdate_DataDictionary(KeyShort key, object value)
        {
            lock (lockObj)
            {
                dataDict[key] = value;
            }
        }

        /// <summary>
        /// Null when the value was never set.
        /// </summary>
        public static object GetValue_DataDictionary(KeyShort key)
        {
            lock (lockObj)
            {
                return dataDict.TryGetValue(key, out object value) ? value : null;
            }
        }

        public static void AddorUpdate_ColorDictionary(KeyShort key, DynamicColors color)
        {
            lock (lockObj)
            {
                colorDict[key] = color;
            }
        }

        public static void AddorUpdate_FlagDictionary(FIA_Flags flag, bool state)
        {
            lock (lockObj)
            {
                flagDict[flag] = state;
            }
        }

        /// <summary>
        /// False when the flag was never set.
        /// </summary>
        public static bool GetValue_FlagDictionary(FIA_Flags flag)
        {
            lock (lockObj)
            {
                return flagDict.TryGetValue(flag, out bool state) && state;
            }
        }

        public static void AddorUpdate_LedDictionary(LED_EventNew ledEvent, bool state)
        {
            lock (lockObj)
            {
                ledDict[ledEvent] = state;
            }
        }

        /// <summary>
        /// False when the event was never set.
        /// </summary>
        public static bool GetValue_LedDictionary(LED_EventNew ledEvent)
        {
            lock (lockObj)
            {
                return ledDict.TryGetValue(ledEvent, out bool state) && state;
            }
        }

        /// <summary>
        /// Red while the delta is negative (faster than the safety car allows), green otherwise.
        /// </summary>
        public static DynamicColors GetSafetyCarDeltaColor(CustomTimes delta)
        {
            return delta.totalTimeInMS < 0 ? DynamicColors.Red : DynamicColors.Green;
        }
        #endregion

        #region Drivers
        public static void SetPlayerID(byte id)
        {
            lock (lockObj)
            {
                playerID = id;
            }
        }

        /// <summary>
        /// A snapshot, so the caller may add and remove laps while enumerating it.
        /// </summary>
        public static ICollection<int> GetDriverIDs()
        {
            lock (lockObj)
            {
                return drivers.Keys.ToList();
            }
        }

        /// <summary>
        /// Registers a driver once; a known id is left as it is. lapHistoryLength is how many
        /// completed laps are kept with their times.
        /// </summary>
        public static void AddDriver(int driverId, int lapsDone, ushort trackLength, PersonalBestData.Unit unit, int lapHistoryLength)
        {
            lock (lockObj)
            {
                if (drivers.ContainsKey(driverId))
                {
                    return;
                }
                drivers.Add(driverId, new DriverData
                {
                    lapCount = lapsDone,
                    lapHistoryLength = lapHistoryLength,
                    trackLength = trackLength,
                    personalBest = new PersonalBestData(unit)
                });
            }
        }

        public static void AddorUpdate_Drivers_InfoDict(int driverId, KeyShort key, string value)
        {
            lock (lockObj)
            {
                if (drivers.TryGetValue(driverId, out DriverData driver))
                {
                    driver.info[key] = value;
                }
            }
        }

        /// <summary>
        /// Null when the driver or the value is not known.
        /// </summary>
        public static object GetValue_Drivers_InfoDict(int driverId, KeyShort key)
        {
            lock (lockObj)
            {
                if (drivers.TryGetValue(driverId, out DriverData driver) && driver.info.TryGetValue(key, out string value))
                {
                    return value;
                }
                return null;
            }
        }

        public static int GetDriversLapCount(int driverId)
        {
            lock (lockObj)
            {
                return drivers.TryGetValue(driverId, out DriverData driver) ? driver.lapCount : 0;
            }
        }

        /// <summary>
        /// The sector the driver is in, counted from 1.
        /// </summary>
        public static int GetDriversInSector(int driverId)
        {
            lock (lockObj)
            {
                return drivers.TryGetValue(driverId, out DriverData driver) ? driver.currentSector : 1;
            }
        }

        /// <summary>
        /// Closes the lap lapNumber (counted from 0) with lapTime and starts the next one in sector 1.
        /// With calculateLastSector, sector 3 is the lap time less the stored sectors 1 and 2.
        /// </summary>
        public static void AddLap(int driverId, CustomTimes lapTime, int lapNumber, bool calculateLastSector, bool isFlashback)
        {
            lock (lockObj)
            {
                if (!drivers.TryGetValue(driverId, out DriverData driver))
                {
                    return;
                }
                LapData lap = driver.currentLap;
                lap.lapTime = lapTime;
                if (calculateLastSector && lap.sectors[0] != null && lap.sectors[1] != null && lapTime.totalTimeInMS > 0)
                {
                    int sector3 = (int)(lapTime.totalTimeInMS - lap.sectors[0].totalTimeInMS - lap.sectors[1].totalTimeInMS);
                    lap.sectors[2] = new CustomTimes(sector3, lapTime.invalid);
                    UpdatePersonalBestSector(driver, 2, lap.sectors[2]);
                }
                driver.laps.Add(lap);
                while (driver.laps.Count > driver.lapHistoryLength && driver.laps.Count > 0)
                {
                    driver.laps.RemoveAt(0);
                }
                driver.lapCount = lapNumber + 1;
                driver.currentLap = new LapData();
                driver.currentSector = 1;

                if (!isFlashback && !lapTime.invalid && lapTime.totalTimeInMS > 0 &&
                    (driver.personalBest.bestLap == null || lapTime.totalTimeInMS < driver.personalBest.bestLap.totalTimeInMS))
                {
                    driver.personalBest.bestLap = lapTime;
                }
            }
        }

        /// <summary>
        /// Drops the laps after lapNumber, which becomes the lap count. sector -1 keeps the current
        /// lap's sectors, any other sector clears them from that sector on. updateBestTimes works
        /// the personal bests out again from the laps kept.
        /// </summary>
        public static void RemoveLaps(int driverId, int lapNumber, int sector, bool updateBestTimes)
        {
            lock (lockObj)
            {
                if (!drivers.TryGetValue(driverId, out DriverData driver))
                {
                    return;
                }
                int lapsToRemove = Math.Min(driver.lapCount - lapNumber, driver.laps.Count);
                if (lapsToRemove > 0)
                {
                    driver.laps.RemoveRange(driver.laps.Count - lapsToRemove, lapsToRemove);
                }
                driver.lapCount = lapNumber;
                if (sector != -1)
                {
                    ClearSectorsFrom(driver, sector);
                }
                if (updateBestTimes)
                {
                    PersonalBestData best = new PersonalBestData(driver.personalBest.unit);
                    foreach (LapData lap in driver.laps)
                    {
                        if (lap.lapTime != null && !lap.lapTime.invalid && lap.lapTime.totalTimeInMS > 0 &&
                            (best.bestLap == null || lap.lapTime.totalTimeInMS < best.bestLap.totalTimeInMS))
                        {
                            best.bestLap = lap.lapTime;
                        }
                    }
                    driver.personalBest = best;
                    foreach (LapData lap in driver.laps)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            UpdatePersonalBestSector(driver, i, lap.sectors[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the sector times from sector (counted from 1) on, in the current lap (lapOffset 0)
        /// or in a completed lap lapOffset laps back, and puts a current-lap driver back in sector.
        /// </summary>
        public static void RemoveSector(int driverId, int sector, int lapOffset)
        {
            lock (lockObj)
            {
                if (!drivers.TryGetValue(driverId, out DriverData driver))
                {
                    return;
                }
                if (lapOffset == 0)
                {
                    ClearSectorsFrom(driver, sector);
                    return;
                }
                LapData lap = GetLap(driver, lapOffset);
                if (lap != null)
                {
                    for (int i = Math.Max(sector, 1) - 1; i < 3; i++)
                    {
                        lap.sectors[i] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the time of a sector of the current lap. With moveToNextSector the driver is then in
        /// the sector after it.
        /// </summary>
        public static void AddCurrentSector(int driverId, CustomTimes time, Sector sector, bool moveToNextSector = false)
        {
            lock (lockObj)
            {
                if (!drivers.TryGetValue(driverId, out DriverData driver))
                {
                    return;
                }
                int index = (int)sector - 1;
                driver.currentLap.sectors[index] = time;
                UpdatePersonalBestSector(driver, index, time);
                if (moveToNextSector)
                {
                    driver.currentSector = Math.Min((int)sector + 1, 3);
                }
            }
        }

        /// <summary>
        /// The time of a sector in the current lap (lapOffset 0) or lapOffset completed laps back.
        /// A sector with no time gives 0 ms.
        /// </summary>
        public static CustomTimes GetSectortime(int driverId, int lapOffset, Sector sector)
        {
            lock (lockObj)
            {
                if (drivers.TryGetValue(driverId, out DriverData driver))
                {
                    LapData lap = lapOffset == 0 ? driver.currentLap : GetLap(driver, lapOffset);
                    if (lap != null && lap.sectors[(int)sector - 1] != null)
                    {
                        return lap.sectors[(int)sector - 1];
                    }
                }
                return new CustomTimes(0, false);
            }
        }

        /// <summary>
        /// True when the driver's sector or pit state changed, so positions may have changed too.
        /// </summary>
        public static bool UpdateCurrentLapTime(int driverId, CustomTimes time, int sector, double lapFraction, PitState pitState, bool isFlashback)
        {
            lock (lockObj)
            {
                if (!drivers.TryGetValue(driverId, out DriverData driver))
                {
                    return false;
                }
                bool changed = driver.currentSector != sector || driver.pitState != pitState || isFlashback;
                driver.currentLapTime = time;
                driver.currentSector = sector;
                driver.lapFraction = lapFraction;
                driver.pitState = pitState;
                return changed;
            }
        }

        private static LapData GetLap(DriverData driver, int lapOffset)
        {
            int index = driver.laps.Count - lapOffset;
            return index >= 0 && index < driver.laps.Count ? driver.laps[index] : null;
        }

        private static void ClearSectorsFrom(DriverData driver, int sector)
        {
            int first = Math.Max(sector, 1);
            for (int i = first - 1; i < 3; i++)
            {
                driver.currentLap.sectors[i] = null;
            }
            driver.currentSector = Math.Min(first, 3);
        }

        private static void UpdatePersonalBestSector(DriverData driver, int index, CustomTimes time)
        {
            if (time == null || time.invalid || time.totalTimeInMS <= 0)
            {
                return;
            }
            CustomTimes best = driver.personalBest.bestSectors[index];
            if (best == null || time.totalTimeInMS < best.totalTimeInMS)
            {
                driver.personalBest.bestSectors[index] = time;
            }
        }
        #endregion

        #region Positions
        public static int GetPosCount()
        {
            lock (lockObj)
            {
                return positions.Count;
            }
        }

        /// <summary>
        /// Orders the drivers as given (driver ids, leader first) or, with null, by race progress.
        /// </summary>
        public static void UpdatePositionsRaceStyle(IList<int> order)
        {
            lock (lockObj)
            {
                positions.Clear();
                if (order != null)
                {
                    positions.AddRange(order.Where(id => drivers.ContainsKey(id)));
                    return;
                }
                positions.AddRange(drivers.OrderByDescending(d => d.Value.Progress).ThenBy(d => d.Key).Select(d => d.Key));
            }
        }

        /// <summary>
        /// Gap to the leader, in laps.
        /// </summary>
        public static void UpdateGapsRaceStyle()
        {
            lock (lockObj)
            {
                if (positions.Count == 0)
                {
                    return;
                }
                double leaderProgress = drivers[positions[0]].Progress;
                foreach (int id in positions)
                {
                    drivers[id].gap = leaderProgress - drivers[id].Progress;
                }
            }
        }

        /// <summary>
        /// Orders the drivers by personal best lap; drivers without a time come last.
        /// </summary>
        public static void UpdatePositionsQualyStyle()
        {
            lock (lockObj)
            {
                positions.Clear();
                positions.AddRange(drivers
                    .OrderBy(d => d.Value.personalBest.bestLap == null ? long.MaxValue : d.Value.personalBest.bestLap.totalTimeInMS)
                    .ThenBy(d => d.Key)
                    .Select(d => d.Key));
            }
        }

        /// <summary>
        /// Gap to the fastest personal best, in milliseconds; 0 without a time.
        /// </summary>
        public static void UpdateGapsQualyStyle()
        {
            lock (lockObj)
            {
                if (positions.Count == 0)
                {
                    return;
                }
                CustomTimes leaderBest = drivers[positions[0]].personalBest.bestLap;
                foreach (int id in positions)
                {
                    CustomTimes best = drivers[id].personalBest.bestLap;
                    drivers[id].gap = leaderBest == null || best == null ? 0 : best.totalTimeInMS - leaderBest.totalTimeInMS;
                }
            }
        }
        #endregion

        #region Car
        public static int GetMaxGear()
        {
            lock (lockObj)
            {
                return maxGear;
            }
        }

        public static void SetMaxGear(int gear)
        {
            lock (lockObj)
            {
                maxGear = gear;
            }
        }

        public static int GetMaxRPM()
        {
            lock (lockObj)
            {
                return maxRPM;
            }
        }

        public static void SetMaxRPM(ushort rpm)
        {
            lock (lockObj)
            {
                maxRPM = rpm;
            }
        }

        public static void UpdateSpeedKPH(double speed)
        {
            lock (lockObj)
            {
                speedKPH = speed;
                dataDict[KeyShort.Speed] = new CustomInt((int)Math.Round(speed), false);
            }
        }

        /// <summary>
        /// With updateRpmBar, RPM_Bar is set to the share of the maximum RPM (0 to 1).
        /// </summary>
        public static void UpdateRPM(ushort rpm, bool updateRpmBar)
        {
            lock (lockObj)
            {
                dataDict[KeyShort.RPM] = new CustomInt(rpm, false);
                if (updateRpmBar)
                {
                    dataDict[KeyShort.RPM_Bar] = new CustomDouble(maxRPM > 0 ? (double)rpm / maxRPM : 0d, false, 2);
                }
            }
        }

        /// <summary>
        /// Published as text: "R" for reverse, "N" for neutral, else the gear number.
        /// </summary>
        public static void UpdateGear(sbyte gear)
        {
            lock (lockObj)
            {
                dataDict[KeyShort.Gear] = gear < 0 ? "R" : gear == 0 ? "N" : gear.ToString();
            }
        }

        /// <summary>
        /// Fuel is kept in the game's unit. The use per lap is the average over the laps started so
        /// far; a flashback forgets the laps after lapsDone.
        /// </summary>
        public static void UpdateFuel(double inTank, double capacity, int lapsDone, double lapFraction, bool calculatePerLap, bool isFlashback)
        {
            lock (lockObj)
            {
                fuelInTank = inTank;
                fuelCapacity = capacity;
                if (isFlashback)
                {
                    foreach (int lap in fuelAtLapStart.Keys.Where(lap => lap > lapsDone).ToList())
                    {
                        fuelAtLapStart.Remove(lap);
                    }
                }
                if (!fuelAtLapStart.ContainsKey(lapsDone))
                {
                    fuelAtLapStart[lapsDone] = inTank;
                }
                if (calculatePerLap && fuelAtLapStart.Count > 1)
                {
                    int firstLap = fuelAtLapStart.Keys.First();
                    int lastLap = fuelAtLapStart.Keys.Last();
                    fuelPerLap = (fuelAtLapStart[firstLap] - fuelAtLapStart[lastLap]) / (lastLap - firstLap);
                }
            }
        }

        /// <summary>
        /// A wheel counts as locked when it turns at less than half the car's speed while the car
        /// moves faster than 5 m/s. Order: FL, FR, RL, RR.
        /// </summary>
        public static void WheelLockups(double carSpeedMs, float wheelSpeedFL, float wheelSpeedFR, float wheelSpeedRL, float wheelSpeedRR)
        {
            lock (lockObj)
            {
                float[] wheelSpeeds = { wheelSpeedFL, wheelSpeedFR, wheelSpeedRL, wheelSpeedRR };
                for (int i = 0; i < wheelSpeeds.Length; i++)
                {
                    wheelLocked[i] = carSpeedMs > 5d && Math.Abs(wheelSpeeds[i]) < carSpeedMs * 0.5d;
                }
            }
        }
        #endregion

        #region Session
        public static void CarTrackSessionChange(string sim, string carClassName, string trackName, string sessionName, string subFolderName, bool forceChange)
        {
            lock (lockObj)
            {
                if (!forceChange && sim == simName && carClassName == carClass && trackName == track && sessionName == session && subFolderName == subFolder)
                {
                    return;
                }
                simName = sim;
                carClass = carClassName;
                track = trackName;
                session = sessionName;
                subFolder = subFolderName;
            }
            CarTrackSessionChangedEvent?.Invoke(null, EventArgs.Empty);
        }

        public static void SetRaceLength(RaceLength length)
        {
            lock (lockObj)
            {
                raceLength = length;
            }
        }

        public static void UpdateTimeLeft(CustomTimes time)
        {
            lock (lockObj)
            {
                timeLeft = time;
            }
        }
        #endregion

        #region Notifications
        public static void ABSChange()
        {
            ABSChangedEvent?.Invoke(null, EventArgs.Empty);
        }

        public static void BrakeBiasChange()
        {
            BrakeBiasChangedEvent?.Invoke(null, EventArgs.Empty);
        }

        public static void FuelModeChange()
        {
            FuelModeChangedEvent?.Invoke(null, EventArgs.Empty);
        }

        public static void TCChange()
        {
            TCChangedEvent?.Invoke(null, EventArgs.Empty);
        }

        public static void ERSDeployModeChange()
        {
            ERSDeployModeChangedEvent?.Invoke(null, EventArgs.Empty);
        }

        public static void RaceStart()
        {
            RaceStartEvent?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Raised once a game class has published a complete frame.
        /// </summary>
        public static void SimDataUpdated()
        {
            SimDataUpdatedEvent?.Invoke(null, EventArgs.Empty);
        }
        #endregion
    }
}
