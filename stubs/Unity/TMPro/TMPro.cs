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
    public abstract class TMP_Text : Graphic, IDescribe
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
        public class SelectionEvent : UnityEvent<string> { }

        string textValue = "";

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();

        public string text
        {
            get { return textValue; }
            set { textValue = value ?? ""; }
        }

        public void SetTextWithoutNotify(string input) => text = input;

        /// <summary>
        /// Does nothing here. In TextMesh Pro it gives the field focus for typing.
        /// </summary>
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
        public class DropdownEvent : UnityEvent<int> { }

        int valueField;

        // The options' texts.
        List<string> options = new List<string>();

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get { return valueField; }
            set
            {
                int v = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1));
                if (valueField == v) return;
                valueField = v;
                onValueChanged.Invoke(v);
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            valueField = 0;
        }

        public void AddOptions(List<string> texts) => options.AddRange(texts);

        internal override void SetFromConsole(string input) => value = int.Parse(input, CultureInfo.InvariantCulture);

        public override string Describe() => WithState("dropdown " + value + " [" + string.Join(", ", options) + "]");
    }
}
