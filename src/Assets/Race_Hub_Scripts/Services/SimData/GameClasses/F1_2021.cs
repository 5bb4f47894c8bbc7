/*
 * Reads UDP telemetry packets of packet format 2021 and publishes the player's car data, plus
 * every car's lap, sector and position state, into GlobalSimData. The constructor fills the lookup
 * tables, resets all state and then loops while the game process runs. Each pass pulls a batch of
 * raw packets from Receive.GetData and hands each one to ProcessPacket. ProcessPacket checks the
 * format, detects new sessions and flashbacks from the header, converts the bytes into the newest
 * packet of its type and calls that type's handler. The per-frame handler publishes only when the
 * motion, lap, telemetry and status packets share one frame identifier, and it then sets a flag
 * that makes ProcessPacket signal a display refresh.
 */
using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using System;
using System.Collections.Generic;
using System.Linq;
using static Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using static F12021UDPFormat;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Holds the newest packet of each type, the lookup tables and the derived per-session state.
    /// All processing runs on the thread that called the constructor, because the receive loop
    /// lives inside the constructor itself.
    /// </summary>
    public class F1_2021
    {

        /// <summary>
        /// Maps a tyre compound id from the car status packet to a label. Only indices 7 to 21 are
        /// filled and the others stay null. For example, an actual compound of 18 gives "C3".
        /// </summary>
        string[] TiresList = new string[22];

        #region UDPData
        /// <summary>
        /// Newest decoded packet of each type. Each one is null until its first packet arrives and
        /// again after a full reset, which is why every handler checks for null before reading.
        /// </summary>
        PacketMotionDataNew packetMotionDataNew;
        PacketSessionDataNew packetSessionDataNew;
        PacketLapDataNew packetLapDataNew;
        PacketParticipantDataNew packetParticipantDataNew;
        PacketCarSetupDataNew packetCarSetupDataNew;
        PacketCarTelemetryDataNew packetCarTelemetryDataNew;
        PacketCarStatusDataNew packetCarStatusDataNew;
        PacketFinalClassificationDataNew packetFinalClassificationDataNew;
        PacketLobbyInfoDataNew packetLobbyInfoDataNew;
        PacketCarDamageDataNew packetCarDamageDataNew;
        PacketSessionHistoryDataNew packetSessionHistoryDataNew;

        /// <summary>
        /// Session packet that last set up the car class, track and session. ProcessPacket compares
        /// each newer session packet against it to detect a change of session type, track or
        /// formula.
        /// </summary>
        PacketSessionDataNew lastPacketSessionDataNew;
        /// <summary>
        /// Lap packet of the last frame that ProcessPackageEveryFrame fully published.
        /// </summary>
        PacketLapDataNew lastPacketLapDataNew;

        int highestDiff = 0;
        int lowestDiff = 0;

        #endregion

        #region StaticLists
        /// <summary>
        /// Indexed by driver id. Ids that are never assigned below stay null.
        /// </summary>
        string[] Driver_Names = new string[124];
        /// <summary>
        /// Indexed by nationality id. The array length of 88 matches the highest index filled
        /// below, which is 87.
        /// </summary>
        string[] Nationalities = new string[88];
        /// <summary>
        /// Indexed by the m_trackId of the session packet. ProcessPacketSessionDataNew reads the
        /// Name of the entry to publish KeyShort.Track.
        /// </summary>
        Track[] TrackList21 = new Track[30];
        #endregion

        /// <summary>
        /// Header of the packet now being handled. headerOld is the header of the previous packet
        /// that passed the format check, and comparing the two detects new sessions and flashbacks.
        /// </summary>
        PacketHeader header;
        PacketHeader headerOld;

        /// <summary>
        /// One flag per car index, set once that car's session history has been walked.
        /// Reset_All_Data replaces the array, so every car's history is handled again after each
        /// reset.
        /// </summary>
        bool[] lapHistoryReceived = new bool[22];

        /// <summary>
        /// Maps team ids from the participants packet to team names. Ids not in the map leave a
        /// driver's Car entry unchanged.
        /// </summary>
        Dictionary<int, string> teamsDict;

        enum surface { Tarmac, Rumble_strip, Concrete, Rock, Gravel, Mud, Sand, Grass, Water, Cobblestone, Metal, Ridged };

        /// <summary>
        /// Copies of the session and car class strings that ProcessPacketSessionDataNew publishes
        /// during session setup.
        /// </summary>
        string sessionTypeLocal;
        string carClassIDLocal;

        double SC_Dlta;

        ulong oldSessionID;
        SessionType OldSessionType;
        byte OldFormula;
        float OldSessionTime;

        /// <summary>
        /// Blocks for the whole time the game runs. The receive loop inside does not return until
        /// SimConnect.SimRunning reports false for the given process names, or until an exception
        /// escapes the inner try.
        /// </summary>
        public F1_2021(List<string> ProcessNames)
        {

            // Any exception while filling the tables, or thrown by SimRunning or GetData, ends the
            // constructor silently. The inner try below guards only the processing of packets.
            try
            {
                // The array index is the track id sent by the game. For example, a session packet
                // with m_trackId 7 publishes "Silverstone". Entries are written field by field, in
                // place in the array.
                TrackList21[0].Name = "Melbourne"; TrackList21[0].PlEnt = 4740; TrackList21[0].PlExit = 370; TrackList21[0].length = 5301;
                TrackList21[1].Name = "Paul Ricard"; TrackList21[1].PlEnt = 5580; TrackList21[1].PlExit = 510; TrackList21[1].length = 5815;
                TrackList21[2].Name = "Shanghai"; TrackList21[2].PlEnt = 5150; TrackList21[2].PlExit = 520; TrackList21[2].length = 5441;
                TrackList21[3].Name = "Sakhir"; TrackList21[3].PlEnt = 5200; TrackList21[3].PlExit = 690; TrackList21[3].length = 5409;
                TrackList21[4].Name = "Catalunya"; TrackList21[4].PlEnt = 4240; TrackList21[4].PlExit = 775; TrackList21[4].length = 4651;
                TrackList21[5].Name = "Monaco"; TrackList21[5].PlEnt = 2960; TrackList21[5].PlExit = 270; TrackList21[5].length = 3322;
                TrackList21[6].Name = "Montreal"; TrackList21[6].PlEnt = 3910; TrackList21[6].PlExit = 380; TrackList21[6].length = 4370;
                TrackList21[7].Name = "Silverstone"; TrackList21[7].PlEnt = 5340; TrackList21[7].PlExit = 655; TrackList21[7].length = 5896;
                TrackList21[8].Name = "Hockenheim"; TrackList21[8].PlEnt = 4200; TrackList21[8].PlExit = 570; TrackList21[8].length = 4572;
                TrackList21[9].Name = "Hungaroring"; TrackList21[9].PlEnt = 3940; TrackList21[9].PlExit = 610; TrackList21[9].length = 4378;
                TrackList21[10].Name = "Spa"; TrackList21[10].PlEnt = 6760; TrackList21[10].PlExit = 520; TrackList21[10].length = 7003;
                TrackList21[11].Name = "Monza"; TrackList21[11].PlEnt = 5620; TrackList21[11].PlExit = 880; TrackList21[11].length = 5797;
                TrackList21[12].Name = "Singapore"; TrackList21[12].PlEnt = 4750; TrackList21[12].PlExit = 530; TrackList21[12].length = 5059;
                TrackList21[13].Name = "Suzuka"; TrackList21[13].PlEnt = 5570; TrackList21[13].PlExit = 620; TrackList21[13].length = 5817;
                TrackList21[14].Name = "Abu Dhabi"; TrackList21[14].PlEnt = 5240; TrackList21[14].PlExit = 830; TrackList21[14].length = 5542;
                TrackList21[15].Name = "Texas"; TrackList21[15].PlEnt = 5220; TrackList21[15].PlExit = 600; TrackList21[15].length = 5515;
                TrackList21[16].Name = "Brazil"; TrackList21[16].PlEnt = 3890; TrackList21[16].PlExit = 970; TrackList21[16].length = 4293;
                TrackList21[17].Name = "Austria"; TrackList21[17].PlEnt = 3680; TrackList21[17].PlExit = 540; TrackList21[17].length = 4320;
                TrackList21[18].Name = "Sochi"; TrackList21[18].PlEnt = 5370; TrackList21[18].PlExit = 840; TrackList21[18].length = 5822;
                TrackList21[19].Name = "Mexico"; TrackList21[19].PlEnt = 4200; TrackList21[19].PlExit = 840; TrackList21[19].length = 4519;
                TrackList21[20].Name = "Baku"; TrackList21[20].PlEnt = 5620; TrackList21[20].PlExit = 620; TrackList21[20].length = 5994;
                TrackList21[21].Name = "Sakhir Short"; TrackList21[21].PlEnt = 3560; TrackList21[21].PlExit = 690; TrackList21[21].length = 3826;
                TrackList21[22].Name = "Silverstone Short"; TrackList21[22].PlEnt = 1900; TrackList21[22].PlExit = 840; TrackList21[22].length = 2100;
                TrackList21[23].Name = "Texas Short"; TrackList21[23].PlEnt = 2000; TrackList21[23].PlExit = 840; TrackList21[23].length = 2200;
                TrackList21[24].Name = "Suzuka Short"; TrackList21[24].PlEnt = 2000; TrackList21[24].PlExit = 840; TrackList21[24].length = 2300;
                TrackList21[25].Name = "Hanoi";
                TrackList21[25].PlEnt = 5606;
                TrackList21[25].PlExit = 620;
                TrackList21[25].length = 5400;
                TrackList21[26].Name = "Zandvoort";
                TrackList21[26].PlEnt = 4257;
                TrackList21[26].PlExit = 620;
                TrackList21[26].length = 3800;
                TrackList21[27].Name = "Imola";
                TrackList21[27].PlEnt = 4257;
                TrackList21[27].PlExit = 620;
                TrackList21[27].length = 3800;
                TrackList21[28].Name = "Portimao";
                TrackList21[28].PlEnt = 4257;
                TrackList21[28].PlExit = 620;
                TrackList21[28].length = 3800;
                TrackList21[29].Name = "Jeddas";
                TrackList21[29].PlEnt = 4257;
                TrackList21[29].PlExit = 620;
                TrackList21[29].length = 3800;

                // The array index is the driver id.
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

                //Needed for Cars
                teamsDict = new Dictionary<int, string>();
                // Dictionary.Add throws on a duplicate key, so each id appears once. The same name
                // can still sit under two ids, as 70 and 110 show.
                teamsDict.Add(0, "Mercedes");
                teamsDict.Add(1, "Ferrari");
                teamsDict.Add(2, "Red Bull");
                teamsDict.Add(3, "Williams");
                teamsDict.Add(4, "Aston Martin");
                teamsDict.Add(5, "Alpine");
                teamsDict.Add(6, "Alpha Tauri");
                teamsDict.Add(7, "Haas");
                teamsDict.Add(8, "McLaren");

                teamsDict.Add(9, "Alfa Romeo");
                teamsDict.Add(104, "My Team");

                teamsDict.Add(70, "ART Grand Prix");
                teamsDict.Add(71, "Campos Racing");
                teamsDict.Add(72, "Carlin");
                teamsDict.Add(73, "Charouz Racing System");
                teamsDict.Add(74, "DAMS");
                teamsDict.Add(75, "Hitech Grand Prix");
                teamsDict.Add(76, "BWT");
                teamsDict.Add(77, "MP Motorsport");
                teamsDict.Add(78, "PREMA Racing");
                teamsDict.Add(79, "Trident");
                teamsDict.Add(80, "UNI-Virtuosi Racing");

                teamsDict.Add(106, "PREMA Racing");
                teamsDict.Add(107, "UNI-Virtuosi Racing");
                teamsDict.Add(108, "Carlin");
                teamsDict.Add(109, "Hitech Grand Prix");
                teamsDict.Add(110, "ART Grand Prix");
                teamsDict.Add(111, "MP Motorsport");
                teamsDict.Add(112, "Charouz Racing System");
                teamsDict.Add(113, "DAMS");
                teamsDict.Add(114, "Campos Racing");
                teamsDict.Add(115, "HWA RACELAB");
                teamsDict.Add(116, "Trident");

                //Needed for Nationalities
                Nationalities[00] = "other";
                // Index 0, set just above, holds the fallback "other". Ids 1 to 87 are filled in
                // order.
                Nationalities[01] = "American";
                Nationalities[02] = "Argentinean";
                Nationalities[03] = "Australian";
                Nationalities[04] = "Austrian";
                Nationalities[05] = "Azerbaijani";
                Nationalities[06] = "Bahraini";
                Nationalities[07] = "Belgian";
                Nationalities[08] = "Bolivian";
                Nationalities[09] = "Brazilian";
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

                // Filled at the compound ids the per-frame handler looks up through
                // m_actualTyreCompound. Unfilled slots are null and show as an empty label.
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
                



                // Called with its default argument, so the cached packets and GlobalSimData are
                // cleared before the first packet arrives.
                Reset_All_Data();

                cnt = 0;
                cnt_2 = 0;

                // notRunning becomes true once no packet has arrived for more than 2000 ms, and
                // false again after any packet is processed. For example, if the last packet came
                // at tick 10000, the flag is set on the first empty poll after tick 12000.
                bool notRunning = true;
                int lastTickCount = Environment.TickCount;

                // The process check runs once per pass, so the loop ends on the first pass after
                // the game process goes away.
                while (SimConnect.SimRunning(ProcessNames, simID))
                {
                    // GetData returns null when nothing is waiting. Otherwise it returns every
                    // packet received since the last call, handled here in list order.
                    List<byte[]> receivedPackets = Receive.GetData();
                    if (receivedPackets == null)
                    {
                        if (!notRunning && lastTickCount + 2000 < Environment.TickCount)
                        {
                            notRunning = true;
                        }
                        // Sleeping 1 ms on an empty poll keeps the loop from spinning on the CPU
                        // while waiting for data.
                        System.Threading.Thread.Sleep(1);
                    }
                    else
                    {
                        // An exception in one packet abandons the rest of that batch, but the
                        // outer loop keeps running. lastTickCount and notRunning are updated only
                        // after a packet is processed without throwing.
                        try
                        {
                            foreach (byte[] receivedBytes in receivedPackets)
                            {
                                ProcessPacket(receivedBytes);

                                lastTickCount = Environment.TickCount;
                                notRunning = false;
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }
            catch (Exception) { }
        }

        

        /// <summary>
        /// Field initializers run before the constructor body, even though this one is declared
        /// below it, so simID is already set when the receive loop passes it to SimRunning.
        /// </summary>
        Sim_ID simID = Sim_ID.F1_2021;

        /// <summary>
        /// The last seen ABS, brake bias, fuel mix and traction control settings of the player's
        /// car. The per-frame handler raises a change event only when the new value differs from
        /// the one stored here.
        /// </summary>
        private class LastValues
        {
            public byte ABS;
            public byte BBias;
            public byte FuelMix;
            public byte TC;
        }

        /// <summary>
        /// Null means not yet seeded. Reset_All_Data sets it to null so that the next published
        /// frame stores the current values without raising any change event.
        /// </summary>
        private LastValues lastValues;

        /// <summary>
        /// The values are compared against the sbyte m_vehicleFiaFlags of the player's car. NONE
        /// and SafetyCar are matched by no flag key, so those values leave all seven keys false.
        /// </summary>
        internal enum FlagColours
        {
            NONE = 0,
            GREEN = 1,
            BLUE = 2,
            YELLOW = 3,
            SafetyCar = 4,
            WHITE = 5,
            CHEQUERED = 6,
            Double_YELLOW = 7,
            BLACK = 8
        }

        /// <summary>
        /// Handles one raw packet from start to end. It validates the header, converts the bytes
        /// into the newest packet of its type, runs that type's handler, then checks whether the
        /// session type, track or formula has changed and notifies the display. The handlers read
        /// the fields that earlier packets filled, so the order in which packets arrive decides
        /// what each handler can publish.
        /// </summary>
        void ProcessPacket(byte[] receiveBytes)
        {
            // ByteCaster.GetStructure on the next line reads the bytes, so a null batch entry is
            // dropped before anything else happens.
            if (receiveBytes == null) { return; }

            //Reduce all the boiler plate of cast byte arrays into Structs or Lists here (swaps endian if needed)
            header = ByteCaster.GetStructure<PacketHeader>(receiveBytes);

            //Incorrect format?
            if (header.m_packetFormat != 2021)
            {
                // A packet with any other format is dropped before any state changes, headerOld
                // included, so it cannot trigger a reset or a flashback.
                return;
            }

            // A new session UID causes a full reset. After construction headerOld holds a default
            // header, so the first real packet resets as well, unless its UID equals the default.
            if (header.m_sessionUID != headerOld.m_sessionUID)
            {
                flashback = false;
                // Reset_All_Data zeroes headerOld before the check below runs, so a packet that
                // starts a new session is never also flagged as a flashback.
                Reset_All_Data();

            }

            // Session time or frame id going backwards marks a flashback. For example, a previous
            // session time of 120.5 s followed by 98.0 s sets the flag. It stays set until a full
            // frame is published or the session changes.
            if ((header.m_sessionTime < headerOld.m_sessionTime) ||
                (header.m_frameIdentifier < headerOld.m_frameIdentifier))
            {
                flashback = true;
            }

            // Stored before the switch, so the next packet compares against this one even if its
            // handler throws.
            headerOld = header;

            //Each package will also have an packet ID telling us what package it is and launches the method for processing it.
            switch (header.m_packetId)
            {
                //Player's Car usefull Motion Data
                case PacketType.Motion:
                    // Each case follows the same steps: cast the raw bytes to the packet struct,
                    // convert it into its "New" object, store it in the matching field, then call
                    // the handler for that type.
                    PacketMotionData packetMotionData = ByteCaster.GetStructure<PacketMotionData>(receiveBytes);
                    packetMotionDataNew = ToPacketMotionDataNew(packetMotionData);
                    // Motion, lap, telemetry and status packets all call the same handler. It
                    // publishes only once all four carry the same frame id, so in practice the
                    // last of the four to arrive for a frame does the work.
                    ProcessPackageEveryFrame(header.m_packetId);
                    break;

                //Holds information about the session, track setup, rules, time limits and clock times.
                case PacketType.Session:
                    SessionData packetSessionData = ByteCaster.GetStructure<SessionData>(receiveBytes);
                    packetSessionDataNew = ToSessionDataNew(packetSessionData);
                    // Session setup runs here, before the change check further down, so the very
                    // first session packet becomes the baseline that later packets are compared
                    // against.
                    ProcessPacketSessionDataNew();
                    break;

                //A Lap Data Package that holds information about the Player and Rivals Laptimes
                case PacketType.Lap_Data:
                    PacketLapData packetLapData = ByteCaster.GetStructure<PacketLapData>(receiveBytes);
                    packetLapDataNew = ToPacketLapDataNew(packetLapData);
                    ProcessPackageEveryFrame(header.m_packetId);
                    break;

                //Holds important timestamped session events such as Fastest Laptimes of Purple Sector
                case PacketType.Event:
                    EventData packetEventData = ByteCaster.GetStructure<EventData>(receiveBytes);
                    // The early return skips the session change check and the display notification
                    // below for event packets.
                    return;

                //Information about all car names, numbers, teams etc. this will be send out every 5 seconds!
                case PacketType.Participants:
                    PacketParticipantData packetParticipantData = ByteCaster.GetStructure<PacketParticipantData>(receiveBytes);
                    packetParticipantDataNew = ToPacketParticipantDataNew(packetParticipantData);
                    // The handler reads packetSessionDataNew without a null check. Before any
                    // session packet has arrived, it sets no rev table and only refreshes names
                    // and teams.
                    ProcessPackageParticipantsEveryFiveSeconds(header.m_packetId);
                    break;

                //Car setup and suspension data.. not that interesting since this only seems to apply to the player's car and holds a few unknowns
                case PacketType.Car_Setups:
                    PacketCarSetupData packetCarSetupData = ByteCaster.GetStructure<PacketCarSetupData>(receiveBytes);

                    packetCarSetupDataNew = ToPacketCarSetupDataNew(packetCarSetupData);
                    // Publishes the player's differential and anti-roll bar settings.
                    ProcessPacketCarSetupDataNew();
                    break;

                //Gas/Brake Pedal positions, Brake Temps, Surface Temps. etc.
                case PacketType.Car_Telemetry:
                    PacketCarTelemetryData packetCarTelemetryData = ByteCaster.GetStructure<PacketCarTelemetryData>(receiveBytes);
                    packetCarTelemetryDataNew = ToPacketCarTelemetryDataNew(packetCarTelemetryData);
                    ProcessPackageEveryFrame(header.m_packetId);
                    break;

                //Extra Stuff from the Car up to Technical Level. Brake Bias, Ballast, TC-Setting, Fuel, DRS, ect.
                case PacketType.Car_Status:
                    PacketCarStatusData packetCarStatusData = ByteCaster.GetStructure<PacketCarStatusData>(receiveBytes);
                    packetCarStatusDataNew = ToPacketCarStatusDataNew(packetCarStatusData);
                    ProcessPackageEveryFrame(header.m_packetId);
                    break;

                //FinalClassificationData
                case PacketType.Final_Classification:
                    PacketFinalClassificationData packetfinalClassificationData = ByteCaster.GetStructure<PacketFinalClassificationData>(receiveBytes);
                    packetFinalClassificationDataNew = ToPacketFinalClassificationDataNew(packetfinalClassificationData);
                    ProcessPackageFinalClassification(header.m_packetId);
                    break;

                //Not needed probably
                case PacketType.Lobby_Info:
                    PacketLobbyInfoData packetLobbyInfoData = ByteCaster.GetStructure<PacketLobbyInfoData>(receiveBytes);
                    packetLobbyInfoDataNew = ToPacketLobbyInfoDataNew(packetLobbyInfoData);
                    ProcessPackageInLobbyTwicePerSecond(header.m_packetId);
                    break;

                //Tire Wear, Tire Damage, FlapDamage, Gearbox Damage, Engine Damage, ect. ect.
                case PacketType.Car_Damage:
                    PacketCarDamageData packetCarDamageData = ByteCaster.GetStructure<PacketCarDamageData>(receiveBytes);
                    packetCarDamageDataNew = ToPacketCarDamageDataNew(packetCarDamageData);
                    // Publishes the player's tyre wear as a percentage left.
                    ProcessPacketCarDamageDataNew();
                    break;

                //SessionHistory on player
                case PacketType.Session_History:
                    PacketSessionHistoryData packetSessionHistoryData = ByteCaster.GetStructure<PacketSessionHistoryData>(receiveBytes);
                    packetSessionHistoryDataNew = ToPacketSessionHistoryDataNew(packetSessionHistoryData);
                    // Walks each car's history at most once per reset.
                    ProcessPacketSessionHistory(header.m_packetId);
                    break;
            }

            // The steps below need a session packet with a known session type and a status packet
            // that contains the player's index.
            if (packetSessionDataNew == null) { return; }

            if (packetSessionDataNew.m_sessionType == SessionType.Unknown) { return; }

            if (packetCarStatusDataNew == null) { return; }
            // A player index that is out of range for the status array would make every read of
            // the player's status throw, so the rest is skipped.
            if (header.m_playerCarIndex >= packetCarStatusDataNew.m_carStatusData.Length) { return; }

            // A change of session type, track or formula within the same session UID resets the
            // derived state but keeps the cached packets, and sets the new session up again.
            if (lastPacketSessionDataNew != null)
            {
                //either CarClass or Track changed then clear all
                if ((packetSessionDataNew.m_sessionType != lastPacketSessionDataNew.m_sessionType) ||
                    (packetSessionDataNew.m_trackId != lastPacketSessionDataNew.m_trackId) ||
                    (packetSessionDataNew.m_formula != lastPacketSessionDataNew.m_formula))
                {
                    // Clears the flashback state so that the new session's first frame is not
                    // treated as a rewind.
                    flashbackTime = 0;
                    flashback = false;
                    // Passing false keeps the cached packets, so the next matching frame can
                    // publish at once. It still resets the rev table, the last setting values and
                    // the ERS deploy mode, so the new session's first values are stored without
                    // raising change events.
                    Reset_All_Data(false);
                    // Clearing the baseline first makes ProcessPacketSessionDataNew take its setup
                    // branch for the current packet and store that packet as the new baseline.
                    lastPacketSessionDataNew = null;
                    ProcessPacketSessionDataNew();
                }
            }

            // The flag is set only by a fully published frame. If an earlier return skips this
            // step, the flag stays set until a later packet reaches it.
            if (refreshLCD)
            {
                GlobalSimData.SimDataUpdated();
            }
            refreshLCD = false;
        }

        double flashbackTime = 0;

        /// <summary>
        /// Turns one synchronized frame of motion, lap, telemetry and status packets into published
        /// values. It covers flags, DRS and ERS, the player's settings, every driver's laps and
        /// sectors, positions and gaps, fuel, speed, RPM, shift lights, gear, tyres and brakes.
        /// When the frame ids do not match it publishes nothing and leaves the flashback flag as it
        /// is.
        /// </summary>
        void ProcessPackageEveryFrame(PacketType type)
        {
            if (packetSessionDataNew == null) { return;  }
            if (packetLapDataNew == null) { return; }
            // AddDriver runs before the other three packets are checked, so cars are registered as
            // soon as session and lap packets exist.
            AddDriver();
            if ((packetMotionDataNew == null) ||
                (packetCarTelemetryDataNew == null) ||
                (packetCarStatusDataNew == null))
                return;
            // A frame is published only when the lap, motion, telemetry and status packets carry
            // the same frame identifier. A frame missing any of them is skipped entirely.
            if ((packetLapDataNew.m_header.m_frameIdentifier == packetMotionDataNew.m_header.m_frameIdentifier) &&
                (packetMotionDataNew.m_header.m_frameIdentifier == packetLapDataNew.m_header.m_frameIdentifier) &&
                (packetCarTelemetryDataNew.m_header.m_frameIdentifier == packetLapDataNew.m_header.m_frameIdentifier) &&
                (packetCarStatusDataNew.m_header.m_frameIdentifier == packetLapDataNew.m_header.m_frameIdentifier))
            {
                //ELAPSEDTIME
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(packetLapDataNew.m_header.m_sessionTime, false, SetLapTimeType.progress));

                // The player's safety car delta is taken from the lap data, and its display colour
                // is derived from that same value.
                CustomTimes sc = new CustomTimes(packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_safetyCarDelta, false, SetLapTimeType.millis, true);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.SC_Dlta, sc);
                GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.SC_Dlta, GlobalSimData.GetSafetyCarDeltaColor(sc));

                //FLAG STUFF
                sbyte FlagsfromUDP = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags;
                // For each of the seven flag keys, the value published is true only when it
                // matches that colour. For example, a raw value of 3 sets YellowFlag true and the
                // other six false.
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, FlagsfromUDP == (sbyte)FlagColours.BLACK);
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, FlagsfromUDP == (sbyte)FlagColours.BLUE);
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, FlagsfromUDP == (sbyte)FlagColours.CHEQUERED);
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, FlagsfromUDP == (sbyte)FlagColours.Double_YELLOW);
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, FlagsfromUDP == (sbyte)FlagColours.GREEN);
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, FlagsfromUDP == (sbyte)FlagColours.WHITE);
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, FlagsfromUDP == (sbyte)FlagColours.YELLOW);

                //1 = Safety Car, 2 = Virtual Safety Car
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, packetSessionDataNew.m_safetyCarStatus == 1);
                // The safety car keys come from the session packet, not from the car's own flag
                // byte.
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, packetSessionDataNew.m_safetyCarStatus == 2);

                // The max gear is taken as m_maxGears minus 1. For example, a car reporting 8 is
                // stored as 7. It is written only when it differs from the stored value.
                if (GlobalSimData.GetMaxGear() != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxGears - 1)
                {
                    GlobalSimData.SetMaxGear(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxGears - 1);
                }
                if (GlobalSimData.GetMaxRPM() != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxRPM)
                {
                    GlobalSimData.SetMaxRPM(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxRPM);
                }

                // Convert.ToBoolean gives true for any nonzero byte, so any nonzero limiter status
                // lights the LED.
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_pitLimiterStatus));

                // The DRS LEDs and values are written only for the F1Mod, F2 and F1Gen classes.
                // Other classes keep whatever value was published before.
                if (packetSessionDataNew.m_formula == (byte)CarClass.F1Mod || packetSessionDataNew.m_formula == (byte)CarClass.F2 || packetSessionDataNew.m_formula == (byte)CarClass.F1Gen)
                {
                    // Any nonzero activation distance counts as a DRS zone coming up.
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_NextZone, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsActivationDistance));
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Allowed, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsAllowed));
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Active, Convert.ToBoolean(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_drs));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsAllowed));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, Convert.ToBoolean(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_drs));
                }

                // Each setting that changed since the last frame updates its stored copy and its
                // published value, then raises its own change event. Settings that did not change
                // are left untouched.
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
                    // The first frame after a reset publishes all four settings without raising
                    // any change event.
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

                // The ERS values are computed only for the F1Gen and F1Mod classes.
                if (packetSessionDataNew.m_formula == (byte)CarClass.F1Gen || packetSessionDataNew.m_formula == (byte)CarClass.F1Mod)
                {
                    // The store energy is scaled against 4,000,000. For example, a store of
                    // 2,000,000 gives a bar value of 0.5 and a Bat_Lvl of 50.00, because the next
                    // line divides by 40000.
                    double batteryLevel = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersStoreEnergy / 4000000d;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersStoreEnergy / 40000d, false, 2));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, batteryLevel);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, batteryLevel);

                    // The energy deployed this lap is divided by 10000 and subtracted from 400.
                    // For example, 1,000,000 deployed gives 100.00 used, 300.00 left, a left bar
                    // of 0.75 and a used bar of 0.25.
                    CustomDouble energyUsed = new CustomDouble(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersDeployedThisLap / 10000d, false, 2);
                    CustomDouble energyLeft = new CustomDouble(400d - energyUsed.val, false, 2);
                    double energyLeftBar = energyLeft.val / 400d;
                    double energyUsedBar = 1d - energyLeftBar;
                    // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                    // number.
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, new CustomInt(Convert.ToInt32(energyLeft.val), false));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, energyUsed);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, energyLeft);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, energyUsedBar);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar, energyLeftBar);

                    // A value of -1 means not yet seen. The first frame publishes the raw mode
                    // plus 1 without an event, and later frames raise an event only on a change.
                    // For example, a raw mode of 0 is shown as 1.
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

                bool UpdatePosList = false;

                // Only drivers that AddDriver has registered are visited. Each key is also used as
                // the index into the lap data array.
                foreach (int key in GlobalSimData.GetDriverIDs())
                {
                    int driversLapCount = GlobalSimData.GetDriversLapCount(key);
                    // When the stored lap count is behind the game's, one lap is added with the
                    // game's last lap time as lap currentLapNum minus 1. For example, stored 3
                    // against game 4 adds lap 3. The count is then read again for the check below.
                    if (driversLapCount < packetLapDataNew.m_lapData[key].m_currentLapNum)
                    {
                        UpdatePosList = true;
                        //We missed a lap, add a lap with unknown sectors...
                        GlobalSimData.AddLap(key, new CustomTimes(packetLapDataNew.m_lapData[key].m_lastLapTimeInMS, false, SetLapTimeType.millis), (packetLapDataNew.m_lapData[key].m_currentLapNum - 1), true, false);

                        driversLapCount = GlobalSimData.GetDriversLapCount(key);
                    }
                    else if (driversLapCount != packetLapDataNew.m_lapData[key].m_currentLapNum)
                    {
                        // A stored count above the game's lap is trimmed only during a flashback,
                        // back to the current lap and sector. Outside a flashback the full-lap
                        // removal below handles any mismatch that remains.
                        if (flashback)
                        {
                            UpdatePosList = true;
                            GlobalSimData.RemoveLaps(key, packetLapDataNew.m_lapData[key].m_currentLapNum, packetLapDataNew.m_lapData[key].m_sector + 1, true);
                        }

                        driversLapCount = GlobalSimData.GetDriversLapCount(key);
                    }

                    // Any mismatch still left after adding or trimming is removed as whole laps
                    // down to the game's current lap number.
                    if (driversLapCount != packetLapDataNew.m_lapData[key].m_currentLapNum)
                    {
                        UpdatePosList = true;
                        GlobalSimData.RemoveLaps(key, packetLapDataNew.m_lapData[key].m_currentLapNum, -1, true); // -1 = full lap
                    }

                    // The game sends 0-based sectors, while the stored sector is 1-based, hence
                    // the plus 1 in each comparison.
                    int driversInSector = GlobalSimData.GetDriversInSector(key);
                    if (driversInSector != (packetLapDataNew.m_lapData[key].m_sector + 1))
                    {
                        UpdatePosList = true;

                        // In a flashback the stored sector state is rolled back to the game's
                        // sector instead of recording a new sector time.
                        if (flashback)
                        {
                            GlobalSimData.RemoveSector(key, (packetLapDataNew.m_lapData[key].m_sector + 1), 0);
                        }
                        else
                        {
                            switch (packetLapDataNew.m_lapData[key].m_sector)
                            {
                                // Entering sector 2 records the sector 1 time and the current
                                // lap's invalid state.
                                case 1:
                                    //Sector2 just started
                                    CustomTimes s1time = new CustomTimes(packetLapDataNew.m_lapData[key].m_sector1TimeInMS,
                                        Convert.ToBoolean(packetLapDataNew.m_lapData[key].m_currentLapInvalid), SetLapTimeType.millis);
                                    GlobalSimData.AddCurrentSector(key, s1time, Sector.sector1, true);
                                    break;
                                case 2:
                                    //Sector3 just started
                                    if (driversInSector == 1)
                                    {
                                        //we missed updates (pitstop or setup or whatever) so assume Sector1 == Sector2
                                        CustomTimes s2time = new CustomTimes(packetLapDataNew.m_lapData[key].m_sector1TimeInMS,
                                            Convert.ToBoolean(packetLapDataNew.m_lapData[key].m_currentLapInvalid), SetLapTimeType.millis);
                                        GlobalSimData.AddCurrentSector(key, s2time, Sector.sector1, true);
                                    }
                                    else
                                    {
                                        //save time for Sector1
                                        if (GlobalSimData.GetSectortime(key, 0, Sector.sector1).totalTimeInMS <= 0)
                                        {
                                            CustomTimes s2time = new CustomTimes(packetLapDataNew.m_lapData[key].m_sector1TimeInMS,
                                            Convert.ToBoolean(packetLapDataNew.m_lapData[key].m_currentLapInvalid), SetLapTimeType.millis);
                                            GlobalSimData.AddCurrentSector(key, s2time, Sector.sector1, false);
                                        }
                                    }
                                    // The game's sector 2 time is recorded under Sector.sector2
                                    // when sector 3 begins.
                                    CustomTimes s3time = new CustomTimes(packetLapDataNew.m_lapData[key].m_sector2TimeInMS,
                                        Convert.ToBoolean(packetLapDataNew.m_lapData[key].m_currentLapInvalid), SetLapTimeType.millis);
                                    GlobalSimData.AddCurrentSector(key, s3time, Sector.sector2, true);
                                    break;
                                // The return to sector 1 at the start of a lap is handled by the
                                // lap count checks above.
                                default:
                                    //Sector1 started (Sector 0)
                                    break;
                            }
                        }
                    }

                    // The lap fraction is lap distance divided by track length. For example, 2650
                    // m of a 5301 m track gives about 0.5. A true result means the driver's state
                    // changed and positions must be rebuilt.
                    if (GlobalSimData.UpdateCurrentLapTime(key,
                                                           new CustomTimes(packetLapDataNew.m_lapData[key].m_currentLapTimeInMS,
                                                                           Convert.ToBoolean(packetLapDataNew.m_lapData[key].m_currentLapInvalid), SetLapTimeType.progress),
                                                           packetLapDataNew.m_lapData[key].m_sector + 1,
                                                           packetLapDataNew.m_lapData[key].m_lapDistance / packetSessionDataNew.m_trackLength,
                                                           (PitState)packetLapDataNew.m_lapData[key].m_pitStatus,
                                                           false))
                    {
                        UpdatePosList = true;
                    }
                }

                // Positions and gaps are rebuilt when fewer positions exist than active cars (once a
                // participants packet has given their count), or when any lap, sector or
                // current-lap update changed something. Races order by progress and other sessions
                // by best time.
                if ((packetParticipantDataNew != null && GlobalSimData.GetPosCount() < packetParticipantDataNew.m_numActiveCars) || UpdatePosList == true)
                {
                    // Race and Race_2 order the cars by race progress. Every other session type
                    // orders them by best time.
                    if (packetSessionDataNew.m_sessionType == SessionType.Race || packetSessionDataNew.m_sessionType == SessionType.Race_2)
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



                // Completed laps are passed as the current lap number minus 1, together with the
                // fraction of the current lap, so fuel use can be tracked per lap. The flashback
                // state is passed along as well.
                GlobalSimData.UpdateFuel(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelintank, packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelCapacity, packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_currentLapNum - 1, packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_lapDistance / packetSessionDataNew.m_trackLength, true, flashback);

                GlobalSimData.UpdateSpeedKPH(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed);

                GlobalSimData.UpdateRPM(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_engineRPM, true);

                //Shift lights: above the last LED step the car is over the shift point
                int revLightsPercent = packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent;
                // Index 15 of the rev table is the shift point. Every frame above it resets the
                // drop-out counter, and entering this state publishes a full bar once.
                if (revPercentLED[15] < revLightsPercent)
                {
                    OSPCount = 0;
                    if (!OSP)
                    {
                        OSP = true;
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(1d, false, 0));
                    }
                }
                else if (revLightsPercent == 0)
                {
                    // While over the shift point, five frames in a row at 0 percent are needed
                    // before the state ends. The counter reaches 5 on the fifth such frame and
                    // clears OSP. Without OSP, a 0 percent frame just publishes an empty bar.
                    if (OSP)
                    {
                        OSPCount++;
                        if (OSPCount > 4)
                        {
                            OSP = false;
                            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(0d, false, 0));
                        }
                    }
                    else
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(0d, false, 0));
                    }
                }
                else
                {
                    // A nonzero reading below the shift point ends the over-shift state at once,
                    // without any counting.
                    if (OSP)
                    {
                        OSP = false;
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                    }
                    // litLeds is the highest LED step whose threshold lies below the reading, plus
                    // 1. The result is scaled by 0.0667, which is about 1/15. For example, with
                    // the default table a reading of 40 stops at index 5 (37), so 6 LEDs are lit
                    // and the bar shows about 0.4. A reading of 5 lights nothing.
                    int litLeds = 0;
                    for (int led = 14; led >= 0; led--)
                    {
                        if (revPercentLED[led] < revLightsPercent)
                        {
                            litLeds = led + 1;
                            break;
                        }
                    }
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(litLeds * 0.0667, false, 0));
                }

                GlobalSimData.UpdateGear(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_gear);
                // Surface temperature, brake temperature and oil temperature are published as
                // integers. Tyre pressures keep one decimal place.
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

                // Visual compounds 16, 17 and 18 are labelled by their visual name, with the
                // actual compound in brackets, and each gets its own colour. For example, visual
                // 16 with actual 17 gives "Soft (C4)" in red.
                if(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tyreVisualCompound == 16)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Soft (" + TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound] + ")");
                    GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Red);
                }else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tyreVisualCompound == 17)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Medium (" + TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound] + ")");
                    GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Yellow);
                }
                else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tyreVisualCompound == 18)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Hard (" + TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound] + ")");
                    GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.White);
                }
                else if(((packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tyreVisualCompound >= 0) && (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tyreVisualCompound < TiresList.Length)))
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound]);
                    if(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tyreVisualCompound == 7)
                    {
                        GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Green);
                    }else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tyreVisualCompound == 8)
                    {
                        GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Blue);
                    }
                    else
                    {
                        GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.White);
                    }
                }
                else
                {
                    // Visual ids outside the table's range show "Unknown" in orange.
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Unknown");
                    GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Orange);
                }

                // Speed in km/h is divided by 3.6 to give m/s before it is compared with the four
                // wheel speeds. For example, 180 km/h becomes 50 m/s.
                GlobalSimData.WheelLockups(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed / 3.6, packetMotionDataNew.m_wheelSpeedFL, packetMotionDataNew.m_wheelSpeedFR, packetMotionDataNew.m_wheelSpeedRL, packetMotionDataNew.m_wheelSpeedRR);


                // The flashback flag is cleared only after a full frame has been published, so
                // exactly one synchronized frame handles the rewind in the laps, sectors and fuel.
                flashback = false;

                // ProcessPacket only notifies the display after a full frame was published here.
                refreshLCD = true;
                lastPacketLapDataNew = packetLapDataNew;
            }
        }

        /// <summary>
        /// The rev table is chosen from the player's team once per reset, on the first participants
        /// packet that arrives after a session packet is known.
        /// </summary>
        private bool isRevBytesSet = false;
        /// <summary>
        /// Holds 16 thresholds in percent. Indices 0 to 14 are the LED steps and index 15 is the
        /// shift point.
        /// </summary>
        private byte[] revPercentLED;

        /// <summary>
        /// Both F2 classes get one table, whatever the team. Other formulas pick a table by team
        /// id, and ids not matched by a case get the evenly stepped default. Every branch assigns a
        /// table, so the table is never null once Reset_All_Data has called this method.
        /// </summary>
        void SetRevArray(int teamId, byte formula)
        {
            if(formula == (byte)CarClass.F2 || formula == (byte)CarClass.F2_2021)
                revPercentLED = new byte[] { 30, 33, 37, 40, 43, 53, 56, 60, 63, 66, 71, 75, 78, 87, 95, 95 };
            else
            {
                switch(teamId)
                {
                    case 0:
                    case 3:
                    case 8:
                        // The repeated 68 entries light several LEDs at the same reading. For
                        // example, a reading of 70 stops at index 14, so 15 LEDs are lit and the
                        // bar shows about 1.0.
                        revPercentLED = new byte[] { 6, 12, 18, 25, 31, 37, 43, 50, 56, 62, 68, 68, 68, 68, 68, 94 };
                        break;
                    case 2:
                        // This table steps in blocks of five. For example, a reading of 20 stops
                        // at index 4 (18), so 5 LEDs are lit and the bar shows about 0.33.
                        revPercentLED = new byte[] { 18, 18, 18, 18, 18, 37, 37, 37, 37, 37, 68, 68, 68, 68, 68, 94 };
                        break;
                    default:
                        revPercentLED = new byte[] { 6, 12, 18, 25, 31, 37, 43, 50, 56, 62, 68, 75, 81, 87, 93, 94 };
                        break;
                }
            }
        }

        /// <summary>
        /// Sets up the rev table when it can, then refreshes the name and team of every registered
        /// driver from the participants packet. A value is written only when it differs from what
        /// is stored.
        /// </summary>
        void ProcessPackageParticipantsEveryFiveSeconds(PacketType type)
        {
            if (!isRevBytesSet)
            {
                if(packetSessionDataNew != null)
                {
                    // The team comes from the player's own entry, found through the player index
                    // in the participants header.
                    SetRevArray(packetParticipantDataNew.m_participants[packetParticipantDataNew.m_header.m_playerCarIndex].m_teamId, packetSessionDataNew.m_formula);
                    isRevBytesSet = true;
                }
            }

            ParticipantDataNew[] participants = packetParticipantDataNew.m_participants;
            // Only drivers already registered by AddDriver are updated. A car that appears in this
            // packet first gets its name on a later participants packet.
            foreach (int key in GlobalSimData.GetDriverIDs())
            {
                string driversName;

                driversName = participants[key].m_name;

                object listDriversName = GlobalSimData.GetValue_Drivers_InfoDict(key, KeyShort.Name);
                // A missing entry or a different string is written, so an unchanged name causes no
                // update.
                if (listDriversName == null || listDriversName.ToString() != driversName)
                {
                    GlobalSimData.AddorUpdate_Drivers_InfoDict(key, KeyShort.Name, driversName);
                }

                // Team ids not in teamsDict leave any stored team as it is.
                if (teamsDict.ContainsKey(participants[key].m_teamId))
                {
                    String team = teamsDict[participants[key].m_teamId];
                    object listTeam = GlobalSimData.GetValue_Drivers_InfoDict(key, KeyShort.Car);
                    if (listTeam == null || listTeam.ToString() != team)
                    {
                        GlobalSimData.AddorUpdate_Drivers_InfoDict(key, KeyShort.Car, team);
                    }
                }
            }
        }

        /// <summary>
        /// Registers every car whose result status is not Invalid and that is not yet known. Each
        /// one starts with its completed lap count and the session's track length.
        /// </summary>
        void AddDriver()
        {
            if (packetSessionDataNew == null) { return; }
            if (packetLapDataNew == null) { return; }

            // The id list is read once before the loop. Each car index is visited once, so a
            // driver cannot be added twice within a single call.
            ICollection<int> driverIDs = GlobalSimData.GetDriverIDs();


            LapDataNew[] lapData = packetLapDataNew.m_lapData;
            for (int driverId = 0; driverId < lapData.Length; driverId++)
            {
                if (lapData[driverId].m_resultStatus != ResultStatus.Invalid)
                {
                    if (!driverIDs.Contains(driverId))
                    {
                        // The starting lap count is the current lap minus 1. The track length
                        // comes from the session packet and is given in meters.
                        GlobalSimData.AddDriver(driverId, (lapData[driverId].m_currentLapNum - 1), packetSessionDataNew.m_trackLength, PersonalBestData.Unit.meters, 5);
                    }
                }
            }
        }

        private int cnt = 0;
        private int cnt_2 = 0;

        /// <summary>
        /// The car class, session, track and race length are set up from the first session packet
        /// only, which is kept as the last one until the session type, track or formula changes.
        /// Temperatures and time left are refreshed on every session packet.
        /// </summary>
        void ProcessPacketSessionDataNew()
        {
            if (lastPacketSessionDataNew == null)
            {
                // The player index comes from the session packet header.
                GlobalSimData.SetPlayerID(packetSessionDataNew.m_header.m_playerCarIndex);

                string carClass = GetCarClass(packetSessionDataNew.m_formula);
                string currentSession = GetSession(packetSessionDataNew.m_sessionType);
                // The track key is built from the raw id. For example, track id 7 gives "TID_7".
                string currentTrack = "TID_" + packetSessionDataNew.m_trackId.ToString();
                String subFolder = GetSubFolder(packetSessionDataNew.m_networkGame);

                sessionTypeLocal = currentSession;
                carClassIDLocal = carClass;

                // The class, track, session and network subfolder are announced once per setup,
                // before the race length is set.
                GlobalSimData.CarTrackSessionChange(Sim_ID.F1_2021.ToString(), carClass, currentTrack, currentSession, subFolder, false);

                // needed for session time
                if (packetSessionDataNew.m_sessionType == SessionType.Race || packetSessionDataNew.m_sessionType == SessionType.Race_2)
                {
                    // Races are measured in laps. Other sessions use their duration, converted
                    // from seconds to milliseconds, so 3600 s becomes 3,600,000 ms.
                    GlobalSimData.SetRaceLength(new RaceLength(packetSessionDataNew.m_totalLaps));
                }
                else
                {
                    GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(packetSessionDataNew.m_sessionDuration * 1000, false)));
                }



                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.CarClass, carClass);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Session, currentSession);

                // A track id of 30 or more is outside TrackList21 and throws here, before the
                // baseline is stored.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Track, TrackList21[packetSessionDataNew.m_trackId].Name);
                // Storing the baseline here means later session packets skip this setup block
                // until ProcessPacket clears it.
                lastPacketSessionDataNew = packetSessionDataNew;
            }

            // The temperatures and the time left are refreshed on every session packet, not only
            // during setup.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.AirTemp, new CustomInt(packetSessionDataNew.m_airTemperature, false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TrackTemp, new CustomInt(packetSessionDataNew.m_trackTemperature, false));

            // The session time left is sent in seconds and converted to milliseconds here.
            GlobalSimData.UpdateTimeLeft(new CustomTimes(packetSessionDataNew.m_sessionTimeLeft * 1000, false, SetLapTimeType.progress));
        }

        /// <summary>
        /// Converts the wear of each of the player's tyres into the percentage left. For example,
        /// 23.4 wear gives 76.6 left, which is published as 77 and as a bar value of 0.766.
        /// </summary>
        void ProcessPacketCarDamageDataNew()
        {
            if (packetSessionDataNew == null) { return; }
            if (packetCarDamageDataNew == null) { return; }

            // The player index is taken from the session packet header, not from the damage
            // packet.
            double tyreLeftFL = 100d - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.m_header.m_playerCarIndex].m_tyresWearFL;
            double tyreLeftFR = 100d - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.m_header.m_playerCarIndex].m_tyresWearFR;
            double tyreLeftRL = 100d - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.m_header.m_playerCarIndex].m_tyresWearRL;
            double tyreLeftRR = 100d - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.m_header.m_playerCarIndex].m_tyresWearRR;
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, new CustomInt(Convert.ToInt32(tyreLeftFL), false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, new CustomInt(Convert.ToInt32(tyreLeftFR), false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, new CustomInt(Convert.ToInt32(tyreLeftRL), false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, new CustomInt(Convert.ToInt32(tyreLeftRR), false));

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL_Bar, new CustomDouble(tyreLeftFL / 100, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR_Bar, new CustomDouble(tyreLeftFR / 100, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL_Bar, new CustomDouble(tyreLeftRL / 100, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR_Bar, new CustomDouble(tyreLeftRR / 100, false, 0));
        }

        /// <summary>
        /// Publishes the on-throttle and off-throttle differential and the front and rear anti-roll
        /// bar settings of the player's car. The player index comes from the setup packet's own
        /// header.
        /// </summary>
        void ProcessPacketCarSetupDataNew()
        {
            if (packetSessionDataNew == null) { return; }
            if (packetCarSetupDataNew == null) { return; }

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Diff_1, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_Differential_onThrottle, false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Diff_2, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_Differential_offThrottle, false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ARB_F, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_frontAntiRollBar, false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ARB_R, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_rearAntiRollBar, false));
        }

        void ProcessPacketSessionHistory(PacketType type)
        {
            //not needed anymore but maybe later...

            int carHistory = packetSessionHistoryDataNew.m_carIdx;
            // The flag is checked and set per car index, so each car's history is walked at most
            // once until the next reset.
            if (!lapHistoryReceived[carHistory])
            {
                // The walk starts at history index 1 and runs up to m_numLaps.
                for (int i = 1; i < packetSessionHistoryDataNew.m_numLaps; i++)
                {
                    LapHistoryData historyData = packetSessionHistoryDataNew.m_lapHistoryData[i];
                    ValidFlag validFlags = (ValidFlag)historyData.m_lapValidBitFlags;

                    CustomTimes lapTimes = new CustomTimes(historyData.m_lapTimeInMS, !validFlags.HasFlag(ValidFlag.Lap), SetLapTimeType.millis);

                    //Need to to this according to Codemasters, because in Silverstone they changed the 3rd Sector after starting the Race
                    CustomTimes[] sectorTimes = { new CustomTimes(historyData.m_sector1TimeInMS, !validFlags.HasFlag(ValidFlag.Sector_1), SetLapTimeType.millis),
                                                     new CustomTimes(historyData.m_sector2TimeInMS, !validFlags.HasFlag(ValidFlag.Sector_2), SetLapTimeType.millis),
                                                     new CustomTimes(historyData.m_sector3TimeInMS, !validFlags.HasFlag(ValidFlag.Sector_3), SetLapTimeType.millis) };
                }
                lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx] = true;
            }

            //not needed anymore but maybe later...
        }

        void ProcessPackageFinalClassification(PacketType type)
        {
        }

        void ProcessPackageInLobbyTwicePerSecond(PacketType type)
        {
        }

        /// <summary>
        /// Clears the derived state of the session every time: the rev table, the over-shift state,
        /// history flags, last settings and ERS mode. When clearPacketdata is true, which happens
        /// on a new session UID, it also drops every cached packet and the old header and clears
        /// GlobalSimData. A change of type, track or formula passes false and keeps the packets.
        /// </summary>
        public void Reset_All_Data(bool clearPacketdata = true)
        {
            // Installs a rev table before any participants packet arrives, so the per-frame
            // handler always has one to read.
            SetRevArray(-1, 0);
            isRevBytesSet = false;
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

                // A default header makes the next packet's comparisons treat it as the first
                // packet of a session.
                headerOld = new PacketHeader();

                GlobalSimData.Clear(3, true);
                // The fuel unit is set again after the store is cleared.
                GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Kilo, 0.75);
            }
        }

        /// <summary>
        /// Both F1Mod and F1Gen map to "F1 Modern". Any id without a case gives "Unknown", and that
        /// string is passed on as the class name.
        /// </summary>
        string GetCarClass(byte formulaID)
        {
            switch (formulaID)
            {
                case (byte)CarClass.F1Mod:
                    return "F1 Modern";
                case (byte)CarClass.F1Clas:
                    return "F1 Classic";
                case (byte)CarClass.F2:
                    return "F2 2020";
                case (byte)CarClass.F1Gen:
                    return "F1 Modern";
                case (byte)CarClass.F2_2021:
                    return "F2 2021";
                default:
                    return "Unknown";
            }
        }
         /// <summary>
         /// Relies on the order of the SessionType values for the ranges Q1 to OSQ and FP1 to
         /// Short_P. TT is checked first, and Race or Race_2 before the practice range, so a value
         /// in several groups takes the first match.
         /// </summary>
         string GetSession(SessionType m_sessionType)
        {
            if (m_sessionType == SessionType.TT)
            {
                return "TimeTrial";
            }
            else if (SessionType.Q1 <= m_sessionType && m_sessionType <= SessionType.OSQ)
            {
                return "Qualy";
            }
            else if (m_sessionType == SessionType.Race || m_sessionType == SessionType.Race_2)
            {
                return "Race";
            }
            else if (SessionType.FP1 <= m_sessionType && m_sessionType <= SessionType.Short_P)
            {
                return "Practice";
            }
            else
            {
                return "Unknown";
            }
        }

        /// <summary>
        /// Only a value of 1 gives "Online". Every other byte, including 0, gives "Offline".
        /// </summary>
        String GetSubFolder(byte m_networkGame)
        {
            String subFolder = "Offline";
            if (m_networkGame == 1)
            {
                subFolder = "Online";
            }
            return subFolder;
        }

        /// <summary>
        /// Set when the header's time or frame id goes backwards. It is cleared by a published
        /// frame or a session change, and while set it makes laps and sectors roll back instead of
        /// advance.
        /// </summary>
        bool flashback = false;

        double PLDelta;
        double DeltaPen;

        bool invalid = false;

        double stopTime;

        /// <summary>
        /// True while the rev lights are above the shift point. OSPCount counts the frames in a row
        /// at 0 percent while it is true.
        /// </summary>
        bool OSP = false;
        int OSPCount = 0;

        /// <summary>
        /// A value of -1 means no deploy mode has been seen since the last reset.
        /// </summary>
        public int ERSDeployMode = -1;

        /// <summary>
        /// Set by a published frame and cleared by ProcessPacket after it signals
        /// GlobalSimData.SimDataUpdated.
        /// </summary>
        private bool refreshLCD;
    }
}
