/*
 * Sets button and switch LED colors on the first connected steering wheel from a color picker.
 * OnEnable finds the wheel, sets every button LED to blue active and green inactive, and sends
 * those priorities. Each color change after that sets the button group's inactive color and the
 * four switch LEDs' inactive colors to the picked color. It also sets the switch LEDs' active
 * colors to blue, then sends the button group and both switch groups.
 */
using QuavaVex.MelteNo.Devices.Pedals;
using QuavaVex.MelteNo.Devices.Wheel;
using QuavaVex.MelteNo.Manager;
using QuavaVex.Services.SteeringWheel;
using QuavaVex.Utils;
using Assets.Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using UnityEngine;

public class PushButtonLedTestScript : MonoBehaviour
{
    private RenroTorSteeringWheel _steeringWheel;
    private bool colorChangedActionAdded = false;

    public LEDColorPickerHSV colorPickerHSV;

    public SteeringWheelButtonLedGroup ButtonLedGroup;

    /// <summary>
    /// Built with group indices 0 and 1. ColorPickerChanged expects at least two LEDs in each.
    /// </summary>
    public SteeringWheelSwitchLedGroup switchLedGroup0 = new SteeringWheelSwitchLedGroup(0);
    public SteeringWheelSwitchLedGroup switchLedGroup1 = new SteeringWheelSwitchLedGroup(1);
    public ushort[] gameDataBuffer = new ushort[16];

    void OnEnable()
    {
        var list = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();
        // Runs on every enable, so the wheel is looked up again after reconnects.
        _steeringWheel = list.Count > 0 ? list[0] : null;

        // Registers on the first enable only, so repeated enables add the callback once.
        if (!colorChangedActionAdded)
            colorPickerHSV.AddColorChangedAction(ColorPickerChanged);
        colorChangedActionAdded = true;

        for (int i = 0; i < ButtonLedGroup.Leds.Length; i++)
        {
            // Each entry is cast to SteeringWheelButtonLed; any other LED type throws
            // InvalidCastException.
            var bLed = (SteeringWheelButtonLed)(ButtonLedGroup.Leds[i]);
            bLed.activeColor.color = new Color(0f, 0f, 1f);
            bLed.inactiveColor.color = new Color(0f, 1f, 0f);
        }

        // Sends only when a wheel was found; the color edits above apply to the local objects
        // regardless.
        _steeringWheel?.communicationService.SetLedsPrioritiesWithAction(ButtonLedGroup.Leds);
    }

    void ColorPickerChanged(Color color)
    {
        // Without a wheel the picked color is dropped, not stored for later.
        if (_steeringWheel is null)
            return;
        ButtonLedGroup.inactiveGroupColor.color = color;

        ((SteeringWheelSwitchLed)switchLedGroup0.Leds[0]).inactiveColor.color = color;
        ((SteeringWheelSwitchLed)switchLedGroup0.Leds[1]).inactiveColor.color = color;
        ((SteeringWheelSwitchLed)switchLedGroup1.Leds[0]).inactiveColor.color = color;
        ((SteeringWheelSwitchLed)switchLedGroup1.Leds[1]).inactiveColor.color = color;

        ((SteeringWheelSwitchLed)switchLedGroup0.Leds[0]).activeColor.color = new Color(0f, 0f, 1f);
        ((SteeringWheelSwitchLed)switchLedGroup0.Leds[1]).activeColor.color = new Color(0f, 0f, 1f);
        ((SteeringWheelSwitchLed)switchLedGroup1.Leds[0]).activeColor.color = new Color(0f, 0f, 1f);
        ((SteeringWheelSwitchLed)switchLedGroup1.Leds[1]).activeColor.color = new Color(0f, 0f, 1f);

        // The group is sent before both switch groups' priorities.
        SetButtonLedGroup();
        _steeringWheel?.communicationService.SetLedsPrioritiesWithAction(switchLedGroup0.Leds);
        _steeringWheel?.communicationService.SetLedsPrioritiesWithAction(switchLedGroup1.Leds);
    }

    public void SetButtonLedGroup()
    {
        _steeringWheel?.communicationService.SetButtonLedGroupWithAction(ButtonLedGroup);
    }

    public void SetButtonLedPriorities()
    {
        _steeringWheel?.communicationService.SetLedsPrioritiesWithAction(ButtonLedGroup.Leds);
    }
}
