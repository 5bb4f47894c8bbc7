// What lies over the panels: the tooltip, the input locker (spinner, title, message, loading bar) and the fade shown
// while the window has no focus.
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace RaceHub.Start.Scenes.Shell
{
    public static class Overlay
    {
        public static void ToolTip(Transform canvas)
        {
            GameObject g = Ui.Object("ToolTip", canvas);
            GameObject box = Ui.Object("Box", g);
            Ui.Image(box, ColorStyleNames.BSTRANSPARENT);
            // The tooltip box is left active, and ToolTipHolder holds both the box and its text.
            g.AddComponent<ToolTipHolder>()
                .Set("toolTip", box)
                .Set("toolTipText", Ui.Label(box.transform, "Text", ""));
        }

        public static void InputLocker(Transform canvas)
        {
            GameObject g = Ui.Object("InputLocker", canvas);
            // The locker overlay starts inactive and is handed to InputLockerManager as
            // inputLocker.
            GameObject locker = Ui.Object("Overlay", g, false);
            Ui.Image(locker, ColorStyleNames.BSTRANSPARENT);
            GameObject spinner = Ui.Object("Spinner", locker);
            Ui.Image(spinner, ColorStyleNames.PRIMARY);
            var title = Ui.Label(locker.transform, "Title", "Please wait", ColorStyleNames.TEXTHIGHLIGHT);

            var message = Ui.Label(locker.transform, "Message", "").gameObject.AddComponent<RandomStringInText>();
            // Points the script at the TextMeshProUGUI that Label just added to this object.
            message.text = message.GetComponent<TMPro.TextMeshProUGUI>();
            message.Set("randomStrings", new[]
            {
                new LocalizedString("Working on it..."),
                new LocalizedString("This takes a moment..."),
                new LocalizedString("Almost there..."),
            });

            // The bar sits inside the overlay and starts inactive, so it shows only while both are
            // active.
            GameObject bar = Ui.Object("LoadingBar", locker, false);
            Ui.Image(bar, ColorStyleNames.SECONDARYBACKGROUND);
            GameObject fill = Ui.Object("Fill", bar);
            var loadingBar = bar.AddComponent<LoadingBarHandler>().Set("loadingBar", Ui.Image(fill, ColorStyleNames.PRIMARY));

            g.AddComponent<InputLockerManager>()
                .Set("messageText", message)
                .Set("title", title)
                .Set("loadingBarHandler", loadingBar)
                .Set("spinner", spinner)
                .Set("inputLocker", locker);
        }

        public static GameObject InactiveFade(Transform canvas)
        {
            // Returned active, so the caller can switch it.
            GameObject g = Ui.Object("InactiveFade", canvas);
            Ui.Image(g, ColorStyleNames.BACKGROUNDFADE);
            return g;
        }
    }
}
