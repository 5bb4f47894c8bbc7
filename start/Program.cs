// The start: does the host's part (the registry keys every Windows has, the scenes, the frames and the console).
using System;
using System.Linq;
using Hardware.Hid;
using Microsoft.Win32;
using RaceHub.Start.Scenes;
using SFB;
using UnityEngine.StandIn;

namespace RaceHub.Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            ParseArguments(args);
            CreateRegistryKeys();
            RegisterScenes();
            // The file-dialog stand-in takes its console answers ("dialog <path>") from the start on.
            StandaloneFileBrowser.RegisterConsole();
            Host.LoadScene(BootScene.Name);
            Host.Run(Console.In);
            // As the player does on quit: the process ends, whatever threads the scripts left running.
            Environment.Exit(0);
            return 0;
        }

        // Every argument of the start is read here: --<device> plugs that simulated device in at start (--wheel);
        // --development runs the player as a development build.
        static void ParseArguments(string[] args)
        {
            // The hardware stand-in takes its console lines (plug, unplug, wheel ...) from the start on.
            HidStack.RegisterConsole();
            foreach (string arg in args)
            {
                string device = arg.StartsWith("--") ? arg.Substring(2) : "";
                if (arg == "--development")
                    Host.DevelopmentBuild = true;
                else if (HidStack.DeviceNames.Contains(device) && HidStack.Find(device)?.PluggedIn != true)
                    HidStack.Plug(device);
                else
                    Console.WriteLine("Ignoring unknown argument: " + arg);
            }
        }

        public static void RegisterScenes()
        {
            Host.RegisterScene(BootScene.Name, BootScene.Build);
            Host.RegisterScene(MainScene.Name, MainScene.Build);
        }

        // The scripts read these keys, present on every Windows: the installed programs, and the store apps' activation data.
        static readonly string[] WindowsKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\AppModel\StateRepository\Cache\Activation\Data",
        };

        public static void CreateRegistryKeys()
        {
            foreach (string path in WindowsKeys)
            {
                try
                {
                    // Opens the key where it exists already.
                    Registry.LocalMachine.CreateSubKey(path)?.Dispose();
                }
                catch (Exception)
                {
                    // Without write access to the machine registry the scripts find no key, as on a bare system.
                }
            }
        }
    }
}
