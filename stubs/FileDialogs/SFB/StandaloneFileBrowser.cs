// Stand-in for the SFB (UnityStandaloneFileBrowser) plug-in's native file dialogs. A dialog is answered
// with the paths a test queued before it opened (QueueAnswer), or else with a console line
// "dialog <path>[|<path>...]" ("dialog" or "dialog cancel" cancels, which answers an empty array).
// A console answer given while no dialog is open is queued for the next one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.StandIn;

namespace SFB
{
    public class StandaloneFileBrowser
    {
        private const string Command = "dialog";

        private static readonly object lockObj = new object();
        private static readonly Queue<string[]> answers = new Queue<string[]>();
        private static Action<string[]> pendingCallback;

        static StandaloneFileBrowser()
        {
            Host.CommandHook += OnConsoleLine;
        }

        /// <summary>
        /// Makes console answers work before the first dialog opens; calling it more than once does no harm.
        /// </summary>
        public static void RegisterConsole()
        {
        }

        /// <summary>
        /// The answer for the next dialog; no paths means cancel.
        /// </summary>
        public static void QueueAnswer(params string[] paths)
        {
            Answer(paths ?? new string[0]);
        }

        /// <summary>
        /// Blocks the calling thread until the dialog is answered, as the native modal dialog does.
        /// </summary>
        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            return WaitForAnswer("file", title, directory, extension);
        }

        /// <summary>
        /// The path to save to, or an empty string when the dialog was cancelled.
        /// </summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            string[] paths = WaitForAnswer("save", title + " (" + defaultName + ")", directory, extension);
            return paths.Length == 0 ? "" : paths[0];
        }

        /// <summary>
        /// Answers at once when an answer is queued, else when the console gives one (on the main thread).
        /// </summary>
        public static void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb)
        {
            string[] answer;
            lock (lockObj)
            {
                if (answers.Count == 0)
                {
                    pendingCallback = cb;
                    Prompt("folder", title, directory, null);
                    return;
                }
                answer = answers.Dequeue();
            }
            cb(answer);
        }

        private static string[] WaitForAnswer(string kind, string title, string directory, string extension)
        {
            lock (lockObj)
            {
                if (answers.Count == 0)
                {
                    Prompt(kind, title, directory, extension);
                }
                while (answers.Count == 0)
                {
                    Monitor.Wait(lockObj, 20);
                    // The console lines that came in meanwhile, so a "dialog" line can answer.
                    Host.RunPendingConsoleLines();
                }
                return answers.Dequeue();
            }
        }

        private static void Prompt(string kind, string title, string directory, string extension)
        {
            string filter = string.IsNullOrEmpty(extension) ? "" : " [" + extension + "]";
            Debug.Log("File dialog (" + kind + "): " + title + " in '" + directory + "'" + filter
                + ". Answer with: " + Command + " <path>[|<path>...] or " + Command + " cancel");
        }

        private static void Answer(string[] paths)
        {
            Action<string[]> callback;
            lock (lockObj)
            {
                callback = pendingCallback;
                pendingCallback = null;
                if (callback == null)
                {
                    answers.Enqueue(paths);
                    Monitor.PulseAll(lockObj);
                    return;
                }
            }
            callback(paths);
        }

        private static string OnConsoleLine(string line)
        {
            string trimmed = line.Trim();
            if (trimmed != Command && !trimmed.StartsWith(Command + " "))
            {
                return null;
            }
            string rest = trimmed.Substring(Command.Length).Trim();
            string[] paths = rest.Length == 0 || rest == "cancel"
                ? new string[0]
                : rest.Split('|').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
            Answer(paths);
            return paths.Length == 0 ? "dialog cancelled\n" : "dialog answered: " + string.Join(" | ", paths) + "\n";
        }
    }
}
