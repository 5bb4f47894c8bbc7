/*
 * Sends flag LED group settings to the first connected steering wheel from a color picker.
 * OnEnable finds the wheel and registers the picker callback, so colorPickerHSV must be assigned.
 * Each color change writes the picked color into the group's active priority color and sends the
 * whole group. SetFlagLedPriorities sends the per-LED priorities separately.
 */
using QuavaVex.MelteNo.Devices.Pedals;
using QuavaVex.MelteNo.Devices.Wheel;
using QuavaVex.MelteNo.Manager;
using QuavaVex.Services.SteeringWheel;
using Assets.Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using UnityEngine;

public class FlagLedTestScript : MonoBehaviour
{
    private RenroTorSteeringWheel _steeringWheel;

    public LEDColorPickerHSV colorPickerHSV;

    public ushort[] gameDataBuffer = new ushort[16];

    public SteeringWheelFlagLedGroup FlagLedGroup;

    void Awake()
    {
        var list = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();
        _steeringWheel = list.Count > 0 ? list[0] : null;

        // Red active, black inactive, no blinking, with all six control bits set.
        var priority = new SteeringWheelFlagLedGroupPriority()
        {
            activeGroupColor = new LedColor(Color.red, 127),
            blinkRateMs = 0,
            groupPriorityOverride = false,
            inactiveGroupColor = new LedColor(Color.black, 127),
            ledControlBits = new bool[]{true,true,true,true,true,true}
        };

        var drs0 = new SteeringWheelFlagLedGroupPriorityHandler<KeyShort>(KeyShort.DRS, priority);
    }

    void OnEnable()
    {
        // Looks the wheel up again on enable, so a wheel connected after Awake is still found.
        var list = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();
        _steeringWheel = list.Count > 0 ? list[0] : null;

        colorPickerHSV.AddColorChangedAction(ColorPickerChanged);
    }

    void ColorPickerChanged(Color color)
    {
        if (_steeringWheel is null)
            return;
        // Changes only the active group color; the inactive color and blink settings stay as
        // configured.
        FlagLedGroup.priority.activeGroupColor.color = color.GetLEDColor();

        SetFlagLedGroup();
    }

    public void SetFlagLedGroup()
    {
        // With no wheel the null-conditional skips the send.
        _steeringWheel?.communicationService.SetFlagLedGroupWithAction(FlagLedGroup);
    }

    public void SetFlagLedPriorities()
    {
        _steeringWheel?.communicationService.SetLedsPrioritiesWithAction(FlagLedGroup.Leds);
    }
}
