// Part of the engine stand-in (stubs/Unity): Unity Localization's LocalizedString.
// There are no string tables: a LocalizedString holds its text; with none it shows the field it sits in.
using System;
using System.Globalization;

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        // The name of the serialised field holding it (set when the scene is filled): shown when there is no text.
        internal string fallback;

        // The text ({0}-style arguments), standing in for the string-table entry.
        readonly string text;

        public LocalizedString() { }

        public LocalizedString(string text) { this.text = text; }

        public string GetLocalizedString() => GetLocalizedString(null);

        public string GetLocalizedString(params object[] arguments)
        {
            bool hasArgs = arguments != null && arguments.Length > 0;
            if (text == null)
            {
                string shown = fallback ?? "";
                return hasArgs ? shown + " " + string.Join(" ", Array.ConvertAll(arguments, a => Convert.ToString(a, CultureInfo.InvariantCulture))) : shown;
            }
            if (!hasArgs) return text;
            try
            {
                return string.Format(CultureInfo.InvariantCulture, text, arguments);
            }
            catch (FormatException)
            {
                return text;
            }
        }

        internal LocalizedString Clone() => new LocalizedString(text) { fallback = fallback };

        public override string ToString() => GetLocalizedString();
    }
}
