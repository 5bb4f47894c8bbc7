/*
 * Links each pin's analog response curve to a row of preset buttons. On enable it takes the
 * holder's selected pedal, highlights for every pin the preset its curve matches exactly, and
 * listens for response-curve events; Update redoes the highlighting after such an event.
 * SetPresetPin and then SetPreset write a preset to the chosen pin, and they request the holder's
 * delayed save only when the curve actually changes.
 */
using QuavaVex.MelteNo.Devices.Pedals;
using QuavaVex.Utils;
using UnityEngine;

public class PedalMapPresetController : MonoBehaviour
{
    private RenroTorPedal _pedalsInvicta;

    public PedalDeviceHolder deviceHolder;
    public QuavaVex.MelteNo.Devices.RenroTorDevice Device;

    /// <summary>
    /// Each preset is a 2×6 byte table. The second row, 0 to 100 in steps of 20, is the same in all
    /// three, so only the first row tells them apart, e.g. 29 for Out and 86 for In at the fourth
    /// position.
    /// </summary>
    public static byte[][,] presets = new byte[][,]{
    new byte[,]{{   0,   20,   40,   60,   80,   100},{   0,   20,   40,   60,   80,   100}}, //Linear
    new byte[,]{{   0,    7,   16,   29,   53,   100},{   0,   20,   40,   60,   80,   100}}, //Out
    new byte[,]{{   0,   55,   75,   86,   94,   100},{   0,   20,   40,   60,   80,   100}}};//In
    /// <summary>
    /// True while FillupLineChartMap applies a preset to the sliders and the chart.
    /// </summary>
    public  static bool isSettingPreset;
    public PedalMapsPresetButtonHolder[] pedalMapsPresetButtonHolders;
    private bool propertyChanged = false;
    private PedalPin affectedPin;
    private int presetPin;

    void OnEnable()
    {
        _pedalsInvicta = deviceHolder.selectedPedal;

        if (_pedalsInvicta == null)
        {
            return;
        }
        PresetPedalMaps();
        _pedalsInvicta.propertyChangedEvent += OnPropertyChanged;
    }

    private void OnDisable()
    {
        if (_pedalsInvicta == null)
        {
            return;
        }
        _pedalsInvicta.propertyChangedEvent -= OnPropertyChanged;
    }

    private void Update()
    {
        if (propertyChanged)
        {
            propertyChanged = false;
            // Every pin: several pins' curves may change in one frame (a profile import).
            this.PresetPedalMaps();
        }
    }
    /// <summary>
    /// Must be called before SetPreset; until then presetPin is 0.
    /// </summary>
    public void SetPresetPin(int pinNumber)
    {
        presetPin = pinNumber;
    }

    public void SetPreset(int presetIndex)
    {
        if (_pedalsInvicta == null)
        {
            return;
        }
        // Writing an identical curve is skipped, which also avoids an extra save.
        if (!_pedalsInvicta.analogSettings.AnalogPins[presetPin].ResponseCurve.SequenceEquals(presets[presetIndex]))
        {
            _pedalsInvicta.analogService.SetFullResponseCurve(presetPin, presets[presetIndex]);
            PedalDeviceHolder.instance.StartSaveCoroutine();
        }
    }

    private void PresetPedalMaps()
    {
        // The holder index is the PedalPin enum's integer value, so pedalMapsPresetButtonHolders
        // must be ordered and sized to match the enum.
        foreach (PedalPin pin in System.Enum.GetValues(typeof(PedalPin)))
        {
            this.SequenceEqualCheck(pin);
        }
    }

    public void SequenceEqualCheck(PedalPin pedalPin)
    {
        if (_pedalsInvicta == null)
        {
            return;
        }

        // All of the pin's buttons return to normal first, so a curve that matches no preset
        // leaves none selected; only the first matching preset is highlighted.
        DisablePresetButtonsInHolder(pedalMapsPresetButtonHolders[(int)pedalPin]);
        for (int i = 0; i < presets.GetLength(0); i++)
        {
            if (_pedalsInvicta.analogSettings.AnalogPins[(int)pedalPin].ResponseCurve.SequenceEquals(presets[i]))
            {
                pedalMapsPresetButtonHolders[(int)pedalPin].ApplyColorSelected(i);
                return;
            }
        }
    }

    private void DisableAllPresetButtons()
    {
        foreach (var holder in pedalMapsPresetButtonHolders)
        {
            this.DisablePresetButtonsInHolder(holder);
        }
    }

    private void DisablePresetButtonsInHolder(PedalMapsPresetButtonHolder buttonHolder)
    {
        for (int i = 0; i < buttonHolder.pedalMapsPresetButtons.Length; i++)
        {
            buttonHolder.ApplyColorNormal(i);
        }
    }
    public void OnPropertyChanged(object sender, DevicePropertyEventArgs args)
    {
        // Only response-curve events from the pedal taken on enable count; the flag defers the
        // button update to Update.
        if (sender == this._pedalsInvicta && args.property == DevicePropertyEventType.ResponseCurve)
        {
            propertyChanged = true;
            affectedPin = (PedalPin)args.pin;
        }
    }
}
