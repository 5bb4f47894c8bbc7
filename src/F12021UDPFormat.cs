using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// The F1 2021 UDP telemetry format as the game publishes it: the packet structs (packed, little
/// endian, read with ByteCaster), and the "New" classes that hold only what the app uses, built by
/// the To...New converters. The wheel arrays of the game are in the order RL, RR, FL, FR.
/// </summary>
public static class F12021UDPFormat
{
    /// <summary>
    /// Every per-car array has 22 slots, and the player's car is at m_header.m_playerCarIndex.
    /// </summary>
    public const int MaxCars = 22;

    #region Enums
    /// <summary>
    /// The m_packetId byte of the header, which tells which packet struct the datagram holds.
    /// </summary>
    public enum PacketType : byte
    {
        Motion = 0,
        Session = 1,
        Lap_Data = 2,
        Event = 3,
        Participants = 4,
        Car_Setups = 5,
        Car_Telemetry = 6,
        Car_Status = 7,
        Final_Classification = 8,
        Lobby_Info = 9,
        Car_Damage = 10,
        Session_History = 11
    }

    /// <summary>
    /// Numbered as F1 22 sends it. F1 2021 sends time trial as 12 (R3 here); ToSessionDataNew
    /// turns that into TT. Race/R and Race_2/R2 are the same values.
    /// </summary>
    public enum SessionType : byte
    {
        Unknown = 0,
        FP1 = 1,
        FP2 = 2,
        FP3 = 3,
        Short_P = 4,
        Q1 = 5,
        Q2 = 6,
        Q3 = 7,
        Short_Q = 8,
        OSQ = 9,
        Race = 10,
        /// <summary>
        /// R shares 10 with Race, so Enum.ToString may give either name for 10; the same holds for
        /// R2 and Race_2.
        /// </summary>
        R = 10,
        Race_2 = 11,
        R2 = 11,
        /// <summary>
        /// Never produced by ToSessionDataNew for F1 2021, since its 12 becomes TT.
        /// </summary>
        R3 = 12,
        TT = 13
    }

    /// <summary>
    /// Read straight from the packet byte; a value not listed still casts, without a name.
    /// </summary>
    public enum ResultStatus : byte
    {
        Invalid = 0,
        Inactive = 1,
        Active = 2,
        Finished = 3,
        DidNotFinish = 4,
        Disqualified = 5,
        NotClassified = 6,
        Retired = 7
    }

    /// <summary>
    /// Bits of m_lapValidBitFlags; for example, 15 means the lap and all three sectors are valid,
    /// and 9 means the lap and sector 3.
    /// </summary>
    [Flags]
    public enum ValidFlag : byte
    {
        Lap = 1,
        Sector_1 = 2,
        Sector_2 = 4,
        Sector_3 = 8
    }

    /// <summary>
    /// The session's formula value.
    /// </summary>
    public enum CarClass : byte
    {
        /// <summary>
        /// Values 4 to 6 have no name here; they still cast and print as numbers.
        /// </summary>
        F1Mod = 0,
        F1Clas = 1,
        F2 = 2,
        F1Gen = 3,
        F2_2021 = 7
    }
    #endregion

    #region Packets
    /// <summary>
    /// Pack = 1 removes all padding, which gives this header 24 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketHeader
    {
        public ushort m_packetFormat;
        public byte m_gameMajorVersion;
        public byte m_gameMinorVersion;
        public byte m_packetVersion;
        public PacketType m_packetId;
        public ulong m_sessionUID;
        public float m_sessionTime;
        public uint m_frameIdentifier;
        public byte m_playerCarIndex;
        public byte m_secondaryPlayerCarIndex;
    }

    /// <summary>
    /// 60 bytes per car.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarMotionData
    {
        public float m_worldPositionX;
        public float m_worldPositionY;
        public float m_worldPositionZ;
        public float m_worldVelocityX;
        public float m_worldVelocityY;
        public float m_worldVelocityZ;
        public short m_worldForwardDirX;
        public short m_worldForwardDirY;
        public short m_worldForwardDirZ;
        public short m_worldRightDirX;
        public short m_worldRightDirY;
        public short m_worldRightDirZ;
        public float m_gForceLateral;
        public float m_gForceLongitudinal;
        public float m_gForceVertical;
        public float m_yaw;
        public float m_pitch;
        public float m_roll;
    }

    /// <summary>
    /// 24 + 22 × 60 + 80 + 40 = 1464 bytes. The wheel arrays are RL, RR, FL, FR.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketMotionData
    {
        public PacketHeader m_header;
        /// <summary>
        /// Each SizeConst must match the game's count exactly, or every later field shifts.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
        public CarMotionData[] m_carMotionData;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] m_suspensionPosition;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] m_suspensionVelocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] m_suspensionAcceleration;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] m_wheelSpeed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] m_wheelSlip;
        public float m_localVelocityX;
        public float m_localVelocityY;
        public float m_localVelocityZ;
        public float m_angularVelocityX;
        public float m_angularVelocityY;
        public float m_angularVelocityZ;
        public float m_angularAccelerationX;
        public float m_angularAccelerationY;
        public float m_angularAccelerationZ;
        public float m_frontWheelsAngle;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MarshalZone
    {
        public float m_zoneStart;
        /// <summary>
        /// Signed, so that negative flag values read as negative.
        /// </summary>
        public sbyte m_zoneFlag;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WeatherForecastSample
    {
        public byte m_sessionType;
        public byte m_timeOffset;
        public byte m_weather;
        /// <summary>
        /// Signed, so temperatures below 0 °C read as negative.
        /// </summary>
        public sbyte m_trackTemperature;
        public sbyte m_trackTemperatureChange;
        public sbyte m_airTemperature;
        public sbyte m_airTemperatureChange;
        public byte m_rainPercentage;
    }

    /// <summary>
    /// 625 bytes with 21 marshal zones of 5 bytes and 56 forecast samples of 8 bytes.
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
        /// <summary>
        /// A raw byte rather than SessionType, so that ToSessionDataNew can map 12 before casting.
        /// </summary>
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
        /// <summary>
        /// Only the first m_numMarshalZones of the 21 entries hold data.
        /// </summary>
        public byte m_numMarshalZones;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
        public MarshalZone[] m_marshalZones;
        public byte m_safetyCarStatus;
        public byte m_networkGame;
        /// <summary>
        /// Only the first m_numWeatherForecastSamples of the 56 entries hold data.
        /// </summary>
        public byte m_numWeatherForecastSamples;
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
    }

    /// <summary>
    /// 43 bytes per car; the lap packet is 24 + 22 × 43 = 970 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LapData
    {
        public uint m_lastLapTimeInMS;
        public uint m_currentLapTimeInMS;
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
        /// A one-byte enum, so the layout is the same as for a byte field.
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
    }

    /// <summary>
    /// The event packet. The details after the code depend on the event and are kept as raw bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EventData
    {
        /// <summary>
        /// 24 + 4 + 8 = 36 bytes.
        /// </summary>
        public PacketHeader m_header;
        /// <summary>
        /// The four code bytes are ASCII characters, one byte each, that name the event.
        /// </summary>
        public byte m_eventStringCode1;
        public byte m_eventStringCode2;
        public byte m_eventStringCode3;
        public byte m_eventStringCode4;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] m_eventDetails;
    }

    /// <summary>
    /// 56 bytes per car; the participants packet is 24 + 1 + 22 × 56 = 1257 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ParticipantData
    {
        public byte m_aiControlled;
        public byte m_driverId;
        public byte m_networkId;
        public byte m_teamId;
        public byte m_myTeam;
        public byte m_raceNumber;
        public byte m_nationality;
        /// <summary>
        /// A fixed 48 bytes; ToName stops at the first zero.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
        public byte[] m_name;
        public byte m_yourTelemetry;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketParticipantData
    {
        public PacketHeader m_header;
        public byte m_numActiveCars;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
        public ParticipantData[] m_participants;
    }

    /// <summary>
    /// 49 bytes per car; the setups packet is 24 + 22 × 49 = 1102 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarSetupData
    {
        public byte m_frontWing;
        public byte m_rearWing;
        public byte m_onThrottle;
        public byte m_offThrottle;
        public float m_frontCamber;
        public float m_rearCamber;
        public float m_frontToe;
        public float m_rearToe;
        public byte m_frontSuspension;
        public byte m_rearSuspension;
        public byte m_frontAntiRollBar;
        public byte m_rearAntiRollBar;
        public byte m_frontSuspensionHeight;
        public byte m_rearSuspensionHeight;
        public byte m_brakePressure;
        public byte m_brakeBias;
        public float m_rearLeftTyrePressure;
        public float m_rearRightTyrePressure;
        public float m_frontLeftTyrePressure;
        public float m_frontRightTyrePressure;
        public byte m_ballast;
        public float m_fuelLoad;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketCarSetupData
    {
        public PacketHeader m_header;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
        public CarSetupData[] m_carSetups;
    }

    /// <summary>
    /// 60 bytes per car; the telemetry packet is 24 + 22 × 60 + 3 = 1347 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarTelemetryData
    {
        public ushort m_speed;
        public float m_throttle;
        public float m_steer;
        public float m_brake;
        public byte m_clutch;
        /// <summary>
        /// Signed, so values below 0 are kept.
        /// </summary>
        public sbyte m_gear;
        public ushort m_engineRPM;
        public byte m_drs;
        public byte m_revLightsPercent;
        public ushort m_revLightsBitValue;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] m_brakesTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_tyresSurfaceTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_tyresInnerTemperature;
        public ushort m_engineTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] m_tyresPressure;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_surfaceType;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketCarTelemetryData
    {
        public PacketHeader m_header;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
        public CarTelemetryData[] m_carTelemetryData;
        public byte m_mfdPanelIndex;
        public byte m_mfdPanelIndexSecondaryPlayer;
        public sbyte m_suggestedGear;
    }

    /// <summary>
    /// 47 bytes per car; the status packet is 24 + 22 × 47 = 1058 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarStatusData
    {
        public byte m_tractionControl;
        public byte m_antiLockBrakes;
        public byte m_fuelMix;
        public byte m_frontBrakeBias;
        public byte m_pitLimiterStatus;
        public float m_fuelInTank;
        public float m_fuelCapacity;
        public float m_fuelRemainingLaps;
        public ushort m_maxRPM;
        public ushort m_idleRPM;
        public byte m_maxGears;
        public byte m_drsAllowed;
        public ushort m_drsActivationDistance;
        public byte m_actualTyreCompound;
        public byte m_visualTyreCompound;
        public byte m_tyresAgeLaps;
        /// <summary>
        /// Signed, so negative values read as negative.
        /// </summary>
        public sbyte m_vehicleFiaFlags;
        public float m_ersStoreEnergy;
        public byte m_ersDeployMode;
        public float m_ersHarvestedThisLapMGUK;
        public float m_ersHarvestedThisLapMGUH;
        public float m_ersDeployedThisLap;
        public byte m_networkPaused;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketCarStatusData
    {
        public PacketHeader m_header;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
        public CarStatusData[] m_carStatusData;
    }

    /// <summary>
    /// 37 bytes per car; the packet is 24 + 1 + 22 × 37 = 839 bytes.
    /// </summary>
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
        /// <summary>
        /// The only double in the format, 8 bytes.
        /// </summary>
        public double m_totalRaceTime;
        public byte m_penaltiesTime;
        public byte m_numPenalties;
        public byte m_numTyreStints;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] m_tyreStintsActual;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] m_tyreStintsVisual;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketFinalClassificationData
    {
        public PacketHeader m_header;
        public byte m_numCars;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
        public FinalClassificationData[] m_classificationData;
    }

    /// <summary>
    /// 53 bytes per player; the lobby packet is 24 + 1 + 22 × 53 = 1191 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LobbyInfoData
    {
        public byte m_aiControlled;
        public byte m_teamId;
        public byte m_nationality;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
        public byte[] m_name;
        public byte m_carNumber;
        public byte m_readyStatus;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketLobbyInfoData
    {
        public PacketHeader m_header;
        public byte m_numPlayers;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
        public LobbyInfoData[] m_lobbyPlayers;
    }

    /// <summary>
    /// 39 bytes per car; the damage packet is 24 + 22 × 39 = 882 bytes.
    /// </summary>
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
        public byte m_gearBoxDamage;
        public byte m_engineDamage;
        public byte m_engineMGUHWear;
        public byte m_engineESWear;
        public byte m_engineCEWear;
        public byte m_engineICEWear;
        public byte m_engineMGUKWear;
        public byte m_engineTCWear;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketCarDamageData
    {
        public PacketHeader m_header;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
        public CarDamageData[] m_carDamageData;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LapHistoryData
    {
        public uint m_lapTimeInMS;
        public ushort m_sector1TimeInMS;
        public ushort m_sector2TimeInMS;
        public ushort m_sector3TimeInMS;
        /// <summary>
        /// Bits as in ValidFlag.
        /// </summary>
        public byte m_lapValidBitFlags;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TyreStintHistoryData
    {
        public byte m_endLap;
        public byte m_tyreActualCompound;
        public byte m_tyreVisualCompound;
    }

    /// <summary>
    /// 24 + 7 + 100 × 11 + 8 × 3 = 1155 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketSessionHistoryData
    {
        public PacketHeader m_header;
        public byte m_carIdx;
        public byte m_numLaps;
        public byte m_numTyreStints;
        public byte m_bestLapTimeLapNum;
        public byte m_bestSector1LapNum;
        public byte m_bestSector2LapNum;
        public byte m_bestSector3LapNum;
        /// <summary>
        /// Only the first m_numLaps entries hold laps.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public LapHistoryData[] m_lapHistoryData;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public TyreStintHistoryData[] m_tyreStintsHistoryData;
    }
    #endregion

    #region New
    /// <summary>
    /// Wheel speeds by name, so callers need not know the game's RL, RR, FL, FR order.
    /// </summary>
    public class PacketMotionDataNew
    {
        public PacketHeader m_header;
        public float m_wheelSpeedFL;
        public float m_wheelSpeedFR;
        public float m_wheelSpeedRL;
        public float m_wheelSpeedRR;
    }

    public class PacketSessionDataNew
    {
        public PacketHeader m_header;
        /// <summary>
        /// Typed by ToSessionDataNew after the F1 2021 value 12 has been turned into TT.
        /// </summary>
        public SessionType m_sessionType;
        public sbyte m_trackId;
        public byte m_formula;
        public byte m_networkGame;
        /// <summary>
        /// 0 none, 1 safety car, 2 virtual safety car, 3 formation lap.
        /// </summary>
        public byte m_safetyCarStatus;
        /// <summary>
        /// In seconds, as m_sessionTimeLeft.
        /// </summary>
        public ushort m_sessionDuration;
        public ushort m_sessionTimeLeft;
        public byte m_totalLaps;
        public ushort m_trackLength;
        public sbyte m_airTemperature;
        public sbyte m_trackTemperature;
    }

    public class LapDataNew
    {
        public uint m_lastLapTimeInMS;
        public uint m_currentLapTimeInMS;
        public ushort m_sector1TimeInMS;
        public ushort m_sector2TimeInMS;
        public float m_lapDistance;
        public float m_totalDistance;
        public float m_safetyCarDelta;
        public byte m_currentLapNum;
        public byte m_pitStatus;
        /// <summary>
        /// Counted from 0.
        /// </summary>
        public byte m_sector;
        public byte m_currentLapInvalid;
        public ResultStatus m_resultStatus;
    }

    public class PacketLapDataNew
    {
        public PacketHeader m_header;
        /// <summary>
        /// One entry per slot in the packet's order, so the player's entry is at
        /// m_header.m_playerCarIndex.
        /// </summary>
        public LapDataNew[] m_lapData;
    }

    public class ParticipantDataNew
    {
        public string m_name;
        public byte m_teamId;
    }

    public class PacketParticipantDataNew
    {
        public PacketHeader m_header;
        public byte m_numActiveCars;
        public ParticipantDataNew[] m_participants;
    }

    public class CarSetupDataNew
    {
        public byte m_Differential_onThrottle;
        public byte m_Differential_offThrottle;
        public byte m_frontAntiRollBar;
        public byte m_rearAntiRollBar;
    }

    public class PacketCarSetupDataNew
    {
        public PacketHeader m_header;
        public CarSetupDataNew[] m_carSetups;
    }

    public class CarTelemetryDataNew
    {
        public ushort m_speed;
        public ushort m_engineRPM;
        public sbyte m_gear;
        public byte m_drs;
        public byte m_revLightsPercent;
        public ushort m_brakesTemperatureFL;
        public ushort m_brakesTemperatureFR;
        public ushort m_brakesTemperatureRL;
        public ushort m_brakesTemperatureRR;
        public byte m_tyresSurfaceTemperatureFL;
        public byte m_tyresSurfaceTemperatureFR;
        public byte m_tyresSurfaceTemperatureRL;
        public byte m_tyresSurfaceTemperatureRR;
        public float m_tyresPressureFL;
        public float m_tyresPressureFR;
        public float m_tyresPressureRL;
        public float m_tyresPressureRR;
        public ushort m_engineTemperature;
    }

    public class PacketCarTelemetryDataNew
    {
        public PacketHeader m_header;
        public CarTelemetryDataNew[] m_carTelemetryData;
    }

    public class CarStatusDataNew
    {
        public byte m_tractionControl;
        public byte m_antiLockBrakes;
        public byte m_fuelMix;
        public byte m_frontBrakeBias;
        public byte m_pitLimiterStatus;
        public float m_fuelintank;
        public float m_fuelCapacity;
        public ushort m_maxRPM;
        public byte m_maxGears;
        public byte m_drsAllowed;
        public ushort m_drsActivationDistance;
        public byte m_actualTyreCompound;
        public byte m_tyreVisualCompound;
        public sbyte m_vehicleFiaFlags;
        public float m_ersStoreEnergy;
        public byte m_ersDeployMode;
        public float m_ersDeployedThisLap;
    }

    public class PacketCarStatusDataNew
    {
        public PacketHeader m_header;
        public CarStatusDataNew[] m_carStatusData;
    }

    /// <summary>
    /// Only the header is kept, and the rest of the packet is dropped.
    /// </summary>
    public class PacketFinalClassificationDataNew
    {
        public PacketHeader m_header;
    }

    /// <summary>
    /// Only the header is kept, and the rest of the packet is dropped.
    /// </summary>
    public class PacketLobbyInfoDataNew
    {
        public PacketHeader m_header;
    }

    public class CarDamageDataNew
    {
        /// <summary>
        /// Percent worn.
        /// </summary>
        public float m_tyresWearFL;
        public float m_tyresWearFR;
        public float m_tyresWearRL;
        public float m_tyresWearRR;
    }

    public class PacketCarDamageDataNew
    {
        public PacketHeader m_header;
        public CarDamageDataNew[] m_carDamageData;
    }

    public class PacketSessionHistoryDataNew
    {
        public PacketHeader m_header;
        public byte m_carIdx;
        public byte m_numLaps;
        /// <summary>
        /// Converted without copying: this is the packet struct's own array, so a change to it
        /// shows in both.
        /// </summary>
        public LapHistoryData[] m_lapHistoryData;
    }
    #endregion

    #region Converters
    /// <summary>
    /// Indices 0 to 3 are RL, RR, FL, FR; for example, m_wheelSpeed {10, 11, 12, 13} gives FL 12
    /// and RR 11.
    /// </summary>
    public static PacketMotionDataNew ToPacketMotionDataNew(PacketMotionData data)
    {
        return new PacketMotionDataNew
        {
            m_header = data.m_header,
            m_wheelSpeedRL = data.m_wheelSpeed[0],
            m_wheelSpeedRR = data.m_wheelSpeed[1],
            m_wheelSpeedFL = data.m_wheelSpeed[2],
            m_wheelSpeedFR = data.m_wheelSpeed[3]
        };
    }

    public static PacketSessionDataNew ToSessionDataNew(SessionData data)
    {
        // PacketHeader is a struct, so the header is copied by value.
        return new PacketSessionDataNew
        {
            m_header = data.m_header,
            // F1 2021 has no third race: its 12 is the time trial.
            m_sessionType = data.m_sessionType == 12 ? SessionType.TT : (SessionType)data.m_sessionType,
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
        };
    }

    public static PacketLapDataNew ToPacketLapDataNew(PacketLapData data)
    {
        // Sized from the received array, so inactive car slots are converted too.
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
        return new PacketLapDataNew { m_header = data.m_header, m_lapData = lapData };
    }

    public static PacketParticipantDataNew ToPacketParticipantDataNew(PacketParticipantData data)
    {
        // Every slot is converted; m_numActiveCars is passed on to tell how many are in use.
        ParticipantDataNew[] participants = new ParticipantDataNew[data.m_participants.Length];
        for (int i = 0; i < participants.Length; i++)
        {
            participants[i] = new ParticipantDataNew
            {
                m_name = ToName(data.m_participants[i].m_name),
                m_teamId = data.m_participants[i].m_teamId
            };
        }
        return new PacketParticipantDataNew { m_header = data.m_header, m_numActiveCars = data.m_numActiveCars, m_participants = participants };
    }

    /// <summary>
    /// Keeps only the differential and anti-roll bar values of each setup.
    /// </summary>
    public static PacketCarSetupDataNew ToPacketCarSetupDataNew(PacketCarSetupData data)
    {
        CarSetupDataNew[] setups = new CarSetupDataNew[data.m_carSetups.Length];
        for (int i = 0; i < setups.Length; i++)
        {
            setups[i] = new CarSetupDataNew
            {
                m_Differential_onThrottle = data.m_carSetups[i].m_onThrottle,
                m_Differential_offThrottle = data.m_carSetups[i].m_offThrottle,
                m_frontAntiRollBar = data.m_carSetups[i].m_frontAntiRollBar,
                m_rearAntiRollBar = data.m_carSetups[i].m_rearAntiRollBar
            };
        }
        return new PacketCarSetupDataNew { m_header = data.m_header, m_carSetups = setups };
    }

    public static PacketCarTelemetryDataNew ToPacketCarTelemetryDataNew(PacketCarTelemetryData data)
    {
        CarTelemetryDataNew[] telemetry = new CarTelemetryDataNew[data.m_carTelemetryData.Length];
        for (int i = 0; i < telemetry.Length; i++)
        {
            CarTelemetryData car = data.m_carTelemetryData[i];
            telemetry[i] = new CarTelemetryDataNew
            {
                m_speed = car.m_speed,
                m_engineRPM = car.m_engineRPM,
                m_gear = car.m_gear,
                m_drs = car.m_drs,
                m_revLightsPercent = car.m_revLightsPercent,
                m_brakesTemperatureRL = car.m_brakesTemperature[0],
                m_brakesTemperatureRR = car.m_brakesTemperature[1],
                m_brakesTemperatureFL = car.m_brakesTemperature[2],
                m_brakesTemperatureFR = car.m_brakesTemperature[3],
                m_tyresSurfaceTemperatureRL = car.m_tyresSurfaceTemperature[0],
                m_tyresSurfaceTemperatureRR = car.m_tyresSurfaceTemperature[1],
                m_tyresSurfaceTemperatureFL = car.m_tyresSurfaceTemperature[2],
                m_tyresSurfaceTemperatureFR = car.m_tyresSurfaceTemperature[3],
                m_tyresPressureRL = car.m_tyresPressure[0],
                m_tyresPressureRR = car.m_tyresPressure[1],
                m_tyresPressureFL = car.m_tyresPressure[2],
                m_tyresPressureFR = car.m_tyresPressure[3],
                m_engineTemperature = car.m_engineTemperature
            };
        }
        return new PacketCarTelemetryDataNew { m_header = data.m_header, m_carTelemetryData = telemetry };
    }

    /// <summary>
    /// Fields not named in CarStatusDataNew, such as m_fuelRemainingLaps, are dropped.
    /// </summary>
    public static PacketCarStatusDataNew ToPacketCarStatusDataNew(PacketCarStatusData data)
    {
        CarStatusDataNew[] status = new CarStatusDataNew[data.m_carStatusData.Length];
        for (int i = 0; i < status.Length; i++)
        {
            CarStatusData car = data.m_carStatusData[i];
            status[i] = new CarStatusDataNew
            {
                m_tractionControl = car.m_tractionControl,
                m_antiLockBrakes = car.m_antiLockBrakes,
                m_fuelMix = car.m_fuelMix,
                m_frontBrakeBias = car.m_frontBrakeBias,
                m_pitLimiterStatus = car.m_pitLimiterStatus,
                m_fuelintank = car.m_fuelInTank,
                m_fuelCapacity = car.m_fuelCapacity,
                m_maxRPM = car.m_maxRPM,
                m_maxGears = car.m_maxGears,
                m_drsAllowed = car.m_drsAllowed,
                m_drsActivationDistance = car.m_drsActivationDistance,
                m_actualTyreCompound = car.m_actualTyreCompound,
                m_tyreVisualCompound = car.m_visualTyreCompound,
                m_vehicleFiaFlags = car.m_vehicleFiaFlags,
                m_ersStoreEnergy = car.m_ersStoreEnergy,
                m_ersDeployMode = car.m_ersDeployMode,
                m_ersDeployedThisLap = car.m_ersDeployedThisLap
            };
        }
        return new PacketCarStatusDataNew { m_header = data.m_header, m_carStatusData = status };
    }

    public static PacketFinalClassificationDataNew ToPacketFinalClassificationDataNew(PacketFinalClassificationData data)
    {
        return new PacketFinalClassificationDataNew { m_header = data.m_header };
    }

    public static PacketLobbyInfoDataNew ToPacketLobbyInfoDataNew(PacketLobbyInfoData data)
    {
        return new PacketLobbyInfoDataNew { m_header = data.m_header };
    }

    public static PacketCarDamageDataNew ToPacketCarDamageDataNew(PacketCarDamageData data)
    {
        CarDamageDataNew[] damage = new CarDamageDataNew[data.m_carDamageData.Length];
        for (int i = 0; i < damage.Length; i++)
        {
            // Only tyre wear is kept from the damage data.
            damage[i] = ToCarDamageDataNew(data.m_carDamageData[i].m_tyresWear);
        }
        return new PacketCarDamageDataNew { m_header = data.m_header, m_carDamageData = damage };
    }

    public static PacketSessionHistoryDataNew ToPacketSessionHistoryDataNew(PacketSessionHistoryData data)
    {
        return new PacketSessionHistoryDataNew
        {
            m_header = data.m_header,
            m_carIdx = data.m_carIdx,
            m_numLaps = data.m_numLaps,
            m_lapHistoryData = data.m_lapHistoryData
        };
    }

    /// <summary>
    /// The wear of the four tyres, given in the game's order RL, RR, FL, FR.
    /// </summary>
    public static CarDamageDataNew ToCarDamageDataNew(float[] tyresWear)
    {
        // Needs at least 4 entries; for example, {1, 2, 3, 4} gives RL 1, RR 2, FL 3 and FR 4.
        return new CarDamageDataNew
        {
            m_tyresWearRL = tyresWear[0],
            m_tyresWearRR = tyresWear[1],
            m_tyresWearFL = tyresWear[2],
            m_tyresWearFR = tyresWear[3]
        };
    }

    /// <summary>
    /// A name the game sends as UTF-8, ended by a zero byte.
    /// </summary>
    private static string ToName(byte[] name)
    {
        // With no zero byte, all 48 bytes are decoded; the bytes 'A', 'B', 0 give length 2.
        int length = Array.IndexOf(name, (byte)0);
        return Encoding.UTF8.GetString(name, 0, length < 0 ? name.Length : length);
    }
    #endregion
}
