/*
 * Reads UDP telemetry datagrams in the 2022 packet format and turns them into the shared values,
 * driver lists, lap and sector times, flags and LED states kept by GlobalSimData. The constructor
 * fills lookup tables and then loops until the simulator stops, passing each received datagram to
 * ProcessPacket. ProcessPacket parses the header, detects session changes and rewinds, caches the
 * decoded packet in a field and calls the handler for its type. Frame-level work waits until the
 * lap, motion, telemetry and status packets share one frame identifier, and most handlers do
 * nothing until a session packet is cached. Reset_All_Data clears per-session state; a changed
 * session UID, session type, track or formula triggers it.
 */
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using Assets.Race_Hub_Scripts.Services.Helpers;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using static Assets.Race_Hub_Scripts.Services.SimData.GameClasses.F1_2021;
using System.Linq;
using static F12021UDPFormat;
using static F12022UDPFormat;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Holds the cached packets and the state derived from them for one telemetry connection. The
    /// constructor's receive loop drives all the private handlers.
    /// </summary>
    public class F1_2022
    {
        /// <summary>
        /// Latest decoded packet of each type. ProcessPacket replaces it as datagrams arrive, and
        /// Reset_All_Data sets it back to null when packet data is cleared. Handlers check for null
        /// because any type may not have arrived yet.
        /// </summary>
        private F12022UDPFormat.PacketSessionDataNew packetSessionDataNew;
        private F12022UDPFormat.PacketLapDataNew packetLapDataNew;
        private F12022UDPFormat.PacketFinalClassificationDataNew packetFinalClassificationDataNew;
        private F12022UDPFormat.PacketCarDamageDataNew packetCarDamageDataNew;
        /// <summary>
        /// Session packet that the one-off session setup was built from. While it is non-null,
        /// ProcessPacketSessionDataNew skips that setup. ProcessPacket compares it with each new
        /// session packet to spot a changed session type, track or formula.
        /// </summary>
        private F12022UDPFormat.PacketSessionDataNew lastPacketSessionDataNew;
        /// <summary>
        /// Lap packet of the last frame that passed the frame-identifier check in
        /// ProcessPackageEveryFrame.
        /// </summary>
        private F12022UDPFormat.PacketLapDataNew lastPacketLapDataNew;

        /// <summary>
        /// Packet types whose layout matches the 2021 format; they are decoded with that format's
        /// structures and converters.
        /// </summary>
        private F12021UDPFormat.PacketMotionDataNew packetMotionDataNew;
        private F12021UDPFormat.PacketParticipantDataNew packetParticipantDataNew;
        private F12021UDPFormat.PacketCarSetupDataNew packetCarSetupDataNew;
        private F12021UDPFormat.PacketCarTelemetryDataNew packetCarTelemetryDataNew;
        private F12021UDPFormat.PacketCarStatusDataNew packetCarStatusDataNew;
        private F12021UDPFormat.PacketLobbyInfoDataNew packetLobbyInfoDataNew;
        private F12021UDPFormat.PacketSessionHistoryDataNew packetSessionHistoryDataNew;

        private int highestDiff;
        private int lowestDiff;

        /// <summary>
        /// header belongs to the packet being processed and headerOld to the previous one.
        /// Comparing them reveals a changed session UID, or a session time or frame identifier that
        /// goes backwards.
        /// </summary>
        private F12021UDPFormat.PacketHeader header;
        private F12021UDPFormat.PacketHeader headerOld;
        /// <summary>
        /// One flag per car slot (22 slots), marking that session history has been handled for that
        /// car since the last reset.
        /// </summary>
        private bool[] lapHistoryReceived;

        private Boolean fullreset = true;
        private Boolean reset = true;

        private Dictionary<int, string> teamsDict;

        /// <summary>
        /// Compound names indexed by the tyre compound ID sent in car status packets; slots 0 to 6
        /// stay null.
        /// </summary>
        private string[] TiresList = new string[22];
        /// <summary>
        /// Colours indexed by the same compound IDs as TiresList.
        /// </summary>
        private TemporaryObjects.Col16Bit[] TireCol = new TemporaryObjects.Col16Bit[22];

        /// <summary>
        /// Name table indexed by driver ID, 0 to 123; indexes without an entry stay null.
        /// </summary>
        private string[] Driver_Names = new string[124];
        /// <summary>
        /// Nationality table indexed by nationality ID, 0 to 87.
        /// </summary>
        private string[] Nationalities = new string[88];

        private string sessionTypeLocal;
        private string carClassIDLocal;

        double SC_Dlta;

        ulong oldSessionID;

        F12021UDPFormat.SessionType OldSessionType;
        Byte OldFormula;
        float OldSessionTime;

        /// <summary>
        /// Track table indexed by the session packet's track ID, 0 to 30, and filled in the
        /// constructor. Only Name is read in this class.
        /// </summary>
        TemporaryObjects.Track[] TrackList22 = new TemporaryObjects.Track[31];

        /// <summary>
        /// Set once per reset, on the first race-session lap time above zero, so
        /// GlobalSimData.RaceStart fires once per reset.
        /// </summary>
        bool started;

        bool isReset;

        double flashbackTime;
        /// <summary>
        /// Set when the session time or frame identifier goes backwards within one session UID.
        /// ProcessPackageEveryFrame uses it to remove laps and sectors and clears it at the end of
        /// a completed frame.
        /// </summary>
        bool flashback;

        double PLDelta;
        double DeltaPen;

        bool invalid;

        double stopTime;

        /// <summary>
        /// Passed to SimConnect.SimRunning to keep the loop alive, and passed as a string to
        /// CarTrackSessionChange.
        /// </summary>
        Sim_ID simID = Sim_ID.F1_2022;
        /// <summary>
        /// Paces the receive loop; NewTickSleep is called once per iteration.
        /// </summary>
        private SimTickUtil simTickUtil = new SimTickUtil();

        /// <summary>
        /// Last published ABS, brake bias, fuel mix and traction control. It is null after a reset,
        /// so the next frame seeds it without raising change events.
        /// </summary>
        GameClasses.F1_2022.LastValues lastValues;

        /// <summary>
        /// Compared with the car status FIA flag field through each member's position in this list
        /// cast to sbyte: NONE is 0 and BLACK is 8. NONE and SafetyCar are never compared.
        /// </summary>
        internal enum FlagColours
        {

            NONE,

            GREEN,

            BLUE,

            YELLOW,

            SafetyCar,

            WHITE,

            CHEQUERED,

            Double_YELLOW,
            BLACK

        }

        /// <summary>
        /// Last published ERS deploy mode. Reset_All_Data sets it to -1, which means no mode has
        /// been seen since the reset.
        /// </summary>
        public int ERSDeployMode;

        /// <summary>
        /// Set at the end of a completed frame. ProcessPacket reads and clears it, raising
        /// GlobalSimData.SimDataUpdated once when it finds it set.
        /// </summary>
        bool refreshLCD;


        /// <summary>
        /// OSPCount counts consecutive frames with a rev-light percent of zero while OSP is on. The
        /// fifth such frame switches OSP off.
        /// </summary>
        private int OSPCount;
        private bool OSP;
        /// <summary>
        /// Sixteen rev-light thresholds in percent, chosen by SetRevArray. Index 15 is the level
        /// above which OSP turns on, and indexes 0 to 14 decide how many lights are lit.
        /// </summary>
        byte[] revPercentLED;

        /// <summary>
        /// Keeps the participant handler from choosing a rev table more than once per reset.
        /// </summary>
        private bool isRevBytesSet;

        private enum surface
        {
            Tarmac,
            Rumble_strip,
            Concrete,
            Rock,
            Gravel,
            Mud,
            Sand,
            Grass,
            Water,
            Cobblestone,
            Metal,
            Ridged
        }

        /// <summary>
        /// Values compared on every frame, so change events fire only when the game reports a
        /// different setting.
        /// </summary>
        private class LastValues
        {
            public Byte ABS;
            public Byte BBias;
            public Byte FuelMix;
            public Byte TC;
        }

        /// <summary>
        /// Maps the session's formula byte to a label used for the CarClass value and passed to
        /// CarTrackSessionChange. Both 0 and 3 give F1 Modern, and any value above 7 gives Unknown.
        /// </summary>
        string GetCarClass(byte formulaID)
        {
            switch (formulaID)
            {
                case 0:
                    {
                        return "F1 Modern";
                    }
                case 1:
                    {
                        return "F1 Classic";
                    }
                case 2:
                    {
                        return "F2 2022";
                    }
                case 3:
                    {
                        return "F1 Modern";
                    }
                case 4:
                    {
                        return "Beta";
                    }
                case 5:
                    {
                        return "Supercars";
                    }
                case 6:
                    {
                        return "Esports";
                    }
                case 7:
                    {
                        return "F2 2021";
                    }
                default:
                    {
                        return "Unknown";
                    }
            }
        }

        /// <summary>
        /// Picks a label by comparing the type against boundary members of the enum, so it depends
        /// on their numeric order. Values up to Unknown give Unknown, then up to Short_P Practice,
        /// up to OSQ Qualy and up to R3 Race. TT alone gives TimeTrial and anything else Unknown.
        /// </summary>
        string GetSession(F12021UDPFormat.SessionType m_sessionType)
        {
            string session;
            if (m_sessionType <= F12021UDPFormat.SessionType.Unknown)
            {
                session = "Unknown";
            }
            else if (m_sessionType <= F12021UDPFormat.SessionType.Short_P)
            {
                session = "Practice";
            }
            else if (m_sessionType <= F12021UDPFormat.SessionType.OSQ)
            {
                session = "Qualy";
            }
            else if (m_sessionType <= F12021UDPFormat.SessionType.R3)
            {
                session = "Race";
            }
            else if (m_sessionType == F12021UDPFormat.SessionType.TT)
            {
                session = "TimeTrial";
            }
            else
            {
                session = "Unknown";
            }
            return session;
        }

        /// <summary>
        /// Returns Online only when the network flag is 1; every other value gives Offline.
        /// </summary>
        string GetSubFolder(byte m_networkGame)
        {
            string subFolder = "Offline";
            if (m_networkGame == 1)
            {
                subFolder = "Online";
            }
            return subFolder;
        }

        /// <summary>
        /// Fills the lookup tables, resets all state and then runs the receive loop on the calling
        /// thread. The constructor therefore returns only after SimConnect.SimRunning reports that
        /// the simulator has stopped.
        /// </summary>
        public F1_2022(List<string> ProcessNames)
        {
            refreshLCD = false;

            // Each entry sets Name, PlEnt, PlExit and length. The array index has to equal the
            // track ID the session packet sends, because that ID indexes this array directly.
            TrackList22[0].Name = "Melbourne";
            TrackList22[0].PlEnt = 4740;
            TrackList22[0].PlExit = 370;
            TrackList22[0].length = 5301;

            TrackList22[1].Name = "Paul Ricard";
            TrackList22[1].PlEnt = 5580;
            TrackList22[1].PlExit = 510;
            TrackList22[1].length = 5815;

            TrackList22[2].Name = "Shanghai";
            TrackList22[2].PlEnt = 5150;
            TrackList22[2].PlExit = 520;
            TrackList22[2].length = 5441;

            TrackList22[3].Name = "Sakhir";
            TrackList22[3].PlEnt = 5200;
            TrackList22[3].PlExit = 690;
            TrackList22[3].length = 5409;

            TrackList22[4].Name = "Catalunya";
            TrackList22[4].PlEnt = 4240;
            TrackList22[4].PlExit = 775;
            TrackList22[4].length = 4651;

            TrackList22[5].Name = "Monaco";
            TrackList22[5].PlEnt = 2960;
            TrackList22[5].PlExit = 270;
            TrackList22[5].length = 3322;

            TrackList22[6].Name = "Montreal";
            TrackList22[6].PlEnt = 3910;
            TrackList22[6].PlExit = 380;
            TrackList22[6].length = 4370;

            TrackList22[7].Name = "Silverstone";
            TrackList22[7].PlEnt = 5340;
            TrackList22[7].PlExit = 655;
            TrackList22[7].length = 5896;

            TrackList22[8].Name = "Hockenheim";
            TrackList22[8].PlEnt = 4200;
            TrackList22[8].PlExit = 570;
            TrackList22[8].length = 4572;

            TrackList22[9].Name = "Hungaroring";
            TrackList22[9].PlEnt = 3940;
            TrackList22[9].PlExit = 610;
            TrackList22[9].length = 4378;

            TrackList22[10].Name = "Spa";
            TrackList22[10].PlEnt = 6760;
            TrackList22[10].PlExit = 520;
            TrackList22[10].length = 7003;

            TrackList22[11].Name = "Monza";
            TrackList22[11].PlEnt = 5620;
            TrackList22[11].PlExit = 880;
            TrackList22[11].length = 5797;

            TrackList22[12].Name = "Singapore";
            TrackList22[12].PlEnt = 4750;
            TrackList22[12].PlExit = 530;
            TrackList22[12].length = 5059;

            TrackList22[13].Name = "Suzuka";
            TrackList22[13].PlEnt = 5570;
            TrackList22[13].PlExit = 620;
            TrackList22[13].length = 5817;

            TrackList22[14].Name = "Abu Dhabi";
            TrackList22[14].PlEnt = 4976;
            TrackList22[14].PlExit = 830;
            TrackList22[14].length = 5278;

            TrackList22[15].Name = "Texas";
            TrackList22[15].PlEnt = 5220;
            TrackList22[15].PlExit = 600;
            TrackList22[15].length = 5515;

            TrackList22[16].Name = "Brazil";
            TrackList22[16].PlEnt = 3890;
            TrackList22[16].PlExit = 970;
            TrackList22[16].length = 4293;

            TrackList22[17].Name = "Austria";
            TrackList22[17].PlEnt = 3680;
            TrackList22[17].PlExit = 540;
            TrackList22[17].length = 4320;

            TrackList22[18].Name = "Sochi";
            TrackList22[18].PlEnt = 5370;
            TrackList22[18].PlExit = 840;
            TrackList22[18].length = 5822;

            TrackList22[19].Name = "Mexico";
            TrackList22[19].PlEnt = 4200;
            TrackList22[19].PlExit = 840;
            TrackList22[19].length = 4519;

            TrackList22[20].Name = "Baku";
            TrackList22[20].PlEnt = 5620;
            TrackList22[20].PlExit = 620;
            TrackList22[20].length = 5994;

            TrackList22[21].Name = "Sakhir Short";
            TrackList22[21].PlEnt = 3560;
            TrackList22[21].PlExit = 690;
            TrackList22[21].length = 3826;

            TrackList22[22].Name = "Silverstone Short";
            TrackList22[22].PlEnt = 1900;
            TrackList22[22].PlExit = 840;
            TrackList22[22].length = 2100;

            TrackList22[23].Name = "Texas Short";
            TrackList22[23].PlEnt = 2000;
            TrackList22[23].PlExit = 840;
            TrackList22[23].length = 2200;

            TrackList22[24].Name = "Suzuka Short";
            TrackList22[24].PlEnt = 2000;
            TrackList22[24].PlExit = 840;
            TrackList22[24].length = 2300;

            TrackList22[25].Name = "Hanoi";
            TrackList22[25].PlEnt = 5606;
            TrackList22[25].PlExit = 620;
            TrackList22[25].length = 5400;

            TrackList22[26].Name = "Zandvoort";
            TrackList22[26].PlEnt = 4257;
            TrackList22[26].PlExit = 620;
            TrackList22[26].length = 3800;

            TrackList22[27].Name = "Imola";
            TrackList22[27].PlEnt = 4910;
            TrackList22[27].PlExit = 690;
            TrackList22[27].length = 4620;

            TrackList22[28].Name = "Portimao";
            TrackList22[28].PlEnt = 4257;
            TrackList22[28].PlExit = 620;
            TrackList22[28].length = 3800;

            TrackList22[29].Name = "Jeddah";
            TrackList22[29].PlEnt = 5500;
            TrackList22[29].PlExit = 620;
            TrackList22[29].length = 6176;

            TrackList22[30].Name = "Miami";
            TrackList22[30].PlEnt = 4900;
            TrackList22[30].PlExit = 620;
            TrackList22[30].length = 5412;

            // Indexes are driver IDs; skipped numbers leave null slots.
            Driver_Names[0] = "Carlos Sainz";
            Driver_Names[1] = "Daniil Kvyat";
            Driver_Names[2] = "Daniel Ricciardo";
            Driver_Names[3] = "Fernando Alonso";
            Driver_Names[4] = "Felippe Masse";
            Driver_Names[6] = "Kimi Raikkonen";
            Driver_Names[7] = "Lewis Hamilton";
            Driver_Names[9] = "Max Verstappen";
            Driver_Names[10] = "Nico Hulkenberg";
            Driver_Names[11] = "Kevin Magnussen";
            Driver_Names[12] = "Romain Grosjean";
            Driver_Names[13] = "Sebastian Vettel";
            Driver_Names[14] = "Segio Perez";
            Driver_Names[15] = "Valtteri Bottas";
            Driver_Names[17] = "Esteban Ocon";
            Driver_Names[19] = "Lance Stroll";
            Driver_Names[20] = "Arron Barnes";
            Driver_Names[21] = "Martin Giles";
            Driver_Names[22] = "Alex Murray";
            Driver_Names[23] = "Lucas Roth";
            Driver_Names[24] = "Igor Correia";
            Driver_Names[25] = "Sophie Levasseur";
            Driver_Names[26] = "Jonas Schiffer";
            Driver_Names[27] = "Alain Forest";
            Driver_Names[28] = "Jay Letourneau";
            Driver_Names[29] = "Esto Saari";
            Driver_Names[30] = "Yasar Atiyeh";
            Driver_Names[31] = "Callisto Calabresi";
            Driver_Names[32] = "Naota Izum";
            Driver_Names[33] = "Howard Clarke";
            Driver_Names[34] = "Wilheim Kaufmann";
            Driver_Names[35] = "Marie Laursen";
            Driver_Names[36] = "Flavio Nieves";
            Driver_Names[37] = "Peter Belousov";
            Driver_Names[38] = "Klimek Michalski";
            Driver_Names[39] = "Santiago Moreno";
            Driver_Names[40] = "Benjamin Coppens";
            Driver_Names[41] = "Noah Visser";
            Driver_Names[42] = "Gert Waldmuller";
            Driver_Names[43] = "Julian Quesada";
            Driver_Names[44] = "Daniel Jones";
            Driver_Names[45] = "Artem Markelov";
            Driver_Names[46] = "Tadasuke Makino";
            Driver_Names[47] = "Sean Gelael";
            Driver_Names[48] = "Nyck De Vries";
            Driver_Names[49] = "Jack Aitken";
            Driver_Names[50] = "George Russell";
            Driver_Names[51] = "Maximilian Gunther";
            Driver_Names[52] = "Nirei Fukuzumi";
            Driver_Names[53] = "Luca Ghiotto";
            Driver_Names[54] = "Lando Norris";
            Driver_Names[55] = "Sergio Sette Camara";
            Driver_Names[56] = "Louis Deletraz";
            Driver_Names[57] = "Antonio Fuoco";
            Driver_Names[58] = "Charles Leclerc";
            Driver_Names[59] = "Pierre Gasly";
            Driver_Names[62] = "Alexander Albon";
            Driver_Names[63] = "Nicholas Latifi";
            Driver_Names[64] = "Dorian Boccolacci";
            Driver_Names[65] = "Niko Kari";
            Driver_Names[66] = "Roberto Merhi";
            Driver_Names[67] = "Arjun Maini";
            Driver_Names[68] = "Alessio Lorandi";
            Driver_Names[69] = "Ruben Meijer";
            Driver_Names[70] = "Rashid Nair";
            Driver_Names[71] = "Jack Tremblay";
            Driver_Names[74] = "Antonio Giovinazzi";
            Driver_Names[75] = "Robert Kubica";
            Driver_Names[76] = "Alain Prost";
            Driver_Names[77] = "Ayrton Senna";
            Driver_Names[78] = "Nobuharu Matsushita";
            Driver_Names[79] = "Nikita Mazepin";
            Driver_Names[80] = "Guanya Zhou";
            Driver_Names[81] = "Mick Schumacher";
            Driver_Names[82] = "Callum Ilott";
            Driver_Names[83] = "Juan Manuel Correa";
            Driver_Names[84] = "Jordan King";
            Driver_Names[85] = "Mahaveer Raghunathan";
            Driver_Names[86] = "Tatiana Calderon";
            Driver_Names[87] = "Anthoine Hubert";
            Driver_Names[88] = "Guiliano Alesi";
            Driver_Names[89] = "Ralph Boschung";
            Driver_Names[90] = "Michael Schumacher";
            Driver_Names[91] = "Dan Ticktum";
            Driver_Names[92] = "Marcus Armstrong";
            Driver_Names[93] = "Christian Lundgaard";
            Driver_Names[94] = "Yuki Tsunoda";
            Driver_Names[95] = "Jehan Daruvala";
            Driver_Names[96] = "Gulherme Samaia";
            Driver_Names[97] = "Pedro Piquet";
            Driver_Names[98] = "Felipe Drugovich";
            Driver_Names[99] = "Robert Schwartzman";
            Driver_Names[100] = "Roy Nissany";
            Driver_Names[101] = "Marino Sato";
            Driver_Names[102] = "Aidan Jackson";
            Driver_Names[103] = "Casper Akkerman";
            Driver_Names[109] = "Jenson Button";
            Driver_Names[110] = "David Coulthard";
            Driver_Names[111] = "Nico Rosberg";
            Driver_Names[112] = "Oscar Piastri";
            Driver_Names[113] = "Liam Lawson";
            Driver_Names[114] = "Juri Vips";
            Driver_Names[115] = "Theo Pourchaire";
            Driver_Names[116] = "Richard Verschoor";
            Driver_Names[117] = "Lirim Zendeli";
            Driver_Names[118] = "David Beckmann";
            Driver_Names[119] = "Gianluca Petecof";
            Driver_Names[120] = "Matteo Nannini";
            Driver_Names[121] = "Alessio Deledda";
            Driver_Names[122] = "Bent Viscaal";
            Driver_Names[123] = "Enzo Fittipaldi";

            // Keys are team IDs from participant packets and are not contiguous, and one label can
            // appear under several keys. An ID missing from this dictionary leaves the driver's
            // stored Car value untouched.
            teamsDict = new Dictionary<int, string>()
            {
                {0, "Mercedes"},
                {1, "Ferrari"},
                {2, "Red Bull"},
                {3, "Williams"},
                {4, "Aston Martin"},
                {5, "Alpine"},
                {6, "Alpha Tauri"},
                {7, "Haas"},
                {8, "McLaren"},
                {9, "Alfa Romeo" },
                {104, "My Team"},
                {106, "PREMA Racing"},
                {107, "UNI-Virtuosi Racing"},
                {108, "Carlin"},
                {109, "Hitech Grand Prix"},
                {110, "ART Grand Prix"},
                {111, "MP Motorsport"},
                {112, "Charouz Racing System"},
                {113, "DAMS"},
                {114, "Campos Racing"},
                {115, "HWA RACELAB"},
                {116, "Trident"},
                {118, "PREMA Racing"},
                {119, "Virtuosi"},
                {120, "Carlin"},
                {121, "Hitech Grand Prix"},
                {122, "ART Grand Prix"},
                {123, "MP Motorsport"},
                {124, "Charouz Racing System"},
                {125, "DAMS"},
                {126, "Campos Racing"},
                {127, "Van Amersfoort Racing"},
                {128, "Trident"},
                {95, "Aston Martin DB11 V12"},
                {96, "Aston Martin Vantage F1 Edition"},
                {97, "Asten Martin Vantage Safetycar"},
                {98, "Ferrari F8 Tributo"},
                {99, "Ferrari Roma"},
                {100, "McLaren 720S"},
                {101, "McLaren Artura"},
                {102, "Mercedes-AMG GT Black Series Safety Car"},
                {103, "Mercedes-AMG GT R Pro"},
                {117, "Mercedes AMG GT Black Series"},
                {85, "Mercedes 2020" },
                {86, "Ferrari 2020"},
                {87, "Red Bull 2020"},
                {88, "Williams 2020"},
                {89, "Racing Point 2020"},
                {90, "Renault 2020"},
                {91, "Alpha Tauri 2020"},
                {92, "Haas 2020"},
                {93, "McLaren 2020"},
                {94, "Alfa Romeo 2020"}
            };

            // Index is the nationality ID; all 88 slots are filled.
            Nationalities[0] = "other";
            Nationalities[1] = "American";
            Nationalities[2] = "Argentinean";
            Nationalities[3] = "Australian";
            Nationalities[4] = "Austrian";
            Nationalities[5] = "Azerbaijani";
            Nationalities[6] = "Bahraini";
            Nationalities[7] = "Belgian";
            Nationalities[8] = "Bolivian";
            Nationalities[9] = "Brazilian";
            Nationalities[10] = "British";
            Nationalities[11] = "Bulgarian";
            Nationalities[12] = "Cameroonian";
            Nationalities[13] = "Canadian";
            Nationalities[14] = "Chilean";
            Nationalities[15] = "Chinese";
            Nationalities[16] = "Colombian";
            Nationalities[17] = "Costa Rican";
            Nationalities[18] = "Croatian";
            Nationalities[19] = "Cypriot";
            Nationalities[20] = "Czech";
            Nationalities[21] = "Danish";
            Nationalities[22] = "Dutch";
            Nationalities[23] = "Ecuadorian";
            Nationalities[24] = "English";
            Nationalities[25] = "Emirian";
            Nationalities[26] = "Estonian";
            Nationalities[27] = "Finnish";
            Nationalities[28] = "French";
            Nationalities[29] = "German";
            Nationalities[30] = "Ghanaian";
            Nationalities[31] = "Greek";
            Nationalities[32] = "Guatemalan";
            Nationalities[33] = "Honduran";
            Nationalities[34] = "Hong Konger";
            Nationalities[35] = "Hungarian";
            Nationalities[36] = "Icelander";
            Nationalities[37] = "Indian";
            Nationalities[38] = "Indonesian";
            Nationalities[39] = "Irish";
            Nationalities[40] = "Israeli";
            Nationalities[41] = "Italian";
            Nationalities[42] = "Jamaican";
            Nationalities[43] = "Japanese";
            Nationalities[44] = "Jordanian";
            Nationalities[45] = "Kuwaiti";
            Nationalities[46] = "Latvian";
            Nationalities[47] = "Lebanese";
            Nationalities[48] = "Lithuanian";
            Nationalities[49] = "Luxembourger";
            Nationalities[50] = "Malaysian";
            Nationalities[51] = "Maltese";
            Nationalities[52] = "Mexican";
            Nationalities[53] = "Monegasque";
            Nationalities[54] = "New Zealander";
            Nationalities[55] = "Nicaraguan";
            Nationalities[56] = "Northern Irish";
            Nationalities[57] = "Norwegian";
            Nationalities[58] = "Omani";
            Nationalities[59] = "Pakistani";
            Nationalities[60] = "Panamanian";
            Nationalities[61] = "Paraguayan";
            Nationalities[62] = "Peruvian";
            Nationalities[63] = "Polish";
            Nationalities[64] = "Portuguese";
            Nationalities[65] = "Qatari";
            Nationalities[66] = "Romanian";
            Nationalities[67] = "Russian";
            Nationalities[68] = "Salvadoran";
            Nationalities[69] = "Saudi";
            Nationalities[70] = "Scottish";
            Nationalities[71] = "Serbian";
            Nationalities[72] = "Singaporean";
            Nationalities[73] = "Slovakian";
            Nationalities[74] = "Slovenian";
            Nationalities[75] = "South Korean";
            Nationalities[76] = "South African";
            Nationalities[77] = "Spanish";
            Nationalities[78] = "Swedish";
            Nationalities[79] = "Swiss";
            Nationalities[80] = "Thai";
            Nationalities[81] = "Turkish";
            Nationalities[82] = "Uruguayan";
            Nationalities[83] = "Ukrainian";
            Nationalities[84] = "Venezuelan";
            Nationalities[85] = "Barbadian";
            Nationalities[86] = "Welsh";
            Nationalities[87] = "Vietnamese";

            // Names are stored at their compound ID. IDs 0 to 6 get no name, so looking up an ID
            // in that range yields null.
            TiresList[7] = "Inter";
            TiresList[8] = "Wet";
            TiresList[9] = "Dry";
            TiresList[10] = "Wet";
            TiresList[11] = "Super Soft";
            TiresList[12] = "Soft";
            TiresList[13] = "Medium";
            TiresList[14] = "Hard";
            TiresList[15] = "Wet";
            TiresList[16] = "C5";
            TiresList[17] = "C4";
            TiresList[18] = "C3";
            TiresList[19] = "C2";
            TiresList[20] = "C1";
            TiresList[21] = "Medium";

            // Compound IDs 0 to 6 share one colour, the same one used for IDs 9 and 20.
            for (int i = 0; i < 7; i++)
            {
                TireCol[i] = new TemporaryObjects.Col16Bit(255, 53);
            }

            TireCol[7] = new TemporaryObjects.Col16Bit(15, 0);
            TireCol[8] = new TemporaryObjects.Col16Bit(58, 191);
            TireCol[9] = new TemporaryObjects.Col16Bit(255, 53);
            TireCol[10] = new TemporaryObjects.Col16Bit(58, 191);
            TireCol[11] = new TemporaryObjects.Col16Bit(249, 0);
            TireCol[12] = new TemporaryObjects.Col16Bit(249, 0);
            TireCol[13] = new TemporaryObjects.Col16Bit(255, 0);
            TireCol[14] = new TemporaryObjects.Col16Bit(251, 160);
            TireCol[15] = new TemporaryObjects.Col16Bit(58, 191);
            TireCol[16] = new TemporaryObjects.Col16Bit(249, 0);
            TireCol[17] = new TemporaryObjects.Col16Bit(249, 0);
            TireCol[18] = new TemporaryObjects.Col16Bit(249, 0);
            TireCol[19] = new TemporaryObjects.Col16Bit(255, 0);
            TireCol[20] = new TemporaryObjects.Col16Bit(255, 53);
            TireCol[21] = new TemporaryObjects.Col16Bit(255, 0);

            // Allocated here and again in Reset_All_Data, with one flag per car slot.
            lapHistoryReceived = new bool[22];
            isReset = false;
            // Puts the cached packets, flags and GlobalSimData into their empty state before any
            // datagram arrives. It also installs a rev table, so revPercentLED is set before the
            // first frame.
            Reset_All_Data();
            {

                bool first = true;
                // TickCount counts milliseconds. first becomes true again once more than 2000 ms
                // pass with no datagram, and becomes false as soon as a datagram is processed.
                int lastReceivedTime = Environment.TickCount;
                while (SimConnect.SimRunning(ProcessNames, simID))
                {
                    // Waits for the next tick before polling. Receive.GetData returns a list of
                    // datagrams, or null when there is nothing to process.
                    simTickUtil.NewTickSleep();
                    List<byte[]> bytes = Receive.GetData();
                    if (bytes == null)
                    {
                        if (!first && lastReceivedTime + 2000 < Environment.TickCount)
                        {
                            first = true;
                        }

                        // Sleeps briefly before the next poll when nothing arrived.
                        Thread.Sleep(1);
                        continue;
                    }

                    // Datagrams are processed in list order. ProcessPacket catches its own
                    // exceptions; this handler keeps the loop alive if anything else throws, and
                    // the rest of that batch is dropped.
                    try
                    {
                        for (int i = 0; i < bytes.Count; i++)
                        {
                            ProcessPacket(bytes[i]);
                            lastReceivedTime = Environment.TickCount;
                            first = false;
                        }


                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }


        private void ProcessPacket(byte[] receiveBytes)
        {
            // Only the common header is parsed first, so packets of any other format are dropped
            // before their body is read.
            if (receiveBytes == null) { return; }
            try
            {
                header = ByteCaster.GetStructure<F12021UDPFormat.PacketHeader>(receiveBytes);

                // Other formats return here without updating headerOld.
                if (header.m_packetFormat != 2022) { return; }
                // A different session UID means a new session. Every cached packet and
                // GlobalSimData are cleared, and flashback is cancelled because there is nothing
                // to rewind.
                if (header.m_sessionUID != headerOld.m_sessionUID)
                {
                    fullreset = true;
                    reset = true;
                    flashback = false;
                    Reset_All_Data();
                }
                else
                {
                    // Within one session, a session time or frame identifier that goes backwards
                    // counts as a rewind; for example, 120.4 s followed by 95.0 s sets flashback.
                    // The flag stays set until a completed frame clears it.
                    if (header.m_sessionTime < headerOld.m_sessionTime ||
                    header.m_frameIdentifier < headerOld.m_frameIdentifier)
                    {
                        flashback = true;
                    }
                }

                // Stored before dispatch, so the next packet is compared with this one even if a
                // handler throws.
                headerOld = header;

                // Each case decodes the packet into its format structure, converts it to the
                // cached form and calls its handler. Motion, lap data, telemetry and status all
                // call ProcessPackageEveryFrame, which does its full work only once all four carry
                // the same frame.
                switch (header.m_packetId)
                {
                    case F12021UDPFormat.PacketType.Motion:
                        F12021UDPFormat.PacketMotionData packetMotionData = ByteCaster.GetStructure<F12021UDPFormat.PacketMotionData>(receiveBytes);
                        packetMotionDataNew = F12021UDPFormat.ToPacketMotionDataNew(packetMotionData);

                        ProcessPackageEveryFrame(header.m_packetId);
                        break;

                    case F12021UDPFormat.PacketType.Session:
                        F12022UDPFormat.SessionData sessionData = ByteCaster.GetStructure<F12022UDPFormat.SessionData>(receiveBytes);
                        packetSessionDataNew = F12022UDPFormat.ToSessionDataNew(sessionData);

                        ProcessPacketSessionDataNew();
                        break;

                    case F12021UDPFormat.PacketType.Lap_Data:
                        F12022UDPFormat.PacketLapData packetLapData = ByteCaster.GetStructure<F12022UDPFormat.PacketLapData>(receiveBytes);
                        packetLapDataNew = F12022UDPFormat.ToPacketLapDataNew(packetLapData);

                        ProcessPackageEveryFrame(header.m_packetId);
                        break;

                    case F12021UDPFormat.PacketType.Event:
                        F12021UDPFormat.EventData eventData = ByteCaster.GetStructure<F12021UDPFormat.EventData>(receiveBytes);
                        String eventStringCode = ((char)eventData.m_eventStringCode1).ToString() + ((char)eventData.m_eventStringCode2).ToString() + ((char)eventData.m_eventStringCode3).ToString() + ((char)eventData.m_eventStringCode4).ToString();

                        // Returning here skips the checks below, so an event packet never raises
                        // SimDataUpdated.
                        return;

                    case F12021UDPFormat.PacketType.Participants:
                        F12021UDPFormat.PacketParticipantData packetParticipantData = ByteCaster.GetStructure<F12021UDPFormat.PacketParticipantData>(receiveBytes);
                        packetParticipantDataNew = F12021UDPFormat.ToPacketParticipantDataNew(packetParticipantData);

                        ProcessPackageParticipantsEveryFiveSeconds(header.m_packetId);
                        break;

                    case F12021UDPFormat.PacketType.Car_Setups:
                        F12021UDPFormat.PacketCarSetupData packetCarSetupData = ByteCaster.GetStructure<F12021UDPFormat.PacketCarSetupData>(receiveBytes);
                        packetCarSetupDataNew = F12021UDPFormat.ToPacketCarSetupDataNew(packetCarSetupData);

                        ProcessPacketCarSetupDataNew();
                        break;

                    case F12021UDPFormat.PacketType.Car_Telemetry:
                        F12021UDPFormat.PacketCarTelemetryData packetCarTelemetryData = ByteCaster.GetStructure<F12021UDPFormat.PacketCarTelemetryData>(receiveBytes);
                        packetCarTelemetryDataNew = F12021UDPFormat.ToPacketCarTelemetryDataNew(packetCarTelemetryData);

                        ProcessPackageEveryFrame(header.m_packetId);
                        break;

                    case F12021UDPFormat.PacketType.Car_Status:
                        F12021UDPFormat.PacketCarStatusData packetCarStatusData = ByteCaster.GetStructure<F12021UDPFormat.PacketCarStatusData>(receiveBytes);
                        packetCarStatusDataNew = F12021UDPFormat.ToPacketCarStatusDataNew(packetCarStatusData);

                        ProcessPackageEveryFrame(header.m_packetId);
                        break;

                    case F12021UDPFormat.PacketType.Final_Classification:
                        F12022UDPFormat.PacketFinalClassificationData packetFinalClassificationData = ByteCaster.GetStructure<F12022UDPFormat.PacketFinalClassificationData>(receiveBytes);
                        packetFinalClassificationDataNew = F12022UDPFormat.ToPacketFinalClassificationDataNew(packetFinalClassificationData);

                        ProcessPackageFinalClassification(header.m_packetId);
                        break;

                    case F12021UDPFormat.PacketType.Lobby_Info:
                        F12021UDPFormat.PacketLobbyInfoData packetLobbyInfoData = ByteCaster.GetStructure<F12021UDPFormat.PacketLobbyInfoData>(receiveBytes);
                        packetLobbyInfoDataNew = F12021UDPFormat.ToPacketLobbyInfoDataNew(packetLobbyInfoData);

                        ProcessPackageInLobbyTwicePerSecond(header.m_packetId);
                        break;

                    case F12021UDPFormat.PacketType.Car_Damage:
                        F12022UDPFormat.PacketCarDamageData packetCarDamageData = ByteCaster.GetStructure<F12022UDPFormat.PacketCarDamageData>(receiveBytes);
                        packetCarDamageDataNew = F12022UDPFormat.ToPacketCarDamageDataNew(packetCarDamageData);

                        ProcessPacketCarDamageDataNew();
                        break;

                    case F12021UDPFormat.PacketType.Session_History:
                        F12021UDPFormat.PacketSessionHistoryData packetSessionHistoryData = ByteCaster.GetStructure<F12021UDPFormat.PacketSessionHistoryData>(receiveBytes);
                        packetSessionHistoryDataNew = F12021UDPFormat.ToPacketSessionHistoryDataNew(packetSessionHistoryData);

                        ProcessPacketSessionHistory(header.m_packetId);
                        break;
                }

                // Nothing below runs until a session packet with a known session type and a car
                // status packet covering the player index are both cached. Until then, no update
                // is raised.
                if (packetSessionDataNew == null) { return; }
                if (packetSessionDataNew.sessionData2021.m_sessionType == F12021UDPFormat.SessionType.Unknown) { return; }
                if (packetCarStatusDataNew == null) { return; }
                if (header.m_playerCarIndex >= packetCarStatusDataNew.m_carStatusData.Length) { return; }

                // Changing session type, track or formula within the same session UID resets
                // derived state and the shared data flags, and sets the new session up again. The
                // cached packets are kept (clearPacketdata false), so processing can carry on
                // straight away with the packets already held.
                if (lastPacketSessionDataNew != null && (packetSessionDataNew.sessionData2021.m_sessionType != lastPacketSessionDataNew.sessionData2021.m_sessionType ||
                    packetSessionDataNew.sessionData2021.m_trackId != lastPacketSessionDataNew.sessionData2021.m_trackId ||
                    packetSessionDataNew.sessionData2021.m_formula != lastPacketSessionDataNew.sessionData2021.m_formula))
                {
                    fullreset = true;
                    reset = true;
                    flashbackTime = 0;
                    flashback = false;
                    // Flags are still reset here, along with the rev table, race start,
                    // lap-history flags, last control values and ERS mode.
                    Reset_All_Data(false);
                    lastPacketSessionDataNew = null;
                    ProcessPacketSessionDataNew();
                }

                // refreshLCD is set only by a completed frame. The update fires on the first
                // packet that finds it set and passes the checks above.
                if (refreshLCD)
                    GlobalSimData.SimDataUpdated();

                refreshLCD = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on each motion, lap, telemetry and status packet. It registers drivers from lap
        /// data, then, once all four packets share a frame identifier, publishes the player's
        /// flags, controls, ERS, laps, sectors, positions, fuel, speed, revs, temperatures and
        /// compound. It ends by clearing flashback and requesting a refresh.
        /// </summary>
        private void ProcessPackageEveryFrame(F12021UDPFormat.PacketType type)
        {
            if (packetSessionDataNew == null) { return; }
            if (packetLapDataNew == null) { return; }

            // Drivers are registered before the frame check, so new cars appear even while the
            // packets are out of step.
            AddDriver();

            if (packetMotionDataNew == null || packetCarTelemetryDataNew == null || packetCarStatusDataNew == null) { return; }
            // All four packets must carry the lap packet's frame identifier. For example, if lap
            // and motion are at frame 500 and telemetry is still at 499, this returns. The
            // telemetry packet for 500 then re-enters the method and completes the frame.
            if (packetLapDataNew.packetLapDataNew2021.m_header.m_frameIdentifier != packetMotionDataNew.m_header.m_frameIdentifier ||
                packetMotionDataNew.m_header.m_frameIdentifier != packetLapDataNew.packetLapDataNew2021.m_header.m_frameIdentifier ||
                packetCarTelemetryDataNew.m_header.m_frameIdentifier != packetLapDataNew.packetLapDataNew2021.m_header.m_frameIdentifier ||
                packetCarStatusDataNew.m_header.m_frameIdentifier != packetLapDataNew.packetLapDataNew2021.m_header.m_frameIdentifier)
            {
                return;
            }

                // Session time from the lap packet header, published as running elapsed time.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(packetLapDataNew.packetLapDataNew2021.m_header.m_sessionTime, false, SetLapTimeType.progress));
                // Player's safety car delta in milliseconds, taken from lap data. GlobalSimData
                // picks its colour from the same value.
                CustomTimes SC_Delta = new CustomTimes(packetLapDataNew.packetLapDataNew2021.m_lapData[packetLapDataNew.packetLapDataNew2021.m_header.m_playerCarIndex].m_safetyCarDelta, false, SetLapTimeType.millis, true);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.SC_Dlta, SC_Delta);
                GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.SC_Dlta, GlobalSimData.GetSafetyCarDeltaColor(SC_Delta));

                // Player status is read through the status packet's own player index.
                var CarStatus = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex];

                // Each flag is written on every frame and is true only when the status value
                // equals its FlagColours position, so at most one of these seven is true at once.
                if (CarStatus.m_vehicleFiaFlags == (sbyte)FlagColours.BLACK) { GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, true); }
                else { GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, false); }

                if (CarStatus.m_vehicleFiaFlags == (sbyte)FlagColours.BLUE) { GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true); }
                else { GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false); }

                if (CarStatus.m_vehicleFiaFlags == (sbyte)FlagColours.CHEQUERED) { GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, true); }
                else { GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, false); }

                if (CarStatus.m_vehicleFiaFlags == (sbyte)FlagColours.Double_YELLOW) { GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, true); }
                else { GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, false); }

                if (CarStatus.m_vehicleFiaFlags == (sbyte)FlagColours.GREEN) { GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, true); }
                else { GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, false); }

                if (CarStatus.m_vehicleFiaFlags == (sbyte)FlagColours.WHITE) { GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true); }
                else { GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false); }

                if (CarStatus.m_vehicleFiaFlags == (sbyte)FlagColours.YELLOW) { GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, true); }
                else { GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, false); }


                // Safety car state comes from the session packet: 1 sets SafetyCar, 2 sets VSC,
                // and any other value clears both.
                if (packetSessionDataNew.sessionData2021.m_safetyCarStatus == 1) { GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, true); GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, false); }
                else if (packetSessionDataNew.sessionData2021.m_safetyCarStatus == 2) { GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, false); GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, true); }
                else { GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, false); GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, false); }

                // The reported gear count minus one is stored, and only when it differs, so the
                // setter runs only on a change. For example, 9 reported gears gives 8.
                if (GlobalSimData.GetMaxGear() != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxGears - 1)
                {
                    GlobalSimData.SetMaxGear(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxGears - 1);
                    
                }
                if (GlobalSimData.GetMaxRPM() != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxRPM)
                {
                    GlobalSimData.SetMaxRPM(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxRPM);
                }

                // Any non-zero limiter status lights the pit limiter LED.
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_pitLimiterStatus));

                // DRS values are published only for these three formula classes; for any other
                // class the last published DRS values remain. Convert.ToBoolean turns any non-zero
                // value true, so any non-zero activation distance lights the next-zone LED.
                if (packetSessionDataNew.sessionData2021.m_formula == (byte)CarClass.F1Mod || packetSessionDataNew.sessionData2021.m_formula == (byte)CarClass.F2 || packetSessionDataNew.sessionData2021.m_formula == (byte)CarClass.F1Gen)
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_NextZone, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsActivationDistance));
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Allowed, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsAllowed));
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Active, Convert.ToBoolean(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_drs));

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsAllowed));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, Convert.ToBoolean(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_drs));
                }

                // After a reset lastValues is null, so the first frame only seeds and publishes
                // the four settings. Later frames publish a setting and raise its change event
                // only when it differs.
                if (lastValues != null)
                {
                    if (lastValues.ABS != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_antiLockBrakes)
                    {
                        lastValues.ABS = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_antiLockBrakes;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(lastValues.ABS, false));
                        GlobalSimData.ABSChange();
                    }

                    if (lastValues.BBias != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_frontBrakeBias)
                    {
                        lastValues.BBias = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_frontBrakeBias;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomInt(lastValues.BBias, false));
                        GlobalSimData.BrakeBiasChange();
                    }

                    if (lastValues.FuelMix != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelMix)
                    {
                        lastValues.FuelMix = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelMix;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FuelMap, new CustomInt(lastValues.FuelMix, false));
                        GlobalSimData.FuelModeChange();
                    }

                    if (lastValues.TC != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tractionControl)
                    {
                        lastValues.TC = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tractionControl;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(lastValues.TC, false));
                        GlobalSimData.TCChange();
                    }
                }
                else
                {
                    lastValues = new LastValues();
                    lastValues.ABS = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_antiLockBrakes;
                    lastValues.BBias = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_frontBrakeBias;
                    lastValues.FuelMix = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelMix;
                    lastValues.TC = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tractionControl;

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(lastValues.ABS, false));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomInt(lastValues.BBias, false));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FuelMap, new CustomInt(lastValues.FuelMix, false));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(lastValues.TC, false));
                }

                // ERS values are published only for the two F1 formula classes. The deploy-mode
                // check below also sits inside this block.
                if (packetSessionDataNew.sessionData2021.m_formula == (byte)CarClass.F1Gen || packetSessionDataNew.sessionData2021.m_formula == (byte)CarClass.F1Mod)
                {
                    // The store is scaled two ways: Bat_Lvl divides it by 40000 and the bars
                    // divide it by 4,000,000. For example, a store of 3,000,000 gives a Bat_Lvl of
                    // 75 and bars of 0.75.
                    Double percentOfStoreEnergy = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersStoreEnergy / 4000000d;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersStoreEnergy / 40000d, false, 2));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, percentOfStoreEnergy);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, percentOfStoreEnergy);

                    // Energy used this lap is the deployed amount divided by 10000, and energy
                    // left is 400 minus that. For example, 1,000,000 deployed gives 100 used, 300
                    // left, a left bar of 0.75 and a used bar of 0.25. Kers is the left value
                    // rounded by Convert.ToInt32, which rounds halves to even.
                    CustomDouble eUsed = new CustomDouble((packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersDeployedThisLap / 10000d), false, 2);
                    CustomDouble eLeft = new CustomDouble(400 - eUsed.val, false, 2);

                    var eLeftBar = eLeft.val / 400.0;
                    var eUsedBar = 1.0 - eLeftBar;

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, new CustomInt(Convert.ToInt32(eLeft.val), false));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, eUsed);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, eLeft);

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, eUsedBar);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar, eLeftBar);

                // The first mode seen after a reset is published without an event; later changes
                // also raise ERSDeployModeChange. The published value is the mode plus one, so
                // mode 0 shows as 1.
                if (ERSDeployMode == -1)
                {
                    ERSDeployMode = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersDeployMode;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_DeployMode, new CustomInt(ERSDeployMode + 1, false));
                }
                else if (ERSDeployMode != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersDeployMode)
                {
                    ERSDeployMode = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersDeployMode;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_DeployMode, new CustomInt(ERSDeployMode + 1, false));
                    GlobalSimData.ERSDeployModeChange();
                }
            }

            // Starts as the packet's lap number minus one. It is replaced by the distance-based
            // lap when the player is among the registered drivers, and is passed to UpdateFuel.
            int playerCarIndex = packetLapDataNew.packetLapDataNew2021.m_header.m_playerCarIndex;
            int playerLap = packetLapDataNew.packetLapDataNew2021.m_lapData[playerCarIndex].m_currentLapNum - 1;

            int driversLapCount = 0;
            bool updatePositions = false;

            // Only drivers already registered by AddDriver are walked, and each one's lap data is
            // read at its driver ID.
            foreach (int driverID in GlobalSimData.GetDriverIDs())
            {
                driversLapCount = GlobalSimData.GetDriversLapCount(driverID);
                // Laps come from total distance divided by track length. For example, a 5000 m
                // track and 12,400 m total gives currentLap 3 and driverLap 2; currentLap is
                // always driverLap plus one.
                int currentLap = (int)(packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_totalDistance / packetSessionDataNew.sessionData2021.m_trackLength) + 1;

                float totalDistance = packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_totalDistance;
                int driverLap = (int)(totalDistance / packetSessionDataNew.sessionData2021.m_trackLength);

                if (driverID == playerCarIndex)
                {
                    playerLap = driverLap;
                }

                // Work is done only for drivers with at least one stored lap. It then runs when
                // the stored count has reached currentLap, or when the car appears to have just
                // crossed the line: sector index 0, within the first half of the lap, current lap
                // time of at most 1000 ms and a last lap time above zero.
                if (driversLapCount > 0 && (driversLapCount >= currentLap || (packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_sector == 0 && packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_lapDistance <= packetSessionDataNew.sessionData2021.m_trackLength / 2d && packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_currentLapTimeInMS <= 1000 && packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_lastLapTimeInMS > 0)))
                {
                    // Reached only through the line-crossing test. The finished lap is stored with
                    // the packet's last lap time, and the count is read again for the checks that
                    // follow.
                    if (driversLapCount < currentLap)
                    {
                        updatePositions = true;
                        GlobalSimData.AddLap(driverID, new CustomTimes(packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_lastLapTimeInMS, false), driverLap, true, false);
                        driversLapCount = GlobalSimData.GetDriversLapCount(driverID);
                    }
                    else if (driversLapCount != driverLap + 1 && flashback)
                    {
                        // During a rewind, a stored count that no longer matches the distance lap
                        // calls RemoveLaps with currentLap and the car's current 1-based sector.
                        updatePositions = true;
                        GlobalSimData.RemoveLaps(driverID, currentLap, packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_sector + 1, true);
                        driversLapCount = GlobalSimData.GetDriversLapCount(driverID);
                    }

                    // The stored sector is 1-based while the packet's is a 0-based index, so they
                    // are compared after adding one. For example, stored 1 with packet index 1
                    // means the car has entered sector 2.
                    int driversInSector = GlobalSimData.GetDriversInSector(driverID);
                    if (driversInSector != packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_sector + 1)
                    {
                        updatePositions = true;
                        // On a rewind, sectors from the current one onward are erased instead of
                        // new times being added.
                        if (flashback)
                        {// Erase current sector and ahead
                            GlobalSimData.RemoveSector(driverID, packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_sector + 1, 0);
                        }
                        else
                        {
                            // Holds the packet's current 0-based index, which equals the 1-based
                            // number of the sector just finished: 1 means sector 1 ended and 2
                            // means sector 2 ended. Index 0, a new lap, adds nothing here.
                            int oldSector = packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_sector;

                            if (oldSector > 0)
                            {
                                CustomTimes sectorTime = null;

                                if (oldSector == 1)
                                {
                                    sectorTime = new CustomTimes(packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_sector1TimeInMS, Convert.ToBoolean(packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_currentLapInvalid));
                                }
                                else
                                {
                                    // If the stored sector is still 1 when the car is already in
                                    // sector 3, the sector 1 time is added first so it is not
                                    // lost. Otherwise it is added only when GetSectortime with 0
                                    // reports no positive sector 1 time.
                                    if (driversInSector == 1)
                                    {
                                        sectorTime = new CustomTimes(packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_sector1TimeInMS, Convert.ToBoolean(packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_currentLapInvalid));
                                        GlobalSimData.AddCurrentSector(driverID, sectorTime, Sector.sector1, true);
                                    }
                                    else if (GlobalSimData.GetSectortime(driverID, 0, Sector.sector1).totalTimeInMS <= 0)
                                    {
                                        sectorTime = new CustomTimes(packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_sector1TimeInMS, Convert.ToBoolean(packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_currentLapInvalid));
                                        GlobalSimData.AddCurrentSector(driverID, sectorTime, Sector.sector1);
                                    }

                                    sectorTime = new CustomTimes(packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_sector2TimeInMS, Convert.ToBoolean(packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_currentLapInvalid));
                                }

                                // Stores the finished sector under the Sector value cast from the
                                // packet index, with the lap's invalid flag attached.
                                GlobalSimData.AddCurrentSector(driverID, sectorTime, (Sector)oldSector, true);
                            }
                        }
                    }

                    // Fires RaceStart once per reset, on the first registered driver with a lap
                    // time above zero in a race session type.
                    if (!started && packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_currentLapTimeInMS > 0 && packetSessionDataNew.sessionData2021.m_sessionType >= F12021UDPFormat.SessionType.R && packetSessionDataNew.sessionData2021.m_sessionType <= F12021UDPFormat.SessionType.R3)
                    {
                        GlobalSimData.RaceStart();
                        started = true;
                    }


                    // Updates the running lap time with its invalid flag, 1-based sector, lap
                    // fraction and pit state. A true result requests a position update.
                    if (GlobalSimData.UpdateCurrentLapTime(driverID, new CustomTimes(packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_currentLapTimeInMS, Convert.ToBoolean(packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_currentLapInvalid), SetLapTimeType.progress), packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_sector + 1, (packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_lapDistance / packetSessionDataNew.sessionData2021.m_trackLength), (PitState)packetLapDataNew.packetLapDataNew2021.m_lapData[driverID].m_pitStatus, false))
                    {
                        updatePositions = true;
                    }
                }
            }

            // Positions are rebuilt when fewer are known than the active car count (once a
            // participants packet has given it), or when any driver changed in this frame. Race
            // sessions order by race progress and all other sessions by best times.
            if ((packetParticipantDataNew != null && GlobalSimData.GetPosCount() < packetParticipantDataNew.m_numActiveCars) || updatePositions)
            {
                if (packetSessionDataNew.sessionData2021.m_sessionType >= F12021UDPFormat.SessionType.R &&
                    packetSessionDataNew.sessionData2021.m_sessionType <= F12021UDPFormat.SessionType.R3)
                {
                    GlobalSimData.UpdatePositionsRaceStyle(null);
                    GlobalSimData.UpdateGapsRaceStyle();
                }
                else
                {
                    GlobalSimData.UpdatePositionsQualyStyle();
                    GlobalSimData.UpdateGapsQualyStyle();
                }
            }
            // Fuel is updated from the player's tank level and capacity, lap and lap fraction, and
            // the flashback flag is passed along.
            GlobalSimData.UpdateFuel(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelintank,
                                     packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelCapacity,
                                     playerLap, (double)packetLapDataNew.packetLapDataNew2021.m_lapData[packetLapDataNew.packetLapDataNew2021.m_header.m_playerCarIndex].m_lapDistance / (double)packetSessionDataNew.sessionData2021.m_trackLength,
                                     true, flashback);

            GlobalSimData.UpdateSpeedKPH(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed);
            GlobalSimData.UpdateRPM(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_engineRPM, true);

            // Above the table's top threshold, OSP turns on at once and OrigRevPercent becomes 1.
            // The zero-frame count restarts each time this happens.
            if (revPercentLED[15] < packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent)
            {
                OSPCount = 0;

                if (!OSP)
                {
                    OSP = true;
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(1.00, false, 0));
                }
            }
            else if (packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent == 0)
            {
                // At zero percent with OSP on, OSP is kept for four more frames and turned off on
                // the fifth. With OSP off, OrigRevPercent is simply 0.
                if (OSP)
                {
                    OSPCount++;
                    if (OSPCount > 4)
                    {
                        OSP = false;
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(0.00, false, 0));
                    }
                }
                else
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(0.00, false, 0));
                }
            }
            else
            {

                // Any percent between zero and the top threshold turns OSP off at once and sets
                // OrigRevPercent from the number of lit lights.
                if (OSP)
                {
                    OSP = false;
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                }
                int ledsLit = 0;
                // Scans thresholds from index 14 down to 0 for the highest one below the percent.
                // The number of lit lights is that index plus one, or zero if no threshold is
                // below.
                for (int i = 14; i >= 0; i--)
                {
                    if (revPercentLED[i] < packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent)
                    { ledsLit = i + 1; break; }

                }

                // Each light is worth 0.0667. For example, with the default table 50 percent first
                // passes threshold 43 at index 6, so 7 lights give 0.4669; all 15 lights give
                // 1.0005.
                double percent = ledsLit * 0.0667;
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(percent, false, 0));
            }

            GlobalSimData.UpdateGear(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_gear);

            // Tyre surface and brake temperatures are published as CustomInt, and tyre pressures
            // as CustomDouble.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FLTyretemp, new CustomInt(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresSurfaceTemperatureFL, false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FRTyretemp, new CustomInt(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresSurfaceTemperatureFR, false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RLTyretemp, new CustomInt(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresSurfaceTemperatureRL, false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RRTyretemp, new CustomInt(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresSurfaceTemperatureRR, false));

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FLBrakeTemp, new CustomInt(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brakesTemperatureFL, false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FRBrakeTemp, new CustomInt(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brakesTemperatureFR, false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RLBrakeTemp, new CustomInt(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brakesTemperatureRL, false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RRBrakeTemp, new CustomInt(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brakesTemperatureRR, false));

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FLTyrePress, new CustomDouble(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresPressureFL, false, 1));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FRTyrePress, new CustomDouble(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresPressureFR, false, 1));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RLTyrePress, new CustomDouble(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresPressureRL, false, 1));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RRTyrePress, new CustomDouble(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresPressureRR, false, 1));

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OilTemp, new CustomInt(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_engineTemperature, false));

            // Visual compounds 16, 17 and 18 show as Soft, Medium and Hard with the actual
            // compound name in brackets. For example, visual 17 with actual 18 gives Medium (C3).
            if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tyreVisualCompound == 16)
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Soft (" + TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound] + ")");
                GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, GameClasses.DynamicColors.Red);
            }
            else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tyreVisualCompound == 17)
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Medium (" + TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound] + ")");
                GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, GameClasses.DynamicColors.Yellow);
            }

            else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tyreVisualCompound == 18)
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Hard (" + TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound] + ")");
                GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, GameClasses.DynamicColors.White);
            }
            else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tyreVisualCompound >= 0 && packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tyreVisualCompound < TiresList.Length)
            {
                // Other visual IDs within the table's range show the actual compound name alone,
                // coloured green for 7, blue for 8 and white otherwise. Visual IDs outside 0 to 21
                // show Unknown in orange.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound]);

                if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tyreVisualCompound == 7)
                {
                    GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, GameClasses.DynamicColors.Green);
                }
                else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tyreVisualCompound == 8)
                {
                    GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, GameClasses.DynamicColors.Blue);
                }
                else
                {
                    GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, GameClasses.DynamicColors.White);
                }
            }
            else
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Unknown");
                GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, GameClasses.DynamicColors.Orange);
            }

            // Car speed is divided by 3.6 to turn km/h into m/s before being passed with the four
            // wheel speeds from the motion packet. For example, 180 km/h becomes 50.
            GlobalSimData.WheelLockups(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed / 3.6, packetMotionDataNew.m_wheelSpeedFL, packetMotionDataNew.m_wheelSpeedFR, packetMotionDataNew.m_wheelSpeedRL, packetMotionDataNew.m_wheelSpeedRR);

            // Clearing flashback here means a rewind affects only the first completed frame after
            // it. refreshLCD asks ProcessPacket to raise the update, and this lap packet is kept
            // as the last synchronized one.
            flashback = false;
            refreshLCD = true;
            lastPacketLapDataNew = packetLapDataNew;
        }

        /// <summary>
        /// Runs on each participants packet. The first call after a reset, with a session cached,
        /// chooses the rev table from the player's team and formula. Every call then writes each
        /// registered driver's name and team label, but only when they differ from what is stored.
        /// </summary>
        private void ProcessPackageParticipantsEveryFiveSeconds(F12021UDPFormat.PacketType type)
        {
            // With no session packet cached yet, the choice waits for a later participants packet,
            // and the table installed by Reset_All_Data stays in use.
            if (!isRevBytesSet && packetSessionDataNew != null)
            {
                SetRevArray(packetParticipantDataNew.m_participants[packetParticipantDataNew.m_header.m_playerCarIndex].m_teamId, packetSessionDataNew.sessionData2021.m_formula);
                isRevBytesSet = true;
            }

            foreach (var driverID in GlobalSimData.GetDriverIDs())
            {
                var storedValue = GlobalSimData.GetValue_Drivers_InfoDict(driverID, KeyShort.Name);
                bool changed = false;

                if (storedValue == null)
                {
                    changed = true;
                }
                else if (storedValue.ToString() != packetParticipantDataNew.m_participants[driverID].m_name)
                {
                    changed = true;
                }

                if (changed) { GlobalSimData.AddorUpdate_Drivers_InfoDict(driverID, KeyShort.Name, packetParticipantDataNew.m_participants[driverID].m_name); }

                // Team labels are written only for IDs found in teamsDict; any other ID leaves the
                // stored Car value as it is.
                if (teamsDict.ContainsKey(packetParticipantDataNew.m_participants[driverID].m_teamId))
                {
                    var team = teamsDict[packetParticipantDataNew.m_participants[driverID].m_teamId];

                    storedValue = GlobalSimData.GetValue_Drivers_InfoDict(driverID, KeyShort.Car);
                    changed = false;

                    if (storedValue == null)
                    {
                        changed = true;
                    }
                    else if (storedValue.ToString() != team)
                    {
                        changed = true;
                    }

                    if (changed)
                    { GlobalSimData.AddorUpdate_Drivers_InfoDict(driverID, KeyShort.Car, team); }
                }
            }
        }

        /// <summary>
        /// Registers every lap-data slot whose result status is not Invalid and that GlobalSimData
        /// does not list yet. Each is added with its lap number minus one, the track length in
        /// metres and 5. Slots already listed are skipped, so calling this on every frame adds each
        /// car only once.
        /// </summary>
        private void AddDriver()
        {
            if (packetSessionDataNew == null) { return; }
            if (packetLapDataNew == null) { return; }

            var driverIds = GlobalSimData.GetDriverIDs();

            for (int i = 0; i < packetLapDataNew.packetLapDataNew2021.m_lapData.Length; i++)
            {
                if (packetLapDataNew.packetLapDataNew2021.m_lapData[i].m_resultStatus != F12021UDPFormat.ResultStatus.Invalid && !driverIds.Contains(i))
                {
                    GlobalSimData.AddDriver(i, packetLapDataNew.packetLapDataNew2021.m_lapData[i].m_currentLapNum - 1, packetSessionDataNew.sessionData2021.m_trackLength, PersonalBestData.Unit.meters, 5);
                }
            }
        }

        /// <summary>
        /// Publishes session-wide values. The one-off setup runs only while no earlier session
        /// packet has been stored; the packet it was made from is kept until the session type,
        /// track or formula changes.
        /// </summary>
        private void ProcessPacketSessionDataNew()
        {
            if (lastPacketSessionDataNew == null)
            {
                // The player ID is set first, then the labels are built and CarTrackSessionChange
                // gets the sim ID, class, TID_ track key, session label and Online or Offline
                // subfolder.
                GlobalSimData.SetPlayerID(packetSessionDataNew.sessionData2021.m_header.m_playerCarIndex);
                string carClass = GetCarClass(packetSessionDataNew.sessionData2021.m_formula);
                string session = GetSession(packetSessionDataNew.sessionData2021.m_sessionType);
                string track = "TID_" + packetSessionDataNew.sessionData2021.m_trackId.ToString();
                string subFolder = GetSubFolder(packetSessionDataNew.sessionData2021.m_networkGame);

                sessionTypeLocal = session;
                carClassIDLocal = carClass;
                GlobalSimData.CarTrackSessionChange(simID.ToString(), carClass, track, session, subFolder, false);

                // Race types are measured in laps and all others in time, using the session
                // duration in seconds times 1000. For example, 3600 s becomes 3,600,000 ms.
                if (packetSessionDataNew.sessionData2021.m_sessionType >= F12021UDPFormat.SessionType.R &&
                    packetSessionDataNew.sessionData2021.m_sessionType <= F12021UDPFormat.SessionType.R3)
                {
                    GlobalSimData.SetRaceLength(new RaceLength(packetSessionDataNew.sessionData2021.m_totalLaps));
                }
                else
                {
                    GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(packetSessionDataNew.sessionData2021.m_sessionDuration * 1000, false)));
                }

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.CarClass, carClass);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Session, session);
                // The track ID indexes TrackList22 directly, so it has to lie in 0 to 30.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Track, TrackList22[packetSessionDataNew.sessionData2021.m_trackId].Name);
                lastPacketSessionDataNew = packetSessionDataNew;
            }

            // Temperatures and time left are refreshed on every session packet, not only during
            // setup; time left is seconds times 1000.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.AirTemp, new CustomInt(packetSessionDataNew.sessionData2021.m_airTemperature, false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TrackTemp, new CustomInt(packetSessionDataNew.sessionData2021.m_trackTemperature, false));
            GlobalSimData.UpdateTimeLeft(new CustomTimes(packetSessionDataNew.sessionData2021.m_sessionTimeLeft * 1000, false, SetLapTimeType.progress));
        }

        /// <summary>
        /// Turns the player's tyre wear into remaining life, 100 minus wear, published as an
        /// integer and as a 0 to 1 bar. For example, a wear of 23.4 gives 76.6, shown as 77 with a
        /// bar of 0.766. The player index comes from the session packet's header.
        /// </summary>
        private void ProcessPacketCarDamageDataNew()
        {
            if (packetSessionDataNew == null) { return; }
            if (packetCarDamageDataNew == null) { return; }

            double TyreFL = 100 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.sessionData2021.m_header.m_playerCarIndex].m_tyresWearFL;
            double TyreFR = 100 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.sessionData2021.m_header.m_playerCarIndex].m_tyresWearFR;
            double TyreRL = 100 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.sessionData2021.m_header.m_playerCarIndex].m_tyresWearRL;
            double TyreRR = 100 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.sessionData2021.m_header.m_playerCarIndex].m_tyresWearRR;

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, new CustomInt(Convert.ToInt32(TyreFL), false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, new CustomInt(Convert.ToInt32(TyreFR), false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, new CustomInt(Convert.ToInt32(TyreRL), false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, new CustomInt(Convert.ToInt32(TyreRR), false));

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL_Bar, new CustomDouble(TyreFL / 100, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR_Bar, new CustomDouble(TyreFR / 100, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL_Bar, new CustomDouble(TyreRL / 100, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR_Bar, new CustomDouble(TyreRR / 100, false, 0));
        }

        /// <summary>
        /// Publishes the player's on-throttle and off-throttle differential and the front and rear
        /// anti-roll bar settings from each car setup packet. A session packet must be cached
        /// first.
        /// </summary>
        private void ProcessPacketCarSetupDataNew()
        {
            if (packetSessionDataNew == null) { return; }
            if (packetCarSetupDataNew == null) { return; }

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Diff_1, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_Differential_onThrottle, false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Diff_2, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_Differential_offThrottle, false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ARB_F, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_frontAntiRollBar, false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ARB_R, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_rearAntiRollBar, false));
        }

        /// <summary>
        /// Handles each car's session history at most once per reset, keyed by the car index in the
        /// packet. Later history packets for that car are ignored until Reset_All_Data clears
        /// lapHistoryReceived.
        /// </summary>
        private void ProcessPacketSessionHistory(F12021UDPFormat.PacketType type)
        {
            int carIdx = packetSessionHistoryDataNew.m_carIdx;

            if (!lapHistoryReceived[carIdx])
            {
                int numLaps = packetSessionHistoryDataNew.m_numLaps;
                for (int i = 1; i < numLaps; i++)
                {
                    F12021UDPFormat.LapHistoryData historyData = packetSessionHistoryDataNew.m_lapHistoryData[i];

                    // Each lap's valid bit flags cover the lap and each sector; a missing bit
                    // becomes the invalid flag on the matching time.
                    var validFlags = (F12021UDPFormat.ValidFlag)historyData.m_lapValidBitFlags;

                    CustomTimes lapTime = new CustomTimes(historyData.m_lapTimeInMS, !validFlags.HasFlag(F12021UDPFormat.ValidFlag.Lap));

                    CustomTimes[] sectorTimes = new CustomTimes[3];
                    sectorTimes[0] = new CustomTimes(historyData.m_sector1TimeInMS, !validFlags.HasFlag(F12021UDPFormat.ValidFlag.Sector_1));
                    sectorTimes[1] = new CustomTimes(historyData.m_sector2TimeInMS, !validFlags.HasFlag(F12021UDPFormat.ValidFlag.Sector_2));
                    sectorTimes[2] = new CustomTimes(historyData.m_sector3TimeInMS, !validFlags.HasFlag(F12021UDPFormat.ValidFlag.Sector_3));
                }
                lapHistoryReceived[carIdx] = true;
            }
        }

        private void ProcessPackageFinalClassification(F12021UDPFormat.PacketType type)
        {
        }

        private void ProcessPackageInLobbyTwicePerSecond(F12021UDPFormat.PacketType type)
        {
        }

        /// <summary>
        /// Clears per-session state. With clearPacketdata true, the default, it also drops every
        /// cached packet, resets the stored header, clears GlobalSimData and sets its fuel unit.
        /// With false, those are kept and only the flags, rev table, lap-history flags, control
        /// values and ERS mode are reset.
        /// </summary>
        public void Reset_All_Data(bool clearPacketdata = true)
        {
            // Team -1 matches none of the team checks, so the table installed here depends only on
            // formula 0. Clearing isRevBytesSet lets the participant handler pick the real table
            // afterwards.
            SetRevArray(-1, 0);
            isRevBytesSet = false;
            started = false;
            OSP = false;
            OSPCount = 0;
            lapHistoryReceived = new bool[22];
            lastValues = null;
            ERSDeployMode = -1;

            if (clearPacketdata)
            {
                packetMotionDataNew = null;
                packetSessionDataNew = null;
                packetLapDataNew = null;
                packetParticipantDataNew = null;
                packetCarSetupDataNew = null;
                packetCarTelemetryDataNew = null;
                packetCarStatusDataNew = null;
                packetFinalClassificationDataNew = null;
                packetLobbyInfoDataNew = null;
                packetCarDamageDataNew = null;
                packetSessionHistoryDataNew = null;
                lastPacketSessionDataNew = null;
                // A fresh header restarts the UID and time comparisons for the next packet.
                headerOld = new F12021UDPFormat.PacketHeader();


                // Clears the shared data and sets the fuel unit for the new session.
                GlobalSimData.Clear(3, true);
                GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Kilo, 0.75);
            }
            isReset = true;
        }

        /// <summary>
        /// Picks 16 rev-light thresholds: one table for either F2 class whatever the team, one for
        /// teams 0, 1, 3, 8 and 9, one for team 2, and a default for everything else. Every branch
        /// assigns the array, so revPercentLED is never left null.
        /// </summary>
        private void SetRevArray(int teamId, byte formula)
        {
            if (formula == (byte)CarClass.F2 || formula == (byte)CarClass.F2_2021)
            {
                // Threshold 95 appears at both index 14 and 15. At most 14 lights are lit through
                // the scan, and OSP takes over above 95 percent.
                revPercentLED = new byte[] { 30, 33, 37, 40, 43, 53, 56, 60, 63, 66, 71, 75, 78, 87, 95, 95 };
                return;
            }
            else if (teamId == 0 ||
                        teamId == 1 ||
                        teamId == 3 ||
                        teamId == 8 ||
                        teamId == 9)
            {
                // Entries 10 to 14 all hold 68, so above 68 percent all 15 lights light at once.
                // Nothing else changes until the percent passes 94.
                revPercentLED = new byte[] { 6, 12, 18, 25, 31, 37, 43, 50, 56, 62, 68, 68, 68, 68, 68, 94 };
                return;
            }
            else if (teamId == 2)
            {
                // Thresholds repeat in groups of five, so lights come on five at a time. For
                // example, 20 percent is first above 18 at index 4, lighting 5 lights.
                revPercentLED = new byte[] { 18, 18, 18, 18, 18, 37, 37, 37, 37, 37, 68, 68, 68, 68, 68, 94 };
                return;
            }
            else
            {
                revPercentLED = new byte[] { 6, 12, 18, 25, 31, 37, 43, 50, 56, 62, 68, 75, 81, 87, 93, 94 };
                return;
            }
        }
    }
}
