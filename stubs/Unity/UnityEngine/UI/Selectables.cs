// Part of the engine stand-in (stubs/Unity): the UI controls with their state and events.
using System;
using System.Globalization;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IDescribe
    {
        public bool interactable { get; set; } = true;

        // As Unity: not interactable when a CanvasGroup above it says so.
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.gameObject.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.interactable) return false;
            }
            return true;
        }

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
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        bool isOnValue;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get { return isOnValue; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void Set(bool value, bool notify)
        {
            if (isOnValue == value) return;
            isOnValue = value;
            if (notify) onValueChanged.Invoke(value);
        }

        internal override void Click() => isOn = !isOn;

        internal override void SetFromConsole(string value) => isOn = bool.Parse(value);

        public override string Describe() => WithState("toggle " + (isOn ? "on" : "off"));
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        float minValueField, maxValueField = 1f, valueField;
        bool wholeNumbersField;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue
        {
            get { return minValueField; }
            set { if (minValueField != value) { minValueField = value; Set(valueField, true); } }
        }

        public float maxValue
        {
            get { return maxValueField; }
            set { if (maxValueField != value) { maxValueField = value; Set(valueField, true); } }
        }

        public bool wholeNumbers
        {
            get { return wholeNumbersField; }
            set { if (wholeNumbersField != value) { wholeNumbersField = value; Set(valueField, true); } }
        }

        public float value
        {
            get { return wholeNumbersField ? Mathf.Round(valueField) : valueField; }
            set { Set(value, true); }
        }

        public float normalizedValue
        {
            get { return maxValueField == minValueField ? 0f : (value - minValueField) / (maxValueField - minValueField); }
            set { this.value = minValueField + (maxValueField - minValueField) * Mathf.Clamp01(value); }
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, Math.Min(minValueField, maxValueField), Math.Max(minValueField, maxValueField));
            if (wholeNumbersField) v = Mathf.Round(v);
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

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        string textValue = "";

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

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

        internal override void SetFromConsole(string value)
        {
            text = value;
            onEndEdit.Invoke(text);
        }

        public override string Describe() => WithState("input \"" + text + "\"");
    }
}
