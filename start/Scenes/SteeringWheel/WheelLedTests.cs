// The developer page's wheel LED test panels (one child of their own, WheelLedTests): rpmTestScript,
// FlagLedTestScript, PushButtonLedTestScript and AbsoluteEncoderTestScript, each wired to its controls as the
// inspector wires them.
using RaceHub.Start.Scenes.Shell;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RaceHub.Start.Scenes.SteeringWheel
{
    public static class WheelLedTests
    {
        /// <summary>
        /// Each test script's fields are filled in here rather than in the inspector, so a field a
        /// script reads keeps its default unless it is set below.
        /// </summary>
        public static void Build(Transform page)
        {
            Transform tests = Ui.Object("WheelLedTests", page).transform;

            GameObject rpm = Ui.Object("Rpm", tests);
            var rpmTest = rpm.AddComponent<rpmTestScript>();
            // The RPM in percent of the bar; the blink rate in milliseconds.
            rpmTest.rpmSlider = rpm.AddComponent<Slider>();
            rpmTest.rpmSlider.maxValue = 100;
            rpmTest.rpmSlider.onValueChanged.AddListener(rpmTest.OnSliderValueChanged);
            rpmTest.dropdownMenuTMP = Ui.Object("LedState", rpm).AddComponent<TMP_Dropdown>();
            rpmTest.inputFieldBlinkLimit = Input(rpm, "BlinkLimit", rpmTest.OnInputFieldBlinkLimitChanged);
            rpmTest.inputFieldMinRpmValue = Input(rpm, "MinActiveValue", rpmTest.OnInputFieldMinActiveValueChanged);
            var blinkRate = Ui.Object("BlinkRate", rpm).AddComponent<Slider>();
            blinkRate.maxValue = 1000;
            blinkRate.onValueChanged.AddListener(rpmTest.OnRPMBlinkSliderChanged);
            Ui.Button(rpm.transform, "SetLedState", "Set LED state", ColorStyleNames.SECONDARY, rpmTest.OnSetLedOverallState);
            Ui.Button(rpm.transform, "SendRpmLeds", "Send RPM LEDs", ColorStyleNames.SECONDARY, rpmTest.SendRpmLedValues);
            Ui.Button(rpm.transform, "SendRpmPriorities", "Send RPM priorities", ColorStyleNames.SECONDARY, rpmTest.SendRpmPriorities);
            rpmTest.colorPickerHSV = WheelWidgets.ColorPicker(rpm.transform, "Picker");

            GameObject flag = Ui.Object("FlagLeds", tests);
            var flagTest = flag.AddComponent<FlagLedTestScript>();
            flagTest.colorPickerHSV = WheelWidgets.ColorPicker(flag.transform, "Picker");
            flagTest.FlagLedGroup = new Race_Hub_Scripts.MelteNo.Devices.Wheel.SteeringWheelFlagLedGroup();
            // Six control bits, the same count as the wheel's six flag LEDs and the six-entry
            // patterns in WheelPages.Flags.
            flagTest.FlagLedGroup.priority.ledControlBits = new[] { true, true, true, true, true, true };
            Ui.Button(flag.transform, "SendGroup", "Send group", ColorStyleNames.SECONDARY, flagTest.SetFlagLedGroup);
            Ui.Button(flag.transform, "SendPriorities", "Send priorities", ColorStyleNames.SECONDARY, flagTest.SetFlagLedPriorities);

            GameObject push = Ui.Object("PushButtonLeds", tests);
            var pushTest = push.AddComponent<PushButtonLedTestScript>();
            pushTest.colorPickerHSV = WheelWidgets.ColorPicker(push.transform, "Picker");
            // Unlike the flag group, the button group's priority bits are left as its constructor
            // makes them.
            pushTest.ButtonLedGroup = new Race_Hub_Scripts.MelteNo.Devices.Wheel.SteeringWheelButtonLedGroup();
            Ui.Button(push.transform, "SendGroup", "Send group", ColorStyleNames.SECONDARY, pushTest.SetButtonLedGroup);
            Ui.Button(push.transform, "SendPriorities", "Send priorities", ColorStyleNames.SECONDARY, pushTest.SetButtonLedPriorities);

            GameObject rotary = Ui.Object("RotaryLeds", tests);
            // The rotary panel gets only a colour picker and no send buttons.
            rotary.AddComponent<AbsoluteEncoderTestScript>().colorPickerHSV = WheelWidgets.ColorPicker(rotary.transform, "Picker");
        }

        /// <summary>
        /// The handler is on onEndEdit, so it runs once when editing ends (Enter or focus lost),
        /// not on each keystroke.
        /// </summary>
        static TMP_InputField Input(GameObject parent, string name, UnityEngine.Events.UnityAction<string> onEndEdit)
        {
            var field = Ui.Object(name, parent).AddComponent<TMP_InputField>();
            field.onEndEdit.AddListener(onEndEdit);
            return field;
        }
    }
}
