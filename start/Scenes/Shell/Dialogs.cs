// The dialog boxes: DialogBoxHandler and its five prefabs, one per DialogType, each a DialogBoxBehavior over the same
// layout with the parts its type does not use switched off.
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.StandIn;
using UnityEngine.UI;
using MenuHandling.DialogBoxes;

namespace RaceHub.Start.Scenes.Shell
{
    public static class Dialogs
    {
        /// <summary>
        /// dialogParent is this Dialogs object's own transform.
        /// </summary>
        public static DialogBoxHandler Build(Transform canvas)
        {
            GameObject g = Ui.Object("Dialogs", canvas);
            return g.AddComponent<DialogBoxHandler>()
                .Set("dialogParent", g.transform)
                .Set("notificationPrefab", Prefab(DialogType.Notification, "OK", "Cancel"))
                .Set("confirmationPrefab", Prefab(DialogType.Confirmation, "OK", "Cancel"))
                .Set("userAskPrefab", Prefab(DialogType.UserAsk, "Yes", "No"))
                .Set("enterTextPrefab", Prefab(DialogType.EnterText, "OK", "Cancel"))
                .Set("warningUserAskPrefab", Prefab(DialogType.WarningUserAsk, "Continue", "Cancel"));
        }

        /// <summary>
        /// Every type gets the whole layout, and the type only decides which parts start active.
        /// This keeps each reference the behaviour is given non-null.
        /// </summary>
        static GameObject Prefab(DialogType type, string yes, string no)
        {
            bool notification = type == DialogType.Notification;
            bool warning = type == DialogType.WarningUserAsk;
            bool asks = type == DialogType.UserAsk || type == DialogType.EnterText || warning;

            GameObject g = Host.CreatePrefab(type.ToString());
            GameObject box = Ui.Object("Box", g);
            // Only the notification takes BACKGROUNDSECONDARY. Every other type takes
            // SECONDARYBACKGROUND.
            Ui.Image(box, notification ? ColorStyleNames.BACKGROUNDSECONDARY : ColorStyleNames.SECONDARYBACKGROUND);
            // The title is hidden for Notification and EnterText. The subtitle and dialog title
            // show only for WarningUserAsk.
            Text title = Ui.Text(box.transform, "Title", "", ColorStyleNames.TEXTHIGHLIGHT, !notification && type != DialogType.EnterText);
            Text subtitle = Ui.Text(box.transform, "SubTitle", "", ColorStyleNames.INFOERRORSEVERE, warning);
            Text dialogTitle = Ui.Text(box.transform, "DialogTitle", "", ColorStyleNames.TEXTHIGHLIGHT, warning);
            Text text = Ui.Text(box.transform, "Text", "");

            GameObject inputObject = Ui.Object("InputField", box, type == DialogType.EnterText);
            Ui.Image(inputObject, ColorStyleNames.BACKGROUND);
            // The input field is added even where it stays inactive, so inputField is set for
            // every type.
            var input = inputObject.AddComponent<TMP_InputField>();

            ToggleButtonHandler checkBox = CheckBox(box.transform, warning);

            // A notification's buttons row starts inactive, though its button texts are still
            // wired.
            GameObject buttons = Ui.Object("Buttons", box, !notification);
            Button yesButton = Ui.Button(buttons.transform, "Yes", null, ColorStyleNames.PRIMARY);
            // The No button is active only for UserAsk, EnterText and WarningUserAsk, so a
            // confirmation shows Yes alone.
            Button noButton = Ui.Button(buttons.transform, "No", null, ColorStyleNames.SECONDARY, null, asks);

            return g.AddComponent<DialogBoxBehavior>()
                .Set("DialogType", type)
                .Set("dialogText", text)
                .Set("titleText", title)
                .Set("subtitleText", subtitle)
                .Set("dialogTitle", dialogTitle)
                .Set("ButtonOkText", ButtonText(yesButton, yes))
                .Set("ButtonCancelText", ButtonText(noButton, no))
                .Set("inputField", input)
                .Set("userAskButtonYes", yesButton)
                .Set("userAskButtonNo", noButton)
                .Set("userAskCheckBox", checkBox)
                .gameObject;
        }

        static LocalizeStringEvent ButtonText(Button button, string text)
        {
            // The same word is both the label's first text and what its LocalizedString is made
            // from.
            TextMeshProUGUI label = Ui.Label(button.transform, "Label", text, ColorStyleNames.TEXTHIGHLIGHT);
            var localize = label.gameObject.AddComponent<LocalizeStringEvent>();
            localize.StringReference = new LocalizedString(text);
            return localize;
        }

        // The warning's "don't ask again" box: a ToggleButtonHandler showing one of two marks.
        static ToggleButtonHandler CheckBox(Transform parent, bool active)
        {
            GameObject g = Ui.Object("CheckBox", parent, active);
            Button button = Ui.Button(g.transform, "Box", null, ColorStyleNames.SECONDARYBACKGROUND);
            GameObject on = Ui.Object("Checked", button.gameObject);
            Ui.Image(on, ColorStyleNames.PRIMARY);
            GameObject off = Ui.Object("Unchecked", button.gameObject);
            Ui.Image(off, ColorStyleNames.BACKGROUND);
            Ui.Label(g.transform, "Label", "Don't show this again");
            return g.AddComponent<ToggleButtonHandler>()
                .Set("button", button)
                .Set("toggleOnGraphics", on)
                .Set("toggleOffGraphics", off);
        }
    }
}
