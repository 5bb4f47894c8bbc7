using System;
using Race_Hub_Scripts.MelteNo.DataObjects;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.MelteNo.Devices.Wheel;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using static Race_Hub_Scripts.MelteNo.Devices.Wheel.AbsoluteEncoder;
using static Race_Hub_Scripts.MelteNo.Devices.Wheel.ClutchPaddle;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[Serializable]
public class MediatorSteeringWheelButtonConfiguration
{
    //
    // Serialized Inspector fields
    //
    [SerializeField] private MediatorSteeringWheelMaster
        mediatorSteeringWheelMaster; // Reference to the mediator of the whole navigation

    private WheelButtonSelectorHandler wheelButtonSelectorHandler; // Controls the Wheel Buttons

    [SerializeField] private WheelButtonSelectorInstantiator
        wheelButtonSelectorInstantiator; // Instantiates a Wheel Button Controller prefab.

    [SerializeField] private CalibrationBarHandler calibrationBarHandler; // Controls the calibration bar.
    [SerializeField] private CalibrationBarHandler calibrationBarHandlerSplitR; // Controls the calibration bar.
    [SerializeField] private CalibrationBarHandler calibrationBarHandlerSplitL; // Controls the calibration bar.

    [SerializeField] private float calibrationBarValueMaxScale;

    // The calibration bar has a value above it that shows the current value -
    //  this is the text that will be shown after it.
    [SerializeField] private string calibrationBarValueEndString;

    [SerializeField] private float brightnessMinFactor = .3f;
    [SerializeField] private float bitepointMin = .05f;
    [SerializeField] private float bitepointMax = .95f;
    [SerializeField] private ToggleButtonHandler calibrationPaddleButtonToggleGraphicsL;
    [SerializeField] private ToggleButtonHandler calibrationPaddleButtonToggleGraphicsR;

    [SerializeField] private RadioButtonGroup
        radioButtonButtons; // Radiobutton panel 1, allows to select wheel button state/behaviour

    [SerializeField] private RadioButtonGroup
        radioButtonRotaries; // Radiobutton panel 2, allows to select wheel button state/behaviour

    [SerializeField] private RadioButtonGroup
        radioButtonPaddles; // Radiobutton panel 3, allows to select wheel button state/behaviour

    [SerializeField] private LEDSelectorGroup LEDGroupButtons; // Color selectors panel 1, allows to set wheel LEDs

    [SerializeField] private LEDSelectorGroup LEDGroupRotaries; // Color selectors panel 2, allows to set wheel LEDs

    [SerializeField] private Button deselectButton;

    [SerializeField] private SliderHandler sliderBrightness;

    [SerializeField] private List<Color> defaultGroupColors; // Colors assigned upon selector buttons

    [SerializeField] private SubPanelSelector<WheelButtonType> subPanelSelector;
    [SerializeField] private SubPanelSelector<WheelPaddleMode> subPanelSelectorPaddleCalibration;

    [SerializeField]
    private GenericToggleGameobjectsWithIdentifier<SteeringWheelClutchSetupVariations>
        paddleCalibrationGameObjectStates;

    public void OnInit()
    {
        SubscribeToGroupSelectionAction();
        SubscribeToCalibrationBarActions();
        SubscribeToRadioButtonActions();
        SetLEDSelectorGroupDefaultColors();
        SubscribeToLEDSelectorGroupActions();
        SubscribeToDeselectButtonEvent();
        SubscribeToSliderBrightness();

        // Each time the selector changes, the group selection is subscribed again to the new
        // selector, and saved colours and clutch state are loaded into it.
        wheelButtonSelectorInstantiator.AddWheelButtonSelectorChangedAction(SubscribeToGroupSelectionAction);
        wheelButtonSelectorInstantiator.AddWheelButtonSelectorChangedAction(OnWheelButtonSelectorChanged);
        mediatorSteeringWheelMaster.AddPanelEnableAction(OnPanelEnable);
    }

    public void OnRefresh()
    {
        // Passes noSave so a refresh from the wheel moves the bar without starting a save.
        UpdateCalibrationBar(true);
    }

    //Called when you turn the panel on again
    private void OnPanelEnable()
    {
        GenerateNewWheelButtonSelector();
    }


    /// <summary>
    /// Runs when the selector changes: saved colours are loaded first, then paddle availability,
    /// then the split bars are reset.
    /// </summary>
    public void OnWheelButtonSelectorChanged()
    {
        GetSavedSettings();
        CheckClutchAvailability();
        SetupCalibrationBars();
    }

    private void GenerateNewWheelButtonSelector()
    {
        // The wheel's identifier is cast to a RenroTorSteeringWheelIdentifier, and its device
        // class, manufacturer and wheel type pick which selector prefab is built.
        RenroTorSteeringWheelIdentifier wheelIdentifier =
            (RenroTorSteeringWheelIdentifier)mediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel()
                .GetDeviceIdentifier();
        //If there is already a wheelbuttonselector usually in the editor, this will unsubscribe it
        //to stop its update loop
        if (wheelButtonSelectorHandler != null)
        {
            // The old handler is unsubscribed first so the old selector stops getting input
            // updates after it is replaced.
            mediatorSteeringWheelMaster.RemoveInputHolderChangedAction(
                wheelButtonSelectorHandler.onInputHolderChanged);
        }

        //Instantiate a new wheelbuttonselector to handle logic
        wheelButtonSelectorHandler = wheelButtonSelectorInstantiator.InstantiateWheelButtonSelector(
            wheelIdentifier.DeviceClass,
            wheelIdentifier.DeviceManufacturer,
            wheelIdentifier.SteeringWheelType);

        //So it can be updated
        mediatorSteeringWheelMaster.AddInputHolderChangedAction(
            wheelButtonSelectorHandler.onInputHolderChanged);

        //Force an update to its cached values
        wheelButtonSelectorHandler.onInputHolderChanged(
            mediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel().InputHolder);
    }


    //Get saved color settings from deviceLEDManager to illustrate them in the GUI.    
    private void GetSavedSettings()
    {
        var currentSteeringWheel = mediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        if (currentSteeringWheel == null)
        {
            return;
        }

        var groupButton = currentSteeringWheel.ledControlService.GetPushButtonLedGroup().Leds
            .Cast<SteeringWheelButtonLed>().ToArray();
        var groupSwitches = currentSteeringWheel.ledControlService.GetSwitchLedGroups();
        var groupRotaries = currentSteeringWheel.ledControlService.GetAbsoluteEncoderGroups();

        var savedColorsGroupButtons = groupButton.Select(x => x.inactiveColor.color).ToArray();
        var savedColorsGroupSwitches =
            groupSwitches.Select(@group => ((SteeringWheelSwitchLed)@group.Leds[0]).inactiveColor.color).ToArray();
        var savedColorsGroupRotaries =
            groupRotaries.Select(@group => ((SteeringWheelRotaryLed)@group.Leds[0]).inactiveColor.color)
                .ToArray();

        // The brightness slider is set from the alpha of the first push-button LED, so at least
        // one button LED must exist. The button alpha is treated as the brightness of the whole
        // wheel.
        sliderBrightness.SetSliderValue(savedColorsGroupButtons[0].a);

        // The saved colours have brightness applied to them. These loops bring each colour back to
        // full value so the selectors show hue only, not brightness.
        for (int i = 0; i < savedColorsGroupButtons.Length; i++)
        {
            savedColorsGroupButtons[i] =
                ColorUnityColorToLEDConversionUtil.GetUncompensatedLedColorWithFullValue(savedColorsGroupButtons[i]);
        }

        for (int i = 0; i < savedColorsGroupSwitches.Length; i++)
        {
            savedColorsGroupSwitches[i] =
                ColorUnityColorToLEDConversionUtil.GetUncompensatedLedColorWithFullValue(savedColorsGroupSwitches[i]);
        }

        for (int i = 0; i < savedColorsGroupRotaries.Length; i++)
        {
            savedColorsGroupRotaries[i] =
                ColorUnityColorToLEDConversionUtil.GetUncompensatedLedColorWithFullValue(
                    savedColorsGroupRotaries[i]);
        }


        // buttonLEDIndex picks a colour from the array that matches the selector's type, so each
        // index must be in range for its own group. Selectors of any other type keep their colour.
        foreach (SelectorButtonHandler button in wheelButtonSelectorHandler
                     .SelectorButtons)
        {
            switch (button.selectorType)
            {
                case WheelButtonType.BUTTON:
                    button.SetButtonColor(savedColorsGroupButtons[button.buttonLEDIndex]);
                    break;
                case WheelButtonType.ROTARY:
                    button.SetButtonColor(savedColorsGroupRotaries[button.buttonLEDIndex]);
                    break;
                case WheelButtonType.ROCKERSWITCH:
                    button.SetButtonColor(savedColorsGroupSwitches[button.buttonLEDIndex]);
                    break;
            }
        }
    }

    //
    // Here the own UI mediations begin
    // 
    private void SubscribeToGroupSelectionAction()
    {
        wheelButtonSelectorHandler = wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector();
        if (wheelButtonSelectorHandler == null)
        {
            return;
        }

        // Removing before adding stops the handler from being registered twice when this runs
        // again for the same selector.
        wheelButtonSelectorHandler.RemoveGroupSelectionAction(WheelButtonGroupSelection);
        wheelButtonSelectorHandler.AddGroupSelectionAction(WheelButtonGroupSelection);

        wheelButtonSelectorHandler.SelectGroupNone(); //Set all buttons to none;
        wheelButtonSelectorHandler
            .ClearAllSelectorColors(); //Because of artifacts of simulating more wheels, some colours might not be deactivated
    }

    //Subscribe to event when calibration bar is changed in the editor
    private void SubscribeToCalibrationBarActions()
    {
        calibrationBarHandler.AddCalibrationBarOnDragEndAction(PaddleCalibrationDragEnd);
        calibrationBarHandler.AddCalibrationBarChangedAction(PaddleCalibrationValueChanged);
        calibrationBarHandler.ClearBothAreas(); //Clear areas sometimes show up weird when editing.
    }

    //Subscribe to event when radiobutton is changed in the editor
    private void SubscribeToRadioButtonActions()
    {
        radioButtonButtons.AddRadioButtonOnAction(RadioButtonButtonOn);
        radioButtonRotaries.AddRadioButtonOnAction(RadioButtonRotaryOn);
        radioButtonPaddles.AddRadioButtonOnAction(RadioButtonPaddleOn);
    }

    //Subscribe to event when LEDSelectorGroup(color selectors) is changed in the editor
    private void SubscribeToLEDSelectorGroupActions()
    {
        LEDGroupButtons.AddSelectorActionToGroup(ButtonLEDColorSet);
        LEDGroupRotaries.AddSelectorActionToGroup(RotaryLEDColorSet);
    }

    //Subscribe to event when slider brightness is changed in the editor
    private void SubscribeToSliderBrightness()
    {
        // Dragging only sends LED changes to the wheel. The profile is saved only when the drag
        // ends, so a save is not started on every step of the drag.
        sliderBrightness.AddToSliderDelegateDragEnd(val =>
        {
            OnSliderBrightnessChanged();
            SaveToCurrentProfile();
            return null;
        });

        sliderBrightness.AddToSliderDelegate(val =>
        {
            OnSliderBrightnessChanged();
            return null;
        });
    }

    private void SubscribeToDeselectButtonEvent()
    {
        deselectButton.onClick.AddListener(OnDeselectButton);
    }

    //Start save wheel settings to current profile
    private void SaveToCurrentProfile()
    {
        var currentWheel = mediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        if (currentWheel == null)
        {
            return;
        }

        mediatorSteeringWheelMaster.StartSaveRoutine(currentWheel.currentProfileGuid);
    }

    private void OnSliderBrightnessChanged()
    {
        var currentSteeringWheel = mediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        if (currentSteeringWheel == null)
        {
            return;
        }

        var groupButtons = currentSteeringWheel.ledControlService.GetPushButtonLedGroup().Leds
            .Cast<SteeringWheelButtonLed>().ToArray();

        for (int i = 0; i < groupButtons.Length; i++)
        {
            var button = groupButtons[i];

            // The stored colours get the current slider value as their brightness, never going
            // below brightnessMinFactor.
            button.activeColor.color = MediatorSteeringWheelMaster.ApplyBrightnessFactorToSavedColor(
                button.activeColor.color, sliderBrightness.sliderValue, brightnessMinFactor);
            button.inactiveColor.color = MediatorSteeringWheelMaster.ApplyBrightnessFactorToSavedColor(
                button.inactiveColor.color, sliderBrightness.sliderValue, brightnessMinFactor);
        }

        currentSteeringWheel.communicationService.SetLedsPrioritiesWithAction(groupButtons);

        var groupRotaries = currentSteeringWheel.ledControlService.GetAbsoluteEncoderGroups();
        for (int i = 0; i < groupRotaries.Length; i++)
        {
            var group = groupRotaries[i];

            // Only each group's first LED is read, and its active colour is written as both the
            // active and the inactive colour for the whole group.
            var newColor = ((SteeringWheelRotaryLed)group.Leds[0]).activeColor;
            newColor.color = MediatorSteeringWheelMaster.ApplyBrightnessFactorToSavedColor(
                newColor.color, sliderBrightness.sliderValue, brightnessMinFactor);
            group.SetAllLedsToColor(newColor, newColor);
        }

        currentSteeringWheel.communicationService.SetLedGroupsWithAction(groupRotaries);

        var groupSwitches = currentSteeringWheel.ledControlService.GetSwitchLedGroups();
        // Sizes the list from group 0's LED count times the group count, so it assumes every
        // switch group has as many LEDs as the first; an empty groupSwitches array throws here.
        List<SteeringWheelLed> allSwitchLeds = new List<SteeringWheelLed>(groupSwitches[0].Leds.Length * groupSwitches.Length);
        for (int i = 0; i < groupSwitches.Length; i++)
        {
            var group = groupSwitches[i];

            var newColor = ((SteeringWheelSwitchLed)group.Leds[0]).activeColor;
            newColor.color = MediatorSteeringWheelMaster.ApplyBrightnessFactorToSavedColor(
                newColor.color, sliderBrightness.sliderValue, brightnessMinFactor);
            group.SetAllLedColors(newColor.color, newColor.color);
            allSwitchLeds.AddRange(group.Leds);
        }

        currentSteeringWheel.communicationService.SetLedsPrioritiesWithAction(allSwitchLeds);
    }
//
// Methods to React to changed UI fields
//

    //When colour is selected with color selectors, set all selected buttons to this color
    private void ButtonLEDColorSet(Color color, int index)
    {
        SetSelectedWheelButtonsColor(color);

        Color savedColor = ColorUnityColorToLEDConversionUtil.GetLEDColor(color);

        savedColor = MediatorSteeringWheelMaster.ApplyBrightnessFactorToColor(savedColor,
            sliderBrightness.sliderValue, brightnessMinFactor);

        var currentSteeringWheel = mediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();

        // After brightness has been applied, alpha is set to the raw slider value.
        // GetSavedSettings later reads that alpha back as the brightness.
        savedColor.a = sliderBrightness.sliderValue;

        // Only BUTTON and ROCKERSWITCH selectors are written here. Rotary colours go through
        // RotaryLEDColorSet.
        foreach (SelectorButtonHandler button in wheelButtonSelectorHandler
                     .SelectorButtonsSelected)
        {
            if (button.selectorType == WheelButtonType.BUTTON)
            {
                currentSteeringWheel.ledControlService.SetPushButtonLedColor(button.buttonLEDIndex, savedColor,
                    savedColor);
            }
            else if (button.selectorType == WheelButtonType.ROCKERSWITCH)
            {
                currentSteeringWheel.ledControlService.SetSwitchLedColor(button.buttonLEDIndex, savedColor,
                    savedColor);
            }
        }

        SaveToCurrentProfile();
    }

    //Set the values into the buttons.
    private void SetupCalibrationBars()
    {
        calibrationBarHandlerSplitL.SetValueTextActive(false);
        calibrationBarHandlerSplitR.SetValueTextActive(false);
        calibrationBarHandlerSplitL.SetValueGraphicsActive(false);
        calibrationBarHandlerSplitR.SetValueGraphicsActive(false);
    }


    //When colour is selected with color selectors, set all selected buttons to this color
    private void RotaryLEDColorSet(Color color, int index)
    {
        SetSelectedWheelButtonsColor(color);

        var currentSteeringWheel = mediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();

        Color savedColor = ColorUnityColorToLEDConversionUtil.GetLEDColor(color);

        savedColor = MediatorSteeringWheelMaster.ApplyBrightnessFactorToColor(savedColor,
            sliderBrightness.sliderValue, brightnessMinFactor);
        savedColor.a = sliderBrightness.sliderValue;

        LedColor ledColor = new LedColor();
        ledColor.color = savedColor;

        foreach (SelectorButtonHandler button in wheelButtonSelectorHandler
                     .SelectorButtonsSelected)
        {
            // Only ROTARY selectors are written here, even if other kinds are selected as well.
            if (button.selectorType == WheelButtonType.ROTARY)
            {
                currentSteeringWheel.ledControlService.SetAbsoluteEncoderLedsColor(button.buttonLEDIndex, ledColor,
                    ledColor);
            }
        }

        SaveToCurrentProfile();
    }

    //Sets the default colours to the selectors (the same as in "wheelbuttonselection.cs")
    private void SetLEDSelectorGroupDefaultColors()
    {
        LEDGroupButtons.RebuildSelectors();
        LEDGroupRotaries.RebuildSelectors();

        LEDGroupButtons.SetMultipleLEDSelectorColorsWithColorList(defaultGroupColors);
        LEDGroupRotaries.SetMultipleLEDSelectorColorsWithColorList(defaultGroupColors);
    }

    //When Button Button radio button is changed
    private void RadioButtonButtonOn(int index)
    {
        if (wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector() == null)
        {
            Debug.LogWarning(
                "Attempted to change steering wheel button mode, but there was no wheel button selector.Is the Steering wheel button configuration UI enabled? Is there a wheel connected?");
            return;
        }

        // This handler only checks the index and logs it. It sends nothing to the wheel and does
        // not save.
        SteeringWheelButtonModes mode = (SteeringWheelButtonModes)index;
        if (mode != SteeringWheelButtonModes.Constant && mode != SteeringWheelButtonModes.WhilePressing)
        {
            Debug.LogError(
                "Attempted to set Steering Wheel button configuration button enum to an invalid index: " +
                index);
        }

        Debug.Log("Steering Wheel Button mode changed to " + mode.ToString() + " for indexes:" +
                  string.Join(";",
                      wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector().GetCurrentlySelectedIndexes()));
    }

    //When Roatry radio button is changed
    private void RadioButtonRotaryOn(int index)
    {
        if (wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector() == null)
        {
            Debug.LogWarning(
                "Attempted to change steering wheel rotary mode, but there was no wheel button selector.Is the Steering wheel button configuration UI enabled? Is there a wheel connected?");
            return;
        }

        // Enum.TryParse on a number string also succeeds for values that are not defined in the
        // enum.
        bool parsed = Enum.TryParse(index.ToString(), out AbsoluteEncoderMode parsedMode);
        var currentSteeringWheel = mediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        if (parsed)
        {
            foreach (var selectorButtonHandler in wheelButtonSelectorHandler
                         .SelectorButtonsSelected)
            {
                currentSteeringWheel.communicationService.SetAbsoluteRotaryModeWithAction(
                    selectorButtonHandler.buttonIndex, parsedMode);
            }

            SaveToCurrentProfile();
        }
        else if (!parsed)
        {
            // After an invalid index, the log below still prints parsedMode, which holds the
            // default value.
            Debug.LogError(
                "Attempted to set Steering Wheel button configuration rotary enum to an invalid index: " +
                index);
        }

        Debug.Log("Steering Wheel Rotary mode changed to " + parsedMode.ToString() + " for indexes:" +
                  string.Join(";",
                      wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector().GetCurrentlySelectedIndexes()));
    }

    private void RadioButtonPaddleOn(int index)
    {
        if (wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector() == null)
        {
            Debug.LogWarning(
                "Attempted to change steering wheel paddle mode, but there was no wheel button selector.Is the Steering wheel button configuration UI enabled? Is there a wheel connected?");
            return;
        }

        bool parsed = Enum.TryParse(index.ToString(), out WheelPaddleMode paddleMode);

        // The calibration sub panel is switched before the wheel check, so the panel changes even
        // when no wheel is present.
        subPanelSelectorPaddleCalibration.SetPanelActive(paddleMode);

        var currentSteeringWheel = mediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        if (currentSteeringWheel == null)
        {
            return;
        }

        // An index that cannot be parsed is only logged. The loop below still sends paddleMode,
        // which TryParse leaves at its default value.
        if (!parsed)
        {
            Debug.LogError("Attempted to set Steering Wheel paddle mode to an invalid index: " + index);
        }

        //update all the paddles at once
        var clutchPaddles = currentSteeringWheel.InputHolder.GetClutchPaddles();
        for (int i = 0; i < clutchPaddles.Length; i++)
        {
            var clutchPaddle = clutchPaddles[i];
            // The save routine is started once for each paddle here, not once after the loop.
            currentSteeringWheel.communicationService.SetClutchSettingsWithAction(i,
                clutchPaddle.ConnectionState, paddleMode, clutchPaddle.BitePoint);
            SaveToCurrentProfile();
        }

        Debug.Log("Steering Wheel Paddle mode changed to " + paddleMode.ToString() + " for indexes:" +
                  string.Join(";",
                      wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector().GetCurrentlySelectedIndexes()));
    }

    /// <summary>
    /// This method is called when the user is DONE dragging the bitepoint.<br />
    /// This might be called before the normalization is done slowly in the background, as that wouldnt be visible to user normally.
    /// </summary>
    /// <param name="value"></param>
    private void PaddleCalibrationDragEnd(float value)
    {
        SetBitepointsOnSteeringWheel(value);
        SaveToCurrentProfile();
    }

    /// <summary>
    /// This method is called when the user is modifying the bitepoint.<br />
    /// Doesnt mean they are done, so it might be spammed.
    /// </summary>
    /// <param name="value"></param>
    private void PaddleCalibrationValueChanged(float value)
    {
        SetBitepointsOnSteeringWheel(value);
        UpdateCalibrationBar();
    }

    private void SetBitepointsOnSteeringWheel(float value)
    {
        var steeringWheel = mediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        if (steeringWheel == null)
        {
            return;
        }

        //Clamp to safehold borders.
        //The wheel expects raw values between [0,100]
        float clampedValue = Mathf.Clamp(value, bitepointMin, bitepointMax);
        calibrationBarHandler.SetValue(clampedValue);

        // The bite point is clamped first, then turned into the wheel's raw value and cast to a
        // byte, so that each paddle gets the same raw value.
        var rawClampedBitePoint = (byte)NormalizationUtil.GetRawValue(clampedValue);


        //Update all clutch paddle UIs from wheel independently
        //This is only important for full simulation from real devices that might have different bitepoints.
        var clutchPaddles = steeringWheel.InputHolder.GetClutchPaddles();
        for (int i = 0; i < clutchPaddles.Length; i++)
        {
            var clutchPaddle = clutchPaddles[i];
            steeringWheel.communicationService.SetClutchSettingsWithAction(i,
                clutchPaddle.ConnectionState, clutchPaddle.Mode,
                rawClampedBitePoint);
        }
    }

    private void UpdateCalibrationBar(bool noSave = false)
    {
        var steeringWheel = mediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        if (steeringWheel == null)
        {
            return;
        }

        // oldValue is read before the bar may be set to the wheel's bite point, so in Combine mode
        // the areas and the value text use the bar value from before this update.
        float oldValue = calibrationBarHandler.GetValue();
        var clutchPaddles = steeringWheel.InputHolder.GetClutchPaddles();
        var clutchPaddle = clutchPaddles[0];
        //Update bar
        float wheelBitepointProcessed = NormalizationUtil.GetNormalizedValue(clutchPaddle.BitePoint);
        // Only a change bigger than 0.001 moves the bar and saves. Without this gap, each refresh
        // would start a save even when nothing changed.
        if (Math.Abs(oldValue - wheelBitepointProcessed) > .001)
        {
            calibrationBarHandler.SetValue(wheelBitepointProcessed);
            if (!noSave)
            {
                SaveToCurrentProfile();
            }
        }

        //Update mode stuff depending on mode
        var mode = clutchPaddle.Mode;
        var wheelInput = GetWheelInputClutch();
        if (mode == WheelPaddleMode.Combined)
        {
            //Bar
            calibrationBarHandler.SetPrimaryArea(0, Mathf.Clamp(wheelInput.x, 0, oldValue));
            // In Combine mode the bar shows one input over two areas: the primary area runs from 0
            // up to the input capped at the bite point, and the secondary area runs from the bite
            // point up to the input. For example, with a bite point of 0.4 and input 0.7, the
            // areas are [0, 0.4] and [0.4, 0.7].
            calibrationBarHandler.SetSecondaryArea(oldValue, Mathf.Clamp(wheelInput.x, oldValue, 1));

            //Value text
            // Scales the normalised bar value onto the range 0 to calibrationBarValueMaxScale for
            // the label, and calibrationBarValueEndString is added after it.
            float realValue = NormalizationUtil.GetRawValue(oldValue, 0, calibrationBarValueMaxScale, true);
            var valueString = realValue.ToString() + calibrationBarValueEndString;
            calibrationBarHandler.SetValueString(valueString);
        }
        else if (mode == WheelPaddleMode.Split)
        {
            //Bar
            calibrationBarHandlerSplitL.SetPrimaryArea(0,
                wheelInput.x);
            calibrationBarHandlerSplitL.SetSecondaryArea(0,
                0);
            calibrationBarHandlerSplitR.SetPrimaryArea(0,
                wheelInput.y);
            calibrationBarHandlerSplitR.SetSecondaryArea(0,
                0);
        }
        else if (mode == WheelPaddleMode.Button)
        {
            // Button mode reads paddles 0 and 1 directly, so at least two paddles must be present
            // here.
            calibrationPaddleButtonToggleGraphicsL.SetButtonState(clutchPaddles[0].buttonPressed);
            calibrationPaddleButtonToggleGraphicsR.SetButtonState(clutchPaddles[1].buttonPressed);
        }
    }


    /// <summary>
    /// Gets the axis cast to a Vector2, from 0 to 1
    /// </summary>
    /// <returns></returns>
    private Vector2 GetWheelInputClutch()
    {
        var clutchPaddles = mediatorSteeringWheelMaster.GetInputHolder().GetClutchPaddles();

        // The input is read as a left/right pair, so any paddle count other than two logs an error
        // and returns (0,0), which shows as no input.
        if (clutchPaddles.Length != 2)
        {
            Debug.LogError("Get Wheel Input failed because the amount of clutch paddles was incorrect: " +
                      clutchPaddles.Length);
            return Vector2.zero;
        }

        // hidValue is normalised over the full ushort range, so 0 gives 0 and 65535 gives 1.
        var clutchAxisLeftNormalized =
            NormalizationUtil.GetNormalizedValue(clutchPaddles[0].hidValue, 0, ushort.MaxValue);
        var clutchAxisRightNormalized =
            NormalizationUtil.GetNormalizedValue(clutchPaddles[1].hidValue, 0, ushort.MaxValue);

        return new Vector2(clutchAxisLeftNormalized, clutchAxisRightNormalized);
    }


    //Radiobutton modes active for buttons, or rotaries, or clutches.
    private void WheelButtonGroupSelection(WheelButtonType type)
    {
        subPanelSelector.SetPanelActive(type);

        // The deselect button is only active while some group is selected.
        if (type == WheelButtonType.NONE)
        {
            deselectButton.interactable = false;
        }
        else
        {
            deselectButton.interactable = true;
        }

        var steeringWheelInUse = mediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        if (steeringWheelInUse == null)
        {
            return;
        }

        if (type == WheelButtonType.ROTARY) //and index
        {
            // When a rotary group is selected, the radio buttons show the mode of the first
            // selected rotary. This needs at least one selected selector.
            int index = wheelButtonSelectorHandler.SelectorButtonsSelected[0].buttonIndex;
            AbsoluteEncoderMode mode = steeringWheelInUse.InputHolder.GetAbsoluteEncoders()[index].mode;
            radioButtonRotaries.RadioButtonSelectWithIndex((byte)mode);
        }

        // Paddles are set as a pair, so the mode and bite point shown are read from paddle 0.
        if (type == WheelButtonType.PADDLE) //note this is a bilateral button
        {
            WheelPaddleMode mode = steeringWheelInUse.InputHolder.GetClutchPaddles()[0].Mode;
            radioButtonPaddles.RadioButtonSelectWithIndex((byte)mode);

            subPanelSelectorPaddleCalibration.SetPanelActive(mode);
            float bitePoint =
                NormalizationUtil.GetNormalizedValue(
                    steeringWheelInUse.InputHolder.GetClutchPaddles()[0]
                        .BitePoint);
            calibrationBarHandler.SetValue(bitePoint);
        }
    }

    //Set the wheelButtonSelectorHandler to activate setting the specific button color
//duplicate method so it can be changed from radio button
    private void SetWheelButtonColor(int index, Color color)
    {
        wheelButtonSelectorHandler.SetSelectorColor(index, color);
    }

    //Set the wheelButtonSelectorHandler to activate setting the specific button color
    private void SetSelectedWheelButtonsColor(Color color)
    {
        wheelButtonSelectorHandler.SetSelectorColorOnSelectedIndexes(color);
    }

    //Set the wheelButtonSelectorHandler to activate setting the specific button color
    private void SetColorsOnWheelButtons(List<Color> colors)
    {
        wheelButtonSelectorHandler.SetAllSelectorColorWithColorList(colors);
    }

    //Set the wheelButtonSelectorHandler to activate setting the specific button color
    private void SetColorOnAllWheelButtons(Color color)
    {
        wheelButtonSelectorHandler.SetAllSelectorsToOneColor(color);
    }

    public void OnDeselectButton()
    {
        wheelButtonSelectorHandler.SetAllSelectorsToState(false);
    }
    
    public void CheckClutchAvailability()
    {
        var connectedWheel = mediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        if (connectedWheel == null)
        {
            return;
        }

        var steeringWheelInputHolder = connectedWheel.InputHolder;
        var clutchPaddles = steeringWheelInputHolder.GetClutchPaddles();
        UpdateClutchPaddleUIState(clutchPaddles);

        for (int i = 0; i < clutchPaddles.Length; i++)
        {
            var clutchPaddle = clutchPaddles[i];
            SetClutchAvailability(clutchPaddle.ConnectionState == ANALOG_CONNECTION.CONNECTED, i);
        }
    }

    private void UpdateClutchPaddleUIState(ClutchPaddle[] clutchPaddles)
    {
        bool isLeftEnabled = false;
        bool isRightEnabled = false;
        var state = SteeringWheelClutchSetupVariations.None;
        // Reads paddles 0 and 1, so clutchPaddles must hold at least two items.
        if (clutchPaddles[0].ConnectionState == ANALOG_CONNECTION.CONNECTED)
        {
            isLeftEnabled = true;
        }
        if (clutchPaddles[1].ConnectionState == ANALOG_CONNECTION.CONNECTED)
        {
            isRightEnabled = true;
        }
        
        if (isRightEnabled && isLeftEnabled)
        {
            state = SteeringWheelClutchSetupVariations.Both;
        }
        else if (isRightEnabled)
        {
            state = SteeringWheelClutchSetupVariations.Right;
        }
        else if (isLeftEnabled)
        {
            state = SteeringWheelClutchSetupVariations.Left;
        }
        
        // Combine is only kept while both paddles are connected. If not, the Split radio button is
        // selected. The false argument appears to stop the change callback from firing.
        if (state != SteeringWheelClutchSetupVariations.Both && clutchPaddles[0].Mode == WheelPaddleMode.Combined)
        {
            //We update the clutch modes to the other allowed mode in case it didnt match the NORMAL mode
            //That would happen if we go from keyboard to real wheelbase.
            radioButtonPaddles.RadioButtonSelectWithIndex((int)WheelPaddleMode.Split, false);
        }

        paddleCalibrationGameObjectStates.SetActiveWithIdentifier(state);
    }

    /// <summary>
    /// Here the steering wheel should call to set clutches availability 
    /// </summary>
    /// <param name="availability"></param>
    /// <param name="index"></param>
    public void SetClutchAvailability(bool availability, int index)
    {
        // Availability is set on the paddle selector by index, so index follows the order of the
        // clutch paddles.
        wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector()
            .SetSelectorOfTypeActive(WheelButtonType.PADDLE, availability, index);
    }
}
