using System;
using SFB;

namespace Race_Hub_Scripts.MelteNo.XML
{
    /// <summary>
    /// Opens the native file and folder dialogs. The answer comes back through an action: an array
    /// of the chosen paths, empty when the dialog was cancelled.
    /// </summary>
    public static class FileSelectWrapper
    {
        public static void OpenFolderPanelWithAction(string title, string startPath, bool multiSelect, Action<string[]> onDone)
        {
            StandaloneFileBrowser.OpenFolderPanelAsync(title, startPath, multiSelect, onDone);
        }
    }
}
