/*
 * Reads and writes per-user UDP settings under the UDP_Config folder. UDP_Receive.ini holds one
 * "port" per sim section, read by GetUDPReceiveConfig and written by SetUDPReceivePort. A per-sim
 * "<id>.ini" holds forwarding targets in sections FW_0 to FW_49, each with IP, port, active and
 * Format keys. GetEndPointFromSection turns such a section into an EndPoint or null, and the
 * reading and removing methods rewrite the file without the sections it rejects. Changes are gated
 * by GlobalData checks on controlNum, the running sim and the sim id range.
 */
using QuavaVex.Services.SoftwareUpdate;
using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using System.Collections.Generic;
using System;
using System.IO;
using System.Net;
using IniParser;
using QuavaVex.Services;
using IniParser.Model;
using EndPoint = Assets.Race_Hub_Scripts.Services.SimData.UDP.EndPoint;

namespace Assets.Race_Hub_Scripts.Services.SimData.Tools
{
    /// <summary>
    /// Outcome codes returned by SetUDPReceivePort.
    /// </summary>
    public enum PortResult : int
    {
        Success,
        OutOfRange,
        SimIsRunning,
        AlreadySet,
        UsedForForwarding,
        NotUsingUDP,
        AccessDenied,
        UnknownError,
    }

    public static class UDPConfig
    {
        /// <summary>
        /// Returns the configured receive port per sim. It is empty when the GlobalData check
        /// fails, the file is missing, or the file cannot be parsed.
        /// </summary>
        public static Dictionary<Sim_ID, int> GetUDPReceiveConfig(int controlNum)
        {
            Dictionary<Sim_ID, int> udpConfig = new Dictionary<Sim_ID, int>();
           
            if (GlobalData.CompareIdentifyer(controlNum, true))
            {
                var userDataPath = SoftwareUpdateService.GetWinUserDataPath();

                var filedir = userDataPath
                    + @"UDP_Config\"
                                        + @"UDP_Receive.ini";

                if (!File.Exists(filedir))
                    return udpConfig;
                FileIniDataParser parser = new FileIniDataParser();
                IniData data;
                try
                {
                    data = parser.ReadFile(filedir);
                }
                catch
                {
                    // An unparsable UDP_Receive.ini is deleted, so the next SetUDPReceivePort
                    // starts from a fresh file.
                    File.Delete(filedir);
                    return udpConfig;
                }

                Sim_ID sim_Id;
                int port;
                foreach (var section in data.Sections)
                {
                    if (Enum.TryParse(section.SectionName, out sim_Id))
                    {
                        // Kept only when the id is in 3001–3039 and the port parses and lies
                        // within simPortRange, both ends included.
                        if ((int)sim_Id > 3000 && (int)sim_Id < 3040                            
                            && section.Keys.ContainsKey("port") 
                            && int.TryParse(section.Keys["port"], out port)
                            && port >= Network.simPortRange.Min
                            && port <= Network.simPortRange.Max)
                        { 
                            udpConfig.Add(sim_Id, port);
                        }
                    }
                }
            }

            return udpConfig;
        }
        
        public static PortResult SetUDPReceivePort(int controlNum, Sim_ID id, int portNew)
        {
            if (!GlobalData.CompareIdentifyer(controlNum, false)) return PortResult.AccessDenied;
            // The port of a sim that is currently running cannot be changed.
            if (GlobalData.SimRunning == id) return PortResult.SimIsRunning;

            var udpinfo =GlobalData.GetUDPinfo(id);
            if (udpinfo == null) return PortResult.NotUsingUDP;

            if (portNew < Network.simPortRange.Min || portNew > Network.simPortRange.Max)
                return PortResult.OutOfRange;

            var forwardings = Forward.GetUDPForwardingList(id);
            foreach (var forward in forwardings) //check that the new port is not already configured to forward
            {
                ErrorInformer.AddMessageWithTrace("forwarding: " + forward.IP_Str + ":" + forward.port.ToString() + " format" + forward.format + " act" + forward.active.ToString(), "UDPConfig");
                if (forward.IP_Str == Network.localIP_Str || forward.IP_Str == "127.0.0.1")
                {
                    if (forward.port == portNew)
                        return PortResult.UsedForForwarding;
                }
            }


            var userpath = SoftwareUpdateService.GetWinUserDataPath() + @"UDP_Config\";

            var filedir = userpath
                                    + @"UDP_Receive.ini";

            FileIniDataParser parser = new FileIniDataParser();
            IniData data;

            if (File.Exists(filedir))
                data = parser.ReadFile(filedir);
            else
            {
                data = new IniData();

                if (!Directory.Exists(userpath))
                        Directory.CreateDirectory(userpath);
            }

            if (!data.Sections.ContainsSection(id.ToString()))
                data.Sections.AddSection(id.ToString());

            // No stored port yet: the key is added and the file written.
            if (!data[id.ToString()].ContainsKey("port"))
            {
                data[id.ToString()].AddKey("port", portNew.ToString());
                parser.WriteFile(filedir, data);
                return PortResult.Success;
            }
            else
            {
                int port;
                try
                {
                    port = Convert.ToInt32(data[id.ToString()]["port"]);
                }
                catch
                {
                    // An unreadable stored value counts as 0, so any new port other than 0 is
                    // written over it.
                    port = 0;
                }
                if (port != portNew)
                {
                    data[id.ToString()]["port"] = portNew.ToString();

                    parser.WriteFile(filedir, data);
                    return PortResult.Success;
                }
                else
                {
                    // The file already holds portNew. If the live UDP_Port still differs, Success
                    // is returned without writing; AlreadySet is returned only when the file and
                    // the live value both match.
                    if (udpinfo.UDP_Port != portNew) //still shows wrong number
                        return PortResult.Success;
                    else return PortResult.AlreadySet;
                }
            }
        }

        /// <summary>
        /// Returns the forwarding targets for a sim, in file order with duplicates removed. The
        /// list is empty for an id outside 3001–3039, a null udpInfo, or a missing file. Reading
        /// also rewrites the file without any sections that fail to parse.
        /// </summary>
        public static List<EndPoint> GetSimUDPForwardConfig(Sim_ID id, UDPInfo udpInfo)
        {
            List<EndPoint> forwardingEndPoints = new List<EndPoint>();

            if ((int)id <= 3000 || (int)id >= 3040)
                return forwardingEndPoints;

            if (udpInfo == null)
                return forwardingEndPoints;

            var userDataPath = SoftwareUpdateService.GetWinUserDataPath();

            var filePath = userDataPath
                                    + @"UDP_Config\"
                                    + id.ToString()
                                    + @".ini";

            if (!File.Exists(filePath))
                return forwardingEndPoints;

            FileIniDataParser parser = new FileIniDataParser();
            IniData data = parser.ReadFile(filePath);
            var sectionsToRemove = new List<string>();

            foreach (var section in data.Sections)
            {
                EndPoint? endp = GetEndPointFromSection(section);
                if (endp == null)
                {
                    sectionsToRemove.Add(section.SectionName);
                    continue;
                }

                var endpoint = endp.Value;
                // A loopback target on the sim's own receive port is skipped, because it would
                // feed packets back into that port. The section is still kept in the file.
                if (endpoint.IpEndPoint.Address.ToString() == "127.0.0.1" && endpoint.IpEndPoint.Port == udpInfo.UDP_Port)
                    continue;

                var addListCheck = true;
                foreach (var listItem in forwardingEndPoints)
                {
                    // Duplicates are matched on address text and port, and the first one in the
                    // file wins.
                    if (listItem.IpEndPoint.Port == endpoint.IpEndPoint.Port && listItem.IpEndPoint.Address.ToString() == endpoint.IpEndPoint.Address.ToString())
                    {
                        addListCheck = false;
                        break;
                    }
                }
                if (addListCheck)
                    forwardingEndPoints.Add(endpoint);     
            }

            //remove keys that have format problems

            if (sectionsToRemove.Count > 0)
            {
                foreach (var section in sectionsToRemove)
                    data.Sections.RemoveSection(section);

                parser.WriteFile(filePath, data);
            }

            return forwardingEndPoints;
        }

        /// <summary>
        /// Appends one forwarding target to the sim's INI. It returns silently on any failed check,
        /// when the same address and port are already stored, or when no free section name is left.
        /// </summary>
        public static void AddSimUDPForward(int controlNum, Sim_ID sim_Id, UDPForwarding forwarding)
        {
            if (!GlobalData.CompareIdentifyer(controlNum, false)) return;

            if ((int)sim_Id <= 3000 || (int)sim_Id >= 3040)
                return;

            if (forwarding == null)
                return;

            IPAddress ip = Network.GetValid_IP(forwarding.IP_Str);
            if (ip == null)
                return;

            EndPoint endpoint;
            try
            {
                // IPEndPoint throws for a port outside 0–65535; the catch turns that into a silent
                // return.
                endpoint = new EndPoint()
                {
                    IpEndPoint = new IPEndPoint(ip, forwarding.port),
                    Active = forwarding.active,
                    Format = forwarding.format
                };
            }
            catch {
                return;
            }

            var userpath = SoftwareUpdateService.GetWinUserDataPath() + @"UDP_Config\";
            var filedir = userpath + sim_Id.ToString() + @".ini";

            FileIniDataParser parser = new FileIniDataParser();
            IniData data;

            if (File.Exists(filedir))
                data = parser.ReadFile(filedir);
            else
            {
                data = new IniData();
                if (!Directory.Exists(userpath))
                    Directory.CreateDirectory(userpath);
            }

            foreach (var section in data.Sections)
            {
                EndPoint? endp = GetEndPointFromSection(section);
                if (endp != null)
                {
                    var endpcheck = endp.Value;
                    if (endpcheck.IpEndPoint.Port == endpoint.IpEndPoint.Port && endpcheck.IpEndPoint.Address.ToString() == endpoint.IpEndPoint.Address.ToString())
                        return;
                }
            }

            var section_Name = "";
            // The first free name from FW_0 to FW_49 is used. Example: with FW_0 and FW_1 present,
            // FW_2 is chosen. With all 50 taken, nothing is added.
            for (var i = 0; i < 50; i++)
            {
                if (!data.Sections.ContainsSection("FW_" + i.ToString()))
                {
                    section_Name = "FW_" + i.ToString();
                    break;
                }
            }
            if (section_Name == "")
                return;

            var newEntry = new SectionData(section_Name);
            newEntry.Keys.AddKey("IP", endpoint.IpEndPoint.Address.ToString());
            newEntry.Keys.AddKey("port", endpoint.IpEndPoint.Port.ToString());
            // bool.ToString writes "True" or "False", which Convert.ToBoolean in
            // GetEndPointFromSection reads back.
            newEntry.Keys.AddKey("active", endpoint.Active.ToString());
            newEntry.Keys.AddKey("Format", endpoint.Format);
            data.Sections.Add(newEntry);
            
            parser.WriteFile(filedir, data);
        }
        
        /// <summary>
        /// Deletes every stored section whose address and port match the forwarding. In the same
        /// write it also drops sections that fail to parse.
        /// </summary>
        public static void RemoveSimUDPForward(int controlNum, Sim_ID sim_Id, UDPForwarding forwarding)
        {
            if (!GlobalData.CompareIdentifyer(controlNum, false)) return;

            if (forwarding == null)
                return;

            var userDataPath = SoftwareUpdateService.GetWinUserDataPath();


            var filedir = userDataPath
                + @"UDP_Config\"
                + sim_Id.ToString()
                + @".ini";

            if (!File.Exists(filedir))
                return;

            IPAddress ip = Network.GetValid_IP(forwarding.IP_Str);
            if (ip == null)
                return;

            FileIniDataParser parser = new FileIniDataParser();
            IniData data = parser.ReadFile(filedir);

            var sectionsToRemove = new List<string>();

            foreach (var section in data.Sections)
            {
                EndPoint? endpoint = GetEndPointFromSection(section);
                if (endpoint == null)
                {
                    sectionsToRemove.Add(section.SectionName);
                    continue;
                }
                var _endpoint = endpoint.Value;
                // Both sides are compared as address text from parsed IPAddress values, so
                // differently written forms of one address that parse to the same value still
                // match.
                if (_endpoint.IpEndPoint.Port == forwarding.port && _endpoint.IpEndPoint.Address.ToString() == ip.ToString())
                {
                    sectionsToRemove.Add(section.SectionName);
                    ErrorInformer.AddMessageWithTrace("Removed Forwarding from ini"+(_endpoint.IpEndPoint.Address)?.ToString() +":"+ _endpoint.IpEndPoint.Port.ToString(), "UDP Config line 577");
                }
            }
            if (sectionsToRemove.Count > 0)
            {
                foreach (var section in sectionsToRemove)
                    data.Sections.RemoveSection(section);

                parser.WriteFile(filedir, data);
            }
        }

        /// <summary>
        /// Returns null unless all four keys exist, Format is not empty, IP is valid, port converts
        /// to an integer within 0–65535, and active converts to a boolean. Example: port "70000"
        /// makes IPEndPoint throw, so the result is null.
        /// </summary>
        static private EndPoint? GetEndPointFromSection(SectionData sect)
        {
            if (!sect.Keys.ContainsKey("IP")
                    || !sect.Keys.ContainsKey("port")
                    || !sect.Keys.ContainsKey("active")
                    || !sect.Keys.ContainsKey("Format"))
                    return null;

            if (sect.Keys["Format"] == "")
                return null;

            IPAddress ip;
            ip = Network.GetValid_IP(sect.Keys["IP"]);
            if (ip == null)
                return null;

            try
            {
                return new EndPoint
                {
                    IpEndPoint = new IPEndPoint(ip, Convert.ToInt32(sect.Keys["port"])),
                    Active = Convert.ToBoolean(sect.Keys["active"]),
                    Format = sect.Keys["Format"]
                };
            }
            catch
            {
                return null;
            }
        }
    }
}
