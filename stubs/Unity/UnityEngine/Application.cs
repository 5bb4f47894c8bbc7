// Part of the engine stand-in (stubs/Unity): Application, Screen, QualitySettings, Time and ThreadPriority.
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum ThreadPriority
    {
        Low = 0
    }

    public static class Application
    {
        public static bool isEditor => false;

        public static bool isPlaying => true;

        public static bool isFocused { get; internal set; } = true;

        public static int targetFrameRate { get; set; } = -1;

        public static ThreadPriority backgroundLoadingPriority { get; set; }

        /// <summary>
        /// Fixed here. Unity returns the version set in the player settings.
        /// </summary>
        public static string version => "1.0.0";

        // As in a Windows player: the folder <product>_Data beside the executable.
        public static string dataPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RaceHub_Data").Replace('\\', '/');

        // Asked before the player quits (Application.Quit, the console's quit): a handler returning false cancels it.
        public static event Func<bool> wantsToQuit;

        internal static bool QuitAllowed()
        {
            foreach (Func<bool> handler in wantsToQuit?.GetInvocationList() ?? new Delegate[0])
                if (!handler()) return false;
            return true;
        }

        internal static void Reset()
        {
            wantsToQuit = null;
            isFocused = true;
            targetFrameRate = -1;
        }

        // There is no browser: the address is printed.
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        public static void Quit() => Engine.quitPending = true;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1024;

        public static int height { get; private set; } = 768;

        public static bool fullScreen { get; private set; } = true;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        internal static void Reset() => SetResolution(1024, 768, true);
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double startedAt, frameStart;

        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        /// <summary>
        /// Read-only here, while Unity also lets it be set.
        /// </summary>
        public static float fixedDeltaTime { get; } = 0.02f;

        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void BeginFrame()
        {
            double now = clock.Elapsed.TotalSeconds;
            deltaTime = frameCount == 0 ? 0f : (float)(now - frameStart);
            if (frameCount == 0) startedAt = now;
            frameStart = now;
            time = (float)(now - startedAt);
            frameCount++;
        }

        internal static void Reset()
        {
            frameCount = 0;
            time = 0f;
            deltaTime = 0f;
        }
    }
}
