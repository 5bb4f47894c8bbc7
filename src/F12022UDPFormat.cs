using System.Runtime.InteropServices;
using static F12021UDPFormat;

/// <summary>
/// The F1 22 UDP telemetry format: the packets whose layout changed since F1 2021 (session, lap
/// data, final classification, car damage). Every other packet is read with F12021UDPFormat. The
/// converters fill the F1 2021 "New" classes, so the game classes share one shape.
/// </summary>
public static class F12022UDPFormat
{
    #region Packets
    /// <summary>
    /// Pack = 1 packs the fields back to back with no padding, so this layout must match the packet
    /// byte for byte. Adding, removing, reordering or resizing a field shifts every field after it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SessionData
    {
        public PacketHeader m_header;
        public byte m_weather;
        public sbyte m_trackTemperature;
        public sbyte m_airTemperature;
        public byte m_totalLaps;
        public ushort m_trackLength;
        public byte m_sessionType;
        public sbyte m_trackId;
        public byte m_formula;
        public ushort m_sessionTimeLeft;
        public ushort m_sessionDuration;
        public byte m_pitSpeedLimit;
        public byte m_gamePaused;
        public byte m_isSpectating;
        public byte m_spectatorCarIndex;
        public byte m_sliProNativeSupport;
        public byte m_numMarshalZones;
        /// <summary>
        /// Marshalling always yields 21 entries, whatever m_numMarshalZones says. This fixed size
        /// also sets the byte offset of every field that follows.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
        public MarshalZone[] m_marshalZones;
        public byte m_safetyCarStatus;
        public byte m_networkGame;
        public byte m_numWeatherForecastSamples;
        /// <summary>
        /// This array always has 56 entries, regardless of m_numWeatherForecastSamples. Changing
        /// SizeConst moves every later field.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 56)]
        public WeatherForecastSample[] m_weatherForecastSamples;
        public byte m_forecastAccuracy;
        public byte m_aiDifficulty;
        public uint m_seasonLinkIdentifier;
        public uint m_weekendLinkIdentifier;
        public uint m_sessionLinkIdentifier;
        public byte m_pitStopWindowIdealLap;
        public byte m_pitStopWindowLatestLap;
        public byte m_pitStopRejoinPosition;
        public byte m_steeringAssist;
        public byte m_brakingAssist;
        public byte m_gearboxAssist;
        public byte m_pitAssist;
        public byte m_pitReleaseAssist;
        public byte m_ERSAssist;
        public byte m_DRSAssist;
        public byte m_dynamicRacingLine;
        public byte m_dynamicRacingLineType;
        public byte m_gameMode;
        public byte m_ruleSet;
        public uint m_timeOfDay;
        public byte m_sessionLength;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LapData
    {
        public uint m_lastLapTimeInMS;
        public uint m_currentLapTimeInMS;
        /// <summary>
        /// A ushort caps sector times at 65535 ms, about 65.5 seconds, while full lap times use
        /// uint.
        /// </summary>
        public ushort m_sector1TimeInMS;
        public ushort m_sector2TimeInMS;
        public float m_lapDistance;
        public float m_totalDistance;
        public float m_safetyCarDelta;
        public byte m_carPosition;
        public byte m_currentLapNum;
        public byte m_pitStatus;
        public byte m_numPitStops;
        public byte m_sector;
        public byte m_currentLapInvalid;
        public byte m_penalties;
        public byte m_warnings;
        public byte m_numUnservedDriveThroughPens;
        public byte m_numUnservedStopGoPens;
        public byte m_gridPosition;
        public byte m_driverStatus;
        /// <summary>
        /// The width of ResultStatus's underlying type decides how many bytes this field takes, and
        /// so where the fields after it land.
        /// </summary>
        public ResultStatus m_resultStatus;
        public byte m_pitLaneTimerActive;
        public ushort m_pitLaneTimeInLaneInMS;
        public ushort m_pitStopTimerInMS;
        public byte m_pitStopShouldServePen;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketLapData
    {
        public PacketHeader m_header;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
        public LapData[] m_lapData;
        /// <summary>
        /// These indices come after the whole fixed-size array, so their offset depends on both
        /// MaxCars and the size of LapData.
        /// </summary>
        public byte m_timeTrialPBCarIdx;
        public byte m_timeTrialRivalCarIdx;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FinalClassificationData
    {
        public byte m_position;
        public byte m_numLaps;
        public byte m_gridPosition;
        public byte m_points;
        public byte m_numPitStops;
        public ResultStatus m_resultStatus;
        public uint m_bestLapTimeInMS;
        public double m_totalRaceTime;
        public byte m_penaltiesTime;
        public byte m_numPenalties;
        public byte m_numTyreStints;
        /// <summary>
        /// The three stint arrays are always 8 long. m_numTyreStints does not size them.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] m_tyreStintsActual;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] m_tyreStintsVisual;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] m_tyreStintsEndLaps;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketFinalClassificationData
    {
        public PacketHeader m_header;
        public byte m_numCars;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
        public FinalClassificationData[] m_classificationData;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarDamageData
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] m_tyresWear;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_tyresDamage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_brakesDamage;
        public byte m_frontLeftWingDamage;
        public byte m_frontRightWingDamage;
        public byte m_rearWingDamage;
        public byte m_floorDamage;
        public byte m_diffuserDamage;
        public byte m_sidepodDamage;
        public byte m_drsFault;
        public byte m_ersFault;
        public byte m_gearBoxDamage;
        public byte m_engineDamage;
        public byte m_engineMGUHWear;
        public byte m_engineESWear;
        public byte m_engineCEWear;
        public byte m_engineICEWear;
        public byte m_engineMGUKWear;
        public byte m_engineTCWear;
        public byte m_engineBlown;
        public byte m_engineSeized;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketCarDamageData
    {
        public PacketHeader m_header;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
        public CarDamageData[] m_carDamageData;
    }
    #endregion

    #region New
    public class PacketSessionDataNew
    {
        public F12021UDPFormat.PacketSessionDataNew sessionData2021;
    }

    public class PacketLapDataNew
    {
        public F12021UDPFormat.PacketLapDataNew packetLapDataNew2021;
    }

    public class PacketFinalClassificationDataNew
    {
        public PacketHeader m_header;
    }

    public class PacketCarDamageDataNew
    {
        public PacketHeader m_header;
        public CarDamageDataNew[] m_carDamageData;
    }
    #endregion

    #region Converters
    /// <summary>
    /// Only a subset of fields is copied, and everything else in the 2021 object keeps its default.
    /// The cast from byte to SessionType does no range check, so unknown values pass through as
    /// undefined enum values.
    /// </summary>
    public static PacketSessionDataNew ToSessionDataNew(SessionData data)
    {
        return new PacketSessionDataNew
        {
            sessionData2021 = new F12021UDPFormat.PacketSessionDataNew
            {
                m_header = data.m_header,
                m_sessionType = (SessionType)data.m_sessionType,
                m_trackId = data.m_trackId,
                m_formula = data.m_formula,
                m_networkGame = data.m_networkGame,
                m_safetyCarStatus = data.m_safetyCarStatus,
                m_sessionDuration = data.m_sessionDuration,
                m_sessionTimeLeft = data.m_sessionTimeLeft,
                m_totalLaps = data.m_totalLaps,
                m_trackLength = data.m_trackLength,
                m_airTemperature = data.m_airTemperature,
                m_trackTemperature = data.m_trackTemperature
            }
        };
    }

    /// <summary>
    /// The loop runs over the marshalled array, so it visits all MaxCars slots. A default
    /// PacketLapData with a null m_lapData throws here. Car position, pit stop counts, penalties
    /// and grid position are not copied and stay at their defaults.
    /// </summary>
    public static PacketLapDataNew ToPacketLapDataNew(PacketLapData data)
    {
        LapDataNew[] lapData = new LapDataNew[data.m_lapData.Length];
        for (int i = 0; i < lapData.Length; i++)
        {
            LapData lap = data.m_lapData[i];
            lapData[i] = new LapDataNew
            {
                m_lastLapTimeInMS = lap.m_lastLapTimeInMS,
                m_currentLapTimeInMS = lap.m_currentLapTimeInMS,
                m_sector1TimeInMS = lap.m_sector1TimeInMS,
                m_sector2TimeInMS = lap.m_sector2TimeInMS,
                m_lapDistance = lap.m_lapDistance,
                m_totalDistance = lap.m_totalDistance,
                m_safetyCarDelta = lap.m_safetyCarDelta,
                m_currentLapNum = lap.m_currentLapNum,
                m_pitStatus = lap.m_pitStatus,
                m_sector = lap.m_sector,
                m_currentLapInvalid = lap.m_currentLapInvalid,
                m_resultStatus = lap.m_resultStatus
            };
        }
        return new PacketLapDataNew
        {
            packetLapDataNew2021 = new F12021UDPFormat.PacketLapDataNew { m_header = data.m_header, m_lapData = lapData }
        };
    }

    /// <summary>
    /// Only the header is carried over, and no classification rows reach the result.
    /// </summary>
    public static PacketFinalClassificationDataNew ToPacketFinalClassificationDataNew(PacketFinalClassificationData data)
    {
        return new PacketFinalClassificationDataNew { m_header = data.m_header };
    }

    /// <summary>
    /// Each car's entry is built from its tyre wear alone, so no other damage field reaches the
    /// result through this path. A null m_carDamageData throws.
    /// </summary>
    public static PacketCarDamageDataNew ToPacketCarDamageDataNew(PacketCarDamageData data)
    {
        CarDamageDataNew[] damage = new CarDamageDataNew[data.m_carDamageData.Length];
        for (int i = 0; i < damage.Length; i++)
        {
            damage[i] = ToCarDamageDataNew(data.m_carDamageData[i].m_tyresWear);
        }
        return new PacketCarDamageDataNew { m_header = data.m_header, m_carDamageData = damage };
    }
    #endregion
}
