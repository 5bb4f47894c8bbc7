// Part of the engine stand-in (stubs/Unity): the UI controls with their state and events.
using System;
using System.Globalization;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour, IDescribe
    {
        public bool interactable { get; set; } = true;

        public virtual string Describe() => interactable ? null : "(not interactable)";

        protected string WithState(string state) => interactable ? state : state + " (not interactable)";

        // What a click on the control does (console `click`).
        internal virtual void Click() { }

        // What typing or choosing a value does (console `set`).
        internal virtual void SetFromConsole(string value) => throw new ArgumentException(GetType().Name + " takes no value");
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        internal override void Click() => onClick.Invoke();

        public override string Describe() => WithState("button");
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; }

        /// <summary>
        /// Unlike Unity's Toggle, changing isOn here raises no onValueChanged event.
        /// </summary>
        internal override void Click() => isOn = !isOn;

        internal override void SetFromConsole(string value) => isOn = bool.Parse(value);

        public override string Describe() => WithState("toggle " + (isOn ? "on" : "off"));
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        float minValueField, valueField;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue
        {
            get { return minValueField; }
            set { if (minValueField != value) { minValueField = value; Set(valueField, true); } }
        }

        /// <summary>
        /// Setting maxValue does not re-clamp value in this stub; in Unity it does, as minValue
        /// does here.
        /// </summary>
        public float maxValue { get; set; } = 1f;

        public float value
        {
            get { return valueField; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, Math.Min(minValueField, maxValue), Math.Max(minValueField, maxValue));
            if (valueField == v) return;
            valueField = v;
            if (notify) onValueChanged.Invoke(v);
        }

        internal override void SetFromConsole(string input) => value = float.Parse(input, CultureInfo.InvariantCulture);

        public override string Describe()
            => WithState(string.Format(CultureInfo.InvariantCulture, "slider {0:0.###} ({1:0.###}..{2:0.###})", value, minValue, maxValue));
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        string textValue = "";

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public string text
        {
            get { return textValue; }
            set { textValue = value ?? ""; }
        }

        internal override void SetFromConsole(string value)
        {
            text = value;
            onEndEdit.Invoke(text);
        }

        public override string Describe() => WithState("input \"" + text + "\"");
    }
}
