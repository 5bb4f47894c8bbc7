// Part of the engine stand-in (stubs/Unity): TextMesh Pro's text, input field and dropdown.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic, IDescribe
    {
        string textValue = "";

        public virtual string text
        {
            get { return textValue; }
            set { textValue = value ?? ""; }
        }

        public virtual string Describe() => "text \"" + text + "\"";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SelectionEvent : UnityEvent<string> { }

        string textValue = "";

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();

        public string text
        {
            get { return textValue; }
            set { Set(value, true); }
        }

        public void SetTextWithoutNotify(string input) => Set(input, false);

        void Set(string input, bool notify)
        {
            input = input ?? "";
            if (textValue == input) return;
            textValue = input;
            if (notify) onValueChanged.Invoke(input);
        }

        public void ActivateInputField() { }

        // Typing a value and leaving the field: end of edit, then deselect.
        internal override void SetFromConsole(string value)
        {
            text = value;
            onEndEdit.Invoke(text);
            onDeselect.Invoke(text);
        }

        public override string Describe() => WithState("input \"" + text + "\"");
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public Sprite image;

            public OptionData() { }

            public OptionData(string text) { this.text = text; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        int valueField;

        public List<OptionData> options { get; set; } = new List<OptionData>();

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get { return valueField; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        void Set(int input, bool notify)
        {
            int v = Mathf.Clamp(input, 0, Math.Max(0, options.Count - 1));
            if (valueField == v) return;
            valueField = v;
            if (notify) onValueChanged.Invoke(v);
        }

        public void ClearOptions()
        {
            options.Clear();
            valueField = 0;
        }

        public void AddOptions(List<string> texts) => texts.ForEach(t => options.Add(new OptionData(t)));

        internal override void SetFromConsole(string input) => value = int.Parse(input, CultureInfo.InvariantCulture);

        public override string Describe() => WithState("dropdown " + value + " [" + string.Join(", ", options.ConvertAll(o => o.text)) + "]");
    }
}
