using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Assets.Race_Hub_Scripts.Services.SimData;
using Xunit;
using static F12021UDPFormat;

// The F1 game classes turn the game's UDP datagrams into GlobalSimData. The datagrams go the program's
// way: SimConnect takes this test's process for the game's (as if it were in the game's process
// names), opens the game's UDP port and runs the game class, which decodes what arrives there.
public class F1UdpTests : IDisposable
{
    static readonly string ThisProcess = Process.GetCurrentProcess().ProcessName.ToLower();

    readonly UdpClient client = new UdpClient();

    public void Dispose()
    {
        client.Close();
        SimConnect.Stop();
        GlobalData.simProcessNames.Remove(ThisProcess);
        GlobalSimData.Clear();
    }

    // A datagram laid out as the struct, zeros except the header and the given fields
    // ("m_carTelemetryData[0].m_gear", value, ...).
    static byte[] Packet(Type packet, PacketType id, ushort format, params object[] fields)
    {
        var bytes = new byte[Marshal.SizeOf(packet)];
        Set(bytes, packet, "m_header.m_packetFormat", format);
        Set(bytes, packet, "m_header.m_packetId", (byte)id);
        Set(bytes, packet, "m_header.m_sessionUID", 7UL);
        Set(bytes, packet, "m_header.m_sessionTime", 12.5f);
        Set(bytes, packet, "m_header.m_frameIdentifier", 100U);
        for (int i = 0; i < fields.Length; i += 2)
        {
            Set(bytes, packet, (string)fields[i], fields[i + 1]);
        }
        return bytes;
    }

    static void Set(byte[] bytes, Type type, string path, object value)
    {
        int offset = 0;
        foreach (string part in path.Split('.'))
        {
            int bracket = part.IndexOf('[');
            string name = bracket < 0 ? part : part.Substring(0, bracket);
            offset += (int)Marshal.OffsetOf(type, name);
            type = type.GetField(name).FieldType;
            if (bracket >= 0)
            {
                type = type.GetElementType();
                offset += int.Parse(part.Substring(bracket + 1, part.Length - bracket - 2)) * Marshal.SizeOf(type);
            }
        }
        byte[] raw = value switch
        {
            byte b => new[] { b },
            sbyte s => new[] { (byte)s },
            ushort u => BitConverter.GetBytes(u),
            uint u => BitConverter.GetBytes(u),
            ulong u => BitConverter.GetBytes(u),
            float f => BitConverter.GetBytes(f),
            _ => throw new ArgumentException(value.GetType().Name)
        };
        Array.Copy(raw, 0, bytes, offset, raw.Length);
    }

    public static IEnumerable<object[]> Games()
    {
        yield return new object[] { Sim_ID.F1_2021, (ushort)2021, typeof(SessionData), typeof(PacketLapData) };
        yield return new object[] { Sim_ID.F1_2022, (ushort)2022, typeof(F12022UDPFormat.SessionData), typeof(F12022UDPFormat.PacketLapData) };
    }

    static bool WaitFor(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > 10)
            {
                return false;
            }
            Thread.Sleep(10);
        }
        return true;
    }

    // The game running, after the datagrams of one frame of a race: the player's car at 9000 of
    // 12000 rpm in third gear, DRS open, a yellow flag, rev lights at 40 %; the participants
    // datagram ahead of them unless told otherwise.
    Action<byte[]> Race(Sim_ID sim, ushort format, Type session, Type lap, bool participants = true)
    {
        GlobalData.simProcessNames[ThisProcess] = sim;
        SimConnect.Start();
        int port = GlobalData.GetUDPinfo(sim).UDP_Port;
        Action<byte[]> send = datagram => client.Send(datagram, datagram.Length, "127.0.0.1", port);

        // Until SimConnect has opened the port the session datagram is lost, so it goes again until
        // one has come in.
        Assert.True(WaitFor(() =>
        {
            send(Session(session, format, 0));
            return GlobalData.ConnectionInfo == ConnectionState.Connected;
        }));
        if (participants)
        {
            send(Packet(typeof(PacketParticipantData), PacketType.Participants, format, "m_numActiveCars", (byte)1, "m_participants[0].m_teamId", (byte)1));
        }
        send(Packet(typeof(PacketMotionData), PacketType.Motion, format));
        send(Packet(lap, PacketType.Lap_Data, format, "m_lapData[0].m_currentLapNum", (byte)1, "m_lapData[0].m_resultStatus", (byte)ResultStatus.Active,
            "m_lapData[0].m_lapDistance", 100f));
        send(Telemetry(format, 40));
        send(Packet(typeof(PacketCarStatusData), PacketType.Car_Status, format, "m_carStatusData[0].m_maxRPM", (ushort)12000,
            "m_carStatusData[0].m_maxGears", (byte)9, "m_carStatusData[0].m_vehicleFiaFlags", (sbyte)3, "m_carStatusData[0].m_fuelCapacity", 110f));
        Decoded(send, session, format, 1);
        return send;
    }

    static byte[] Session(Type session, ushort format, sbyte airTemperature, SessionType type = SessionType.Race)
    {
        return Packet(session, PacketType.Session, format, "m_sessionType", (byte)type, "m_trackLength", (ushort)5301, "m_totalLaps", (byte)5,
            "m_airTemperature", airTemperature);
    }

    // The game class decodes the datagrams one after another on its own thread: a session datagram
    // with a new air temperature, sent after the others, shows when they all have been decoded.
    static void Decoded(Action<byte[]> send, Type session, ushort format, sbyte step)
    {
        send(Session(session, format, step));
        Assert.True(WaitFor(() => ((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.AirTemp))?.val == step));
    }

    static byte[] Telemetry(ushort format, byte revLightsPercent)
    {
        return Packet(typeof(PacketCarTelemetryData), PacketType.Car_Telemetry, format, "m_carTelemetryData[0].m_speed", (ushort)250,
            "m_carTelemetryData[0].m_gear", (sbyte)3, "m_carTelemetryData[0].m_engineRPM", (ushort)9000, "m_carTelemetryData[0].m_drs", (byte)1,
            "m_carTelemetryData[0].m_revLightsPercent", revLightsPercent);
    }

    static double RevPercent() => ((CustomDouble)GlobalSimData.GetValue_DataDictionary(KeyShort.OrigRevPercent)).val;

    [Theory]
    [MemberData(nameof(Games))]
    public void AFrameOfTheGamePublishesItsValuesAndOverTheShiftPointTheOspEvent(Sim_ID sim, ushort format, Type session, Type lap)
    {
        Action<byte[]> send = Race(sim, format, session, lap);

        Assert.Equal(0.75, ((CustomDouble)GlobalSimData.GetValue_DataDictionary(KeyShort.RPM_Bar)).val, 3);
        Assert.Equal("3", GlobalSimData.GetValue_DataDictionary(KeyShort.Gear));
        Assert.Equal(true, GlobalSimData.GetValue_DataDictionary(KeyShort.DRS));
        Assert.True(GlobalSimData.GetValue_FlagDictionary(FIA_Flags.YellowFlag));
        Assert.False(GlobalSimData.GetValue_FlagDictionary(FIA_Flags.GreenFlag));
        Assert.Equal(8, GlobalSimData.GetMaxGear());

        // The game's rev lights become the shift light bar: 40 % is above the sixth of the team's
        // 16 steps.
        Assert.Equal(6 * 0.0667, RevPercent(), 4);
        Assert.False(GlobalSimData.GetValue_LedDictionary(LED_EventNew.OSP));

        send(Telemetry(format, 95));
        Decoded(send, session, format, 2);
        Assert.True(GlobalSimData.GetValue_LedDictionary(LED_EventNew.OSP));
        Assert.Equal(1.0, RevPercent());

        // A gear change drops the rev lights to 0 for a moment: the OSP event waits for five readings.
        for (int i = 0; i < 4; i++)
        {
            send(Telemetry(format, 0));
        }
        Decoded(send, session, format, 3);
        Assert.True(GlobalSimData.GetValue_LedDictionary(LED_EventNew.OSP));
        send(Telemetry(format, 0));
        Decoded(send, session, format, 4);
        Assert.False(GlobalSimData.GetValue_LedDictionary(LED_EventNew.OSP));
        Assert.Equal(0.0, RevPercent());
    }

    // After a new session the participants datagram comes only every few seconds: the frames before it are published all
    // the same. A new session type within the same session (here qualifying after the race) is set up again.
    [Theory]
    [MemberData(nameof(Games))]
    public void FramesBeforeTheParticipantsArePublishedAndANewSessionTypeIsSetUpAgain(Sim_ID sim, ushort format, Type session, Type lap)
    {
        Action<byte[]> send = Race(sim, format, session, lap, participants: false);

        Assert.Equal("3", GlobalSimData.GetValue_DataDictionary(KeyShort.Gear));
        Assert.Equal(0.75, ((CustomDouble)GlobalSimData.GetValue_DataDictionary(KeyShort.RPM_Bar)).val, 3);
        Assert.Equal("Race", GlobalSimData.GetValue_DataDictionary(KeyShort.Session));

        send(Session(session, format, 2, SessionType.Q1));
        Assert.True(WaitFor(() => "Qualy".Equals(GlobalSimData.GetValue_DataDictionary(KeyShort.Session))));
    }
}
