// Part of the engine stand-in (stubs/Unity): Debug, printed to the console (thread-safe), and PlayerPrefs, kept in a file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object consoleLock = new object();

        // A development build when the start says so (the player's build option).
        public static bool isDebugBuild => StandIn.Host.DevelopmentBuild;

        internal static void Write(string text)
        {
            lock (consoleLock) Console.Out.WriteLine(text);
        }

        public static void Log(object message) => Write(message?.ToString() ?? "Null");

        public static void LogWarning(object message) => Write("Warning: " + (message?.ToString() ?? "Null"));

        public static void LogError(object message) => Write("Error: " + (message?.ToString() ?? "Null"));

        public static void LogException(Exception exception) => Write("Exception: " + exception);
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "RaceHub", "playerprefs");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
                    }
                return values;
            }
        }

        public static void SetFloat(string key, float value) { lock (typeof(PlayerPrefs)) Values[key] = value.ToString("R", CultureInfo.InvariantCulture); }

        public static void SetInt(string key, int value) { lock (typeof(PlayerPrefs)) Values[key] = value.ToString(CultureInfo.InvariantCulture); }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            lock (typeof(PlayerPrefs))
                return Values.TryGetValue(key, out string s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            lock (typeof(PlayerPrefs))
                return Values.TryGetValue(key, out string s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        }

        public static void Save()
        {
            lock (typeof(PlayerPrefs))
            {
                if (values == null) return;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                var lines = new List<string>();
                foreach (KeyValuePair<string, string> pair in values) lines.Add(pair.Key + "\t" + pair.Value.Replace("\n", " "));
                File.WriteAllLines(FilePath, lines);
            }
        }
    }
}
