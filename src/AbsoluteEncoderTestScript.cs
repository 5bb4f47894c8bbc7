/*
 * Lights a connected steering wheel's absolute-encoder LEDs from a color picker. OnEnable takes
 * the first wheel the device manager lists and copies that wheel's encoder LED groups, replacing
 * any groups set in the Inspector. Each color change then writes the picked color to every encoder
 * group.
 */
using QuavaVex.MelteNo.Devices.Pedals;
using QuavaVex.MelteNo.Devices.Wheel;
using QuavaVex.MelteNo.Manager;
using QuavaVex.Services.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AbsoluteEncoderTestScript : MonoBehaviour
{
    private RenroTorSteeringWheel _steeringWheel;

    public LEDColorPickerHSV colorPickerHSV;

    [SerializeField]
    private SteeringWheelAbsoluteEncoderLedGroup[] _absoluteEncoderLedGroups;
    // Start is called before the first frame update
    void Start()
    {
        // Without an assigned picker no callback is registered, so the encoder LEDs never change.
        if (colorPickerHSV == null)
            return;
        colorPickerHSV.AddColorChangedAction(ColorPickerChanged);
    }

    private void OnEnable()
    {
        var list = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();
        _steeringWheel = list.Count > 0 ? list[0] : null;

        if (_steeringWheel is null)
            return;

        // Runs again on each enable, so the groups follow whichever wheel is first at that moment.
        _absoluteEncoderLedGroups = _steeringWheel.ledControlService.GetAbsoluteEncoderGroups();
    }

    void ColorPickerChanged(Color color)
    {
        if (_steeringWheel is null)
            return;

        var ledColor = new LedColor(color.GetLEDColor(), 128);

        foreach (var encoderGroup in _absoluteEncoderLedGroups)
        {
            // The same color goes in both color arguments, so an encoder's LEDs show one uniform
            // color.
            _steeringWheel.ledControlService.SetAbsoluteEncoderLedsColor(encoderGroup.rotaryIndex, ledColor, ledColor);
        }
    }
}
