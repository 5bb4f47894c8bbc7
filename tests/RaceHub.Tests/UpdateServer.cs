using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using QuavaVex.Services.SoftwareUpdate;

// The update server stand-in for one test: a copy of stubs/update-server (which the test may change) served by
// `python3 -m http.server` on 127.0.0.1:8711, with RACEHUB_DOWNLOAD_URL pointing the app at it. Stopped on Dispose.
// The check runs in the app's own static SoftwareUpdateService; CheckForUpdates runs its hourly check now.
public sealed class UpdateServer : IDisposable
{
    public const int Port = 8711;

    public readonly string Folder = Path.Combine(Path.GetTempPath(), "racehub-update-server-" + Guid.NewGuid().ToString("N"));

    Process server;

    public UpdateServer()
    {
        string source = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(source, "stubs", "update-server")))
            source = Path.GetDirectoryName(source.TrimEnd(Path.DirectorySeparatorChar));
        source = Path.Combine(source, "stubs", "update-server");
        foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(Folder, file.Substring(source.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }

        Environment.SetEnvironmentVariable("RACEHUB_DOWNLOAD_URL", $"http://127.0.0.1:{Port}/");
        Start();
    }

    public string PathOf(string file) => Path.Combine(Folder, file);

    public void Start()
    {
        var serving = new ManualResetEventSlim();
        server = Process.Start(new ProcessStartInfo("python3", $"-u -m http.server {Port} --bind 127.0.0.1 --directory \"{Folder}\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        server.OutputDataReceived += (sender, e) => { if (e.Data?.StartsWith("Serving HTTP") == true) serving.Set(); };
        server.ErrorDataReceived += (sender, e) => { };
        server.BeginOutputReadLine();
        server.BeginErrorReadLine();
        if (serving.Wait(5000))
            return;
        Stop();
        throw new InvalidOperationException($"The update server did not start (is port {Port} taken?)");
    }

    public void Stop()
    {
        if (server == null)
            return;
        if (!server.HasExited)
            server.Kill();
        server.WaitForExit();
        server = null;
    }

    /// <summary>
    /// The hourly check of the app's and the devices' versions, run now.
    /// </summary>
    public static void CheckForUpdates()
    {
        typeof(SoftwareUpdateService).GetMethod("CheckForUpdatesToAppAndDevices", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
    }

    public void Dispose()
    {
        Stop();
        // With the server stopped, the check forgets the versions it learnt: later tests see no update.
        CheckForUpdates();
        Environment.SetEnvironmentVariable("RACEHUB_DOWNLOAD_URL", null);
        Directory.Delete(Folder, true);
    }
}
