using System;
using System.IO;

// A folder of its own for each XML test's files, removed afterwards.
public class ProfileFiles : IDisposable
{
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "racehub-tests-" + Guid.NewGuid().ToString("N"));

    public string PathOf(string fileName) => Path.Combine(Folder, fileName);

    public void Dispose()
    {
        if (Directory.Exists(Folder))
        {
            Directory.Delete(Folder, true);
        }
    }
}
