// The pedal scene parts' widgets beside the shell's (Ui): sliders, input fields, drop-downs and toggles.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using RaceHub.Start.Scenes.Shell;
using UnityEngine.UI;

namespace RaceHub.Start.Scenes.Pedals
{
    public static class PedalWidgets
    {
        /// <summary>
        /// A new Slider's range is 0 to 1, and assigning value clamps into that range.
        /// </summary>
        public static Slider Slider(Transform parent, string name, float value = 0f)
        {
            var slider = Ui.Object(name, parent).AddComponent<Slider>();
            slider.value = value;
            return slider;
        }

        public static InputField InputField(Transform parent, string name, string text = "")
        {
            var field = Ui.Object(name, parent).AddComponent<InputField>();
            field.text = text;
            return field;
        }

        public static TMP_InputField TmpInputField(Transform parent, string name, UnityAction<string> onEndEdit = null)
        {
            var field = Ui.Object(name, parent).AddComponent<TMP_InputField>();
            // The listener is added only when a callback is given.
            if (onEndEdit != null) field.onEndEdit.AddListener(onEndEdit);
            return field;
        }

        public static TMP_Dropdown Dropdown(Transform parent, string name, string[] options, UnityAction<int> onValueChanged = null)
        {
            var dropdown = Ui.Object(name, parent).AddComponent<TMP_Dropdown>();
            dropdown.AddOptions(new List<string>(options));
            // The listener is hooked after AddOptions, so filling the options cannot call it.
            if (onValueChanged != null) dropdown.onValueChanged.AddListener(onValueChanged);
            return dropdown;
        }

        public static Toggle Toggle(Transform parent, string name) => Ui.Object(name, parent).AddComponent<Toggle>();
    }
}
