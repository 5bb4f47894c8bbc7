// Part of the engine stand-in (stubs/Unity): what the start and the tests call to build scenes and run frames.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace UnityEngine.StandIn
{
    public static class Host
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double nextFrameAt;
        static readonly ConcurrentQueue<string> consoleLines = new ConcurrentQueue<string>();

        // Registers a scene as code: the builder creates its root objects and sets their inspector values.
        public static void RegisterScene(string name, Action build) => Engine.builders[name] = build;

        // A template outside any scene: its scripts run only in its clones (Object.Instantiate).
        public static GameObject CreatePrefab(string name)
        {
            var g = new GameObject(name) { isTemplate = true, sceneRecord = null };
            Engine.building?.templates.Add(g);
            return g;
        }

        // Loads a scene now, in place of the loaded ones.
        public static void LoadScene(string name) => Engine.LoadScene(name);

        public static void RunFrame() => Engine.Frame();

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++) Engine.Frame();
        }

        // Runs paced frames until the condition holds (true) or the time is up (false).
        public static bool RunUntil(Func<bool> condition, float seconds)
        {
            double end = clock.Elapsed.TotalSeconds + seconds;
            while (!condition())
            {
                if (QuitRequested || clock.Elapsed.TotalSeconds >= end) return false;
                PacedFrame();
            }
            return true;
        }

        public static void RunFor(float seconds)
        {
            double end = clock.Elapsed.TotalSeconds + seconds;
            while (!QuitRequested && clock.Elapsed.TotalSeconds < end) PacedFrame();
        }

        static void PacedFrame()
        {
            Engine.Frame();
            double period = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
            double now = clock.Elapsed.TotalSeconds;
            nextFrameAt = Math.Max(nextFrameAt + period, now);
            if (nextFrameAt - now > period) nextFrameAt = now + period;
            int wait = (int)((nextFrameAt - now) * 1000);
            if (wait > 0) Thread.Sleep(wait);
        }

        // The main loop: frames at Application.targetFrameRate; console lines run between frames. Returns after quit.
        public static void Run(TextReader console)
        {
            var reader = new Thread(() =>
            {
                try
                {
                    string line;
                    while ((line = console.ReadLine()) != null) consoleLines.Enqueue(line);
                }
                catch (IOException) { }
            }) { IsBackground = true, Name = "Console" };
            reader.Start();
            while (!QuitRequested)
            {
                while (!QuitRequested && consoleLines.TryDequeue(out string line))
                {
                    string output = Execute(line);
                    if (output.Length > 0) Debug.Write(output.TrimEnd('\n'));
                }
                if (!QuitRequested) PacedFrame();
            }
        }

        // Runs one console line on the calling (main) thread; returns what it printed.
        public static string Execute(string line) => Commands.Execute(line);

        // For a stand-in that blocks the main thread (a modal file dialog): runs the console lines waiting in Run's
        // queue that the CommandHook handlers take, up to the first line none of them takes.
        public static void RunPendingConsoleLines()
        {
            while (consoleLines.TryPeek(out string line))
            {
                string answer = line.Trim().Length == 0 ? "" : RunHooks(line);
                if (answer == null) return;
                consoleLines.TryDequeue(out _);
                if (answer.Length > 0) Debug.Write(answer.TrimEnd('\n'));
            }
        }

        // Other stand-ins' console lines: return null when the line is not theirs, else the text to print.
        public static event Func<string, string> CommandHook;

        internal static string RunHooks(string line)
        {
            Func<string, string> hooks = CommandHook;
            if (hooks == null) return null;
            foreach (Func<string, string> hook in hooks.GetInvocationList())
            {
                string answer = hook(line);
                if (answer != null) return answer;
            }
            return null;
        }

        // For tests: destroys everything, forgets loaded scenes and input. Registered scenes and PlayerPrefs stay.
        public static void Reset()
        {
            Engine.DestroyAll();
            Input.Reset();
            Application.Reset();
            Screen.Reset();
            Time.Reset();
        }

        public static bool QuitRequested => Engine.quitDone;

        // Whether the player is a development build (Debug.isDebugBuild); the start sets it from its arguments.
        public static bool DevelopmentBuild { get; set; }

        // Finds an object by names joined with '/', from a root; active objects first.
        public static GameObject FindPath(string path)
        {
            string rooted = "/" + path.TrimStart('/');
            return Engine.Find(rooted, true) ?? Engine.Find(rooted, false);
        }
    }
}
