// Part of the stand-in for the games F1 2021 and F1 22 (stubs/F1Game): the player's car and its session, and the game's
// UDP datagrams made from them in the layout of the program's F12021UDPFormat (F1 22: the same packets with the
// packet format 2022, and its longer session and lap packets, F12022UDPFormat). Every frame sends motion, lap data,
// car telemetry and car status with one frame number; the session goes twice a second, the participants every five
// seconds, and the events when they happen: session start, DRS enabled or disabled, chequered flag.
namespace F1Game
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Text;
    using Assets.Race_Hub_Scripts.Services.Helpers;
    using static F12021UDPFormat;

    public class Telemetry
    {
        // The FIA flag values as the car status carries them, by name.
        public static readonly string[] Flags = { "none", "green", "blue", "yellow", "safetycar", "white", "chequered", "doubleyellow", "black" };

        private const ushort TrackLength = 5301;
        private const byte TotalLaps = 5;

        private readonly ushort format;
        private readonly ulong sessionUID = (ulong)new Random().Next(1, int.MaxValue);
        private float sessionTime;
        private uint frame;
        private float lapDistance;
        private float lapTime;
        private byte lap = 1;
        private float sinceSession;
        private float sinceParticipants;

        public int Rpm;
        public int MaxRpm;
        public int Gear;
        public int RevLightsPercent;
        public int Speed;
        public bool Drs;
        public bool DrsAllowed;
        public bool PitLimiter;
        public int Flag;

        public Telemetry(ushort format)
        {
            this.format = format;
        }

        // What the game sends as the session begins.
        public IEnumerable<byte[]> Start()
        {
            yield return Event("SSTA");
            yield return Event(DrsAllowed ? "DRSE" : "DRSD");
            if (Flags[Flag] == "chequered")
            {
                yield return Event("CHQF");
            }
            yield return Participants();
            yield return Session();
        }

        // One frame, seconds after the last one: the car goes on along the lap at its speed.
        public IEnumerable<byte[]> Frame(float seconds)
        {
            sessionTime += seconds;
            lapTime += seconds;
            frame++;
            lapDistance += Speed / 3.6f * seconds;
            if (lapDistance >= TrackLength)
            {
                lapDistance -= TrackLength;
                lapTime = 0;
                lap = (byte)Math.Min(lap + 1, TotalLaps);
            }

            yield return Motion();
            yield return Laps();
            yield return CarTelemetry();
            yield return CarStatus();
            sinceSession += seconds;
            if (sinceSession >= 0.5f)
            {
                sinceSession = 0;
                yield return Session();
            }
            sinceParticipants += seconds;
            if (sinceParticipants >= 5f)
            {
                sinceParticipants = 0;
                yield return Participants();
            }
        }

        private PacketHeader Header(PacketType id)
        {
            return new PacketHeader
            {
                m_packetFormat = format,
                m_gameMajorVersion = 1,
                m_packetVersion = 1,
                m_packetId = id,
                m_sessionUID = sessionUID,
                m_sessionTime = sessionTime,
                m_frameIdentifier = frame,
                m_playerCarIndex = 0,
                m_secondaryPlayerCarIndex = 255,
            };
        }

        private byte[] Motion()
        {
            var packet = New<PacketMotionData>();
            packet.m_header = Header(PacketType.Motion);
            for (int i = 0; i < 4; i++)
            {
                packet.m_wheelSpeed[i] = Speed / 3.6f;
            }
            return Bytes(packet);
        }

        private byte[] Laps()
        {
            var packet = New<PacketLapData>();
            packet.m_header = Header(PacketType.Lap_Data);
            ref LapData car = ref packet.m_lapData[0];
            car.m_currentLapTimeInMS = (uint)(lapTime * 1000);
            car.m_lapDistance = lapDistance;
            car.m_totalDistance = (lap - 1) * TrackLength + lapDistance;
            car.m_carPosition = 1;
            car.m_currentLapNum = lap;
            car.m_sector = (byte)(lapDistance * 3 / TrackLength);
            car.m_gridPosition = 1;
            car.m_driverStatus = 4; // on track
            car.m_resultStatus = ResultStatus.Active;
            return Bytes(packet, format == 2022 ? typeof(F12022UDPFormat.PacketLapData) : null);
        }

        private byte[] CarTelemetry()
        {
            var packet = New<PacketCarTelemetryData>();
            packet.m_header = Header(PacketType.Car_Telemetry);
            ref CarTelemetryData car = ref packet.m_carTelemetryData[0];
            car.m_speed = (ushort)Speed;
            car.m_throttle = 1;
            car.m_gear = (sbyte)Gear;
            car.m_engineRPM = (ushort)Rpm;
            car.m_drs = (byte)(Drs ? 1 : 0);
            car.m_revLightsPercent = (byte)RevLightsPercent;
            return Bytes(packet);
        }

        private byte[] CarStatus()
        {
            var packet = New<PacketCarStatusData>();
            packet.m_header = Header(PacketType.Car_Status);
            ref CarStatusData car = ref packet.m_carStatusData[0];
            car.m_pitLimiterStatus = (byte)(PitLimiter ? 1 : 0);
            car.m_fuelInTank = 50;
            car.m_fuelCapacity = 110;
            car.m_maxRPM = (ushort)MaxRpm;
            car.m_idleRPM = 4000;
            car.m_maxGears = 9;
            car.m_drsAllowed = (byte)(DrsAllowed ? 1 : 0);
            car.m_vehicleFiaFlags = (sbyte)Flag;
            car.m_ersStoreEnergy = 4000000;
            return Bytes(packet);
        }

        private byte[] Session()
        {
            var packet = New<SessionData>();
            packet.m_header = Header(PacketType.Session);
            packet.m_trackTemperature = 30;
            packet.m_airTemperature = 22;
            packet.m_totalLaps = TotalLaps;
            packet.m_trackLength = TrackLength;
            packet.m_sessionType = (byte)SessionType.Race;
            packet.m_formula = 0; // F1 Modern
            packet.m_sessionDuration = 7200;
            packet.m_sessionTimeLeft = (ushort)Math.Max(0, 7200 - sessionTime);
            return Bytes(packet, format == 2022 ? typeof(F12022UDPFormat.SessionData) : null);
        }

        private byte[] Participants()
        {
            var packet = New<PacketParticipantData>();
            packet.m_header = Header(PacketType.Participants);
            packet.m_numActiveCars = 1;
            ref ParticipantData car = ref packet.m_participants[0];
            byte[] name = Encoding.UTF8.GetBytes("Player");
            Array.Copy(name, car.m_name, name.Length);
            return Bytes(packet);
        }

        private byte[] Event(string code)
        {
            var packet = New<EventData>();
            packet.m_header = Header(PacketType.Event);
            packet.m_eventStringCode1 = (byte)code[0];
            packet.m_eventStringCode2 = (byte)code[1];
            packet.m_eventStringCode3 = (byte)code[2];
            packet.m_eventStringCode4 = (byte)code[3];
            return Bytes(packet);
        }

        // A packet of zeros with every array in place, as the program reads one.
        private static T New<T>() where T : struct
        {
            return ByteCaster.GetStructure<T>(new byte[Marshal.SizeOf(typeof(T))]);
        }

        // The packet's bytes, padded to the size of the F1 22 packet that begins with the same fields.
        private static byte[] Bytes<T>(T packet, Type longer = null) where T : struct
        {
            byte[] bytes = new byte[Math.Max(Marshal.SizeOf(typeof(T)), longer == null ? 0 : Marshal.SizeOf(longer))];
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(packet, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return bytes;
        }
    }
}
