// Part of the engine stand-in (stubs/Unity): the console front (tree, click, set, key, hover, focus, axis, wait, quit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UnityEngine.StandIn
{
    internal static class Commands
    {
        const string Help =
            "tree [path]            the active hierarchy with each widget's state\n" +
            "click <path>           click a button, flip a toggle, pointer click\n" +
            "set <path> <value>     slider value, toggle true/false, input field text, dropdown index\n" +
            "key <KeyCode>[+...]    keys down for one frame (e.g. key LeftShift+Delete)\n" +
            "hover <path>           pointer enters the object\n" +
            "unhover <path>         pointer leaves the object\n" +
            "focus true|false       the window gains or loses focus\n" +
            "axis <action> <value>  Input System message On<action>(InputValue)\n" +
            "wait <seconds>         run frames that long before the next line\n" +
            "quit                   quit the application (unless a wantsToQuit handler refuses)\n" +
            "help                   this list";

        internal static string Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return "";
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                switch (verb)
                {
                    case "help": return Help + "\n";
                    case "tree": return Tree(rest);
                    case "click": return Click(Object(rest));
                    case "set": return Set(rest);
                    case "key": return Key(rest);
                    case "hover": return Pointer(Object(rest), true);
                    case "unhover": return Pointer(Object(rest), false);
                    case "focus": return Focus(Parse(() => bool.Parse(rest)));
                    case "axis": return Axis(rest);
                    case "wait":
                        Host.RunFor(Parse(() => float.Parse(rest, CultureInfo.InvariantCulture)));
                        return "";
                    case "quit":
                        Engine.Quit();
                        return Host.QuitRequested ? "" : "quit refused (Application.wantsToQuit); frames run on\n";
                }
                string answer = Host.RunHooks(line);
                return answer == null ? "unknown command: " + line + "\n" : (answer.Length == 0 || answer.EndsWith("\n") ? answer : answer + "\n");
            }
            catch (CommandError e)
            {
                return "error: " + e.Message + "\n";
            }
            catch (Exception e)
            {
                // What the scripts throw (from a click's listeners and the like) is logged, as Unity does.
                Debug.LogException(e);
                return "";
            }
        }

        sealed class CommandError : Exception
        {
            internal CommandError(string message) : base(message) { }
        }

        static T Parse<T>(Func<T> parse)
        {
            try
            {
                return parse();
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
                throw new CommandError(e.Message);
            }
        }

        static GameObject Object(string path)
        {
            GameObject g = Host.FindPath(path);
            if (g == null) throw new CommandError("no object " + path);
            return g;
        }

        static string Tree(string path)
        {
            var text = new StringBuilder();
            if (path.Length > 0) Describe(Object(path), -1, text);
            else
                foreach (SceneRecord s in Engine.scenes.ToArray())
                    foreach (GameObject root in Engine.Roots(s))
                        Describe(root, 0, text);
            return text.ToString();
        }

        static void Describe(GameObject g, int depth, StringBuilder text)
        {
            if (!g.activeSelf && depth >= 0) return;
            depth = Math.Max(depth, 0);
            text.Append(' ', depth * 2).Append(g.name).Append(g.activeInHierarchy ? "" : " (inactive)");
            foreach (Component c in g.components)
            {
                if (!(c is IDescribe d) || (c is Behaviour b && !b.enabled)) continue;
                string state = d.Describe();
                if (!string.IsNullOrEmpty(state)) text.Append("  [").Append(state).Append(']');
            }
            text.Append('\n');
            foreach (Transform child in g.transform.children) Describe(child.gameObject, depth + 1, text);
        }

        static bool Blocked(GameObject g)
        {
            if (!g.activeInHierarchy) return true;
            for (Transform t = g.transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.gameObject.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.blocksRaycasts) return true;
            }
            return false;
        }

        static bool Enabled(Component c) => !(c is Behaviour b) || b.enabled;

        // As Unity's ExecuteHierarchy: the first object from g upwards with a handler gets the event.
        static List<T> Handlers<T>(GameObject g) where T : class
        {
            for (Transform t = g.transform; t != null; t = t.parent)
            {
                var found = t.gameObject.components.Where(c => c is T && Enabled(c)).Cast<T>().ToList();
                if (found.Count > 0) return found;
            }
            return new List<T>();
        }

        static string Click(GameObject g)
        {
            if (Blocked(g)) return "not clickable: " + g.name + "\n";
            // Only pointer up is sent, then the Selectable's click; Unity's event system sends
            // pointer down, up and then click through the click handler.
            Handlers<IPointerUpHandler>(g).ForEach(h => h.OnPointerUp(new PointerEventData()));
            List<Selectable> targets = Handlers<Selectable>(g);
            if (targets.Count == 0) return "nothing to click on " + g.name + "\n";
            foreach (Selectable s in targets)
            {
                if (!s.interactable) return "not interactable: " + s.gameObject.name + "\n";
                s.Click();
            }
            return "";
        }

        static string Set(string rest)
        {
            int space = rest.LastIndexOf(' ');
            if (space < 0) throw new CommandError("set <path> <value>");
            GameObject g = Object(rest.Substring(0, space));
            string value = rest.Substring(space + 1);
            Selectable s = Handlers<Selectable>(g).FirstOrDefault();
            if (s == null) return "nothing to set on " + g.name + "\n";
            if (Blocked(g) || !s.interactable) return "not interactable: " + s.gameObject.name + "\n";
            Parse(() => { s.SetFromConsole(value); return 0; });
            Handlers<IPointerUpHandler>(g).ForEach(h => h.OnPointerUp(new PointerEventData()));
            return "";
        }

        static string Key(string rest)
        {
            var keys = new List<KeyCode>();
            foreach (string name in rest.Split('+'))
                keys.Add(Parse(() => (KeyCode)Enum.Parse(typeof(KeyCode), name.Trim(), true)));
            Input.Press(keys);
            return "";
        }

        static string Pointer(GameObject g, bool enter)
        {
            // Enter and exit go only to this object's own handlers, and to disabled ones too;
            // Unity's event system skips behaviours that are not active and enabled.
            foreach (Component c in g.components.ToArray())
            {
                if (enter && c is IPointerEnterHandler e) e.OnPointerEnter(new PointerEventData());
                if (!enter && c is IPointerExitHandler x) x.OnPointerExit(new PointerEventData());
            }
            return "";
        }

        static string Focus(bool focused)
        {
            Application.isFocused = focused;
            Engine.Broadcast("OnApplicationFocus", false, focused);
            return "";
        }

        static string Axis(string rest)
        {
            string[] parts = rest.Split(' ');
            if (parts.Length != 2) throw new CommandError("axis <action> <value>");
            string message = "On" + char.ToUpperInvariant(parts[0][0]) + parts[0].Substring(1);
            var value = new InputValue(Parse(() => float.Parse(parts[1], CultureInfo.InvariantCulture)));
            int sent = 0;
            foreach (MonoBehaviour m in Engine.EnabledBehaviours)
                if (m.enabledSent && Engine.HasMessage(m, message, typeof(InputValue)))
                {
                    Engine.Send(m, message, value);
                    sent++;
                }
            return sent > 0 ? "" : "no receiver for " + message + "\n";
        }
    }
}
