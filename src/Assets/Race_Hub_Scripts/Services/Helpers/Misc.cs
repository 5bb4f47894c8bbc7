using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.Helpers
{
    public static class Misc
    {
        /// <summary>
        /// Adds a trailing backslash unless the path already ends in one. Null and empty stay as
        /// they are.
        /// </summary>
        public static string AddDirSlash(string path)
        {
            if (string.IsNullOrEmpty(path) || path.EndsWith("\\"))
            {
                return path;
            }
            return path + "\\";
        }

        /// <summary>
        /// A deep copy; null stays null, which callers read as "the sim does not use UDP".
        /// </summary>
        public static UDPInfo CopyUDPInfo(UDPInfo info)
        {
            if (info == null)
            {
                return null;
            }
            return new UDPInfo
            {
                Standard_UDP_Port = info.Standard_UDP_Port,
                UDP_Port = info.UDP_Port,
                receiveDataFormat = info.receiveDataFormat,
                forwardDataFormat = info.forwardDataFormat == null ? null : new List<string>(info.forwardDataFormat)
            };
        }

        /// <summary>
        /// A deep copy; null stays null.
        /// </summary>
        public static PlugInInfo CopyPlugInInfo(PlugInInfo info)
        {
            if (info == null)
            {
                return null;
            }
            return new PlugInInfo
            {
                dllNames_SubDir = new Dictionary<string, string>(info.dllNames_SubDir),
                exeSubPaths = new List<string>(info.exeSubPaths)
            };
        }
    }
}
