/*
 * Drives the settings panel for a steering wheel's RPM shift lights. It loads the wheel's LED
 * control service state into a dropdown, sliders, toggles and LED colour selectors, writes each
 * user edit back to that service, and asks the master mediator to save the current profile. OnInit
 * must run first to build the UI and register every callback; after that, panel enable/disable and
 * new-wheel events from the master mediator reload settings and start or stop a preview coroutine.
 * The steeringWheel field is the shared state, and most handlers do nothing while it is null. The
 * preview coroutine sweeps a simulated RPM value up and down through the active limits and sends
 * it to the wheel so the configured lights can be seen animating.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using QuavaVex.MelteNo.Devices.Wheel;
using Assets.Race_Hub_Scripts.Services.SimData;
using UnityEngine.Serialization;
using System.Linq;
using System;
using System.Collections;


[System.Serializable]
public class MediatorSteeringWheelShiftLights
{
    /// <summary>
    /// Raw LED limit range; slider values on a 0..1 scale are converted to and from it through
    /// NormalizationUtil.
    /// </summary>
    private const float minValue = 0f;
    private const float maxValue = 100f;

    [SerializeField]
    private MediatorSteeringWheelMaster masterMediator;
    [SerializeField]
    private GameObject panelGameObject;
    [SerializeField]
    private DropDownMenuHandler dropdownMenu;
    [SerializeField]
    private LocalizedString[] dropDownItemNames;
    [SerializeField]
    private SliderHandler ledBrightnessSlider;
    [SerializeField]
    private LEDSelectorGroup ledSelectorGroup;
    [SerializeField]
    private LEDSelectorGroup ledSelectorGroupRPM;
    [FormerlySerializedAs("gameRPMToggle")]
    [SerializeField]
    private ToggleButtonHandler manualRpmSetupToggle;
    [SerializeField]
    private ToggleButtonHandler flashAllLightsToggle;
    [SerializeField]
    private SliderGroupHandler revLightSliderGroup;
    [SerializeField]
    private SliderHandler blinkValueSliderHandler;
    [SerializeField]
    private Button deselectAllButton;
    [SerializeField]
    private Button linearizeButton;
    [SerializeField]
    private Button exponentialButton;
    [SerializeField]
    private Button exponentialInverseButton;
    [SerializeField]
    private CanvasGroup[] canvasGroupSliderHolders;
    [SerializeField]
    private CanvasGroup canvasGroupBlinkSlider;
    [SerializeField]
    private LedLightColorHandler ledLightColorHandler;
    [SerializeField]
    private List<Color> defaultGroupColors;
    [SerializeField]
    private Color blinkColor;
    /// <summary>
    /// Normalized blink limit last accepted by HandleBlinkValueSliderChanged, rounded to two
    /// decimals; SetRpmLedValues and AutoRpm read it as the current blink limit, and new slider
    /// values are compared against it to detect a change.
    /// </summary>
    private float blinkLimitValidatedLast = 0;

    [SerializeField]
    private float exponentialGamma = 2.0f;
    [SerializeField]
    private float exponentialInverseGamma = 1.5f;
    [SerializeField]
    private float brightnessMinFactor = 0.3f;
    [SerializeField]
    private float blinkLimitOffset = 1.0f;
    /// <summary>
    /// Handle of the running AutoRpm coroutine, kept so OnPanelDisable can stop it.
    /// </summary>
    private Coroutine autoRpmRoutine;
    /// <summary>
    /// Set while an AutoRpm loop is alive; a second AutoRpm started in the meantime exits at once.
    /// </summary>
    private bool autoRpmRunning = false;
    /// <summary>
    /// When false, AutoRpm stays in its idle branch and only sends a single zero after having run.
    /// </summary>
    [SerializeField]
    private bool runAutoRpm = false;
    /// <summary>
    /// Seconds for the preview sweep to cross from the lowest to the highest active limit; AutoRpm
    /// derives its per-frame step from it.
    /// </summary>
    [SerializeField]
    private float rpmCycleTimeSec = .01f;
    [SerializeField]
    private float waitTimeWhileBlinking = 1f;
    [SerializeField]
    private float waitTimeAtMax = 1f;
    [SerializeField]
    private float waitTimeAtMin = 1f;
    /// <summary>
    /// Recomputed every running frame by AutoRpm; serialized only so the current step can be seen
    /// in the inspector.
    /// </summary>
    [SerializeField]
    private float rpmDeltaCalculated = 0f;
    /// <summary>
    /// Set by ResetAutoRpm; the next running AutoRpm frame restarts the sweep from zero and then
    /// clears it.
    /// </summary>
    [SerializeField]
    private bool autoRpmReset = false;
    /// <summary>
    /// True between a palette colour being applied and the next selector click or selection check;
    /// OnLEDSelectorClick uses it to narrow the selection.
    /// </summary>
    [SerializeField]
    private bool newColorSelected = false;

    private RenroTorSteeringWheel steeringWheel;

    /// <summary>
    /// The dropdown and selectors are built before any callbacks are registered, and the RPM
    /// selector group is added to the colour handler before its colours are read.
    /// </summary>
    public void OnInit()
    {
        BuildDropDownMenu();
        SetupLedSelectorGroups();
        SubscribeToDropdownMenuActions();
        SubscribeToSliderActions();
        ledLightColorHandler.AddLEDSelectorGroup(ledSelectorGroupRPM);
        ledLightColorHandler.GetLEDLightColors();
        SubscribeToLedSelectorGroupActions();
        SubscribeToToggleButtonHandlerActions();
        SubscribeToRevSliderGroup();

        masterMediator.AddNewSteeringWheelAction(OnNewSteeringWheel);
        masterMediator.AddPanelEnableAction(OnPanelEnable);
        masterMediator.AddPanelDisableAction(OnPanelDisable);
        deselectAllButton.onClick.AddListener(OnDeselectButtonPress);
        linearizeButton.onClick.AddListener(OnLinearizeButtonPress);
        exponentialButton.onClick.AddListener(OnExponentialButtonPress);
        exponentialInverseButton.onClick.AddListener(OnExponentialInverseButtonPress);
    }

    /// <summary>
    /// Coroutines run on the master mediator because this plain serializable class cannot start
    /// them itself.
    /// </summary>
    private void OnPanelEnable()
    {
        GetSavedSettings();
        autoRpmRoutine = masterMediator.StartCoroutine(AutoRpm());
        CheckDeselectButtonState();
    }

    /// <summary>
    /// Stops the preview and clears the running flag so the next OnPanelEnable can start a fresh
    /// loop.
    /// </summary>
    private void OnPanelDisable()
    {
        if (autoRpmRoutine != null)
        {
            if (masterMediator != null)
            {
                masterMediator.StopCoroutine(autoRpmRoutine);
            }
            autoRpmRunning = false;
            
        }
    }

    /// <summary>
    /// Refreshes the wheel reference from the master; settings are reloaded only when a wheel is
    /// present.
    /// </summary>
    private void OnNewSteeringWheel()
    {
        CheckForSteeringWheelInMaster();

        if (steeringWheel == null)
        {
            return;
        }

        GetSavedSettings();
    }

    private void CheckForSteeringWheelInMaster()
    {
        steeringWheel = masterMediator.GetCurrentRenroTorSteeringWheel();
    }


    // Get the saved settings from the wheel and update UI elements accordingly
    private void GetSavedSettings()
    {
        // Get saved RPM Values
        var rpmLeds = (SteeringWheelRpmLed[])steeringWheel.ledControlService.GetRpmLedGroup().Leds; 
        // Active limits are captured before the dropdown ruleset is applied to the slider group.
        var rpmActiveValues = rpmLeds.Select(led => led.RpmActiveLimit).ToArray();

        // Get the saved setup
        dropdownMenu.SelectDropDownMenuItem((int)steeringWheel.ledControlService.ShiftLightDropdownSetting, true);
        // The index is read back from the dropdown and checked against the enum; an undefined
        // value returns before any slider, colour or toggle is touched.
        ShiftLightDropdownSettings selectedRuleset = (ShiftLightDropdownSettings)dropdownMenu.GetSelectedIndex();
        if (!Enum.IsDefined(typeof(ShiftLightDropdownSettings), selectedRuleset)) 
        {
            Debug.LogWarning("Tried to set an invalid ShiftLightDropdownSetting, returning");
            return;
        }
        // The ruleset is applied before the values are written, so the values land on the group as
        // the ruleset configures it.
        SelectSliderGroupRuleset(selectedRuleset);

        // Normalize RPM Values
        for (int i = 0; i < rpmActiveValues.Length; i++)
        {
            // Stored limits are raw values and are converted to the 0..1 slider scale.
            rpmActiveValues[i] = NormalizationUtil.GetNormalizedValue(rpmActiveValues[i], minValue, maxValue);
        }
        revLightSliderGroup.SetSliderValues(rpmActiveValues, true, true);

        // Get saved LED Values
        Color[] ledColors = rpmLeds.Select(led => led.ActiveColor.color).ToArray();

        // Brightness is restored only from the alpha of the first RPM LED, the same alpha
        // OnRpmLedColorChanged writes, so the group needs at least one LED here.
        ledBrightnessSlider.SetSliderValue(rpmLeds[0].ActiveColor.color.a, true, false);

        for (int i = 0; i < ledColors.Length; i++)
        {
            // Stored colours carry the brightness scaling, so they are converted back to
            // full-value display colours before being shown in the selectors.
            ledColors[i] = ColorUnityColorToLEDConversionUtil.GetUncompensatedLedColorWithFullValue(ledColors[i]);
            ledSelectorGroupRPM.SetLEDSelectorColorWithIndex(ledColors[i], i, true);
        }

        // Get saved Toggle Values
        manualRpmSetupToggle.SetButtonState(steeringWheel.ledControlService.ProfileOverridesSimControl, true);
        bool flashLightsEnabled = steeringWheel.ledControlService.IsRpmBlinkEnabled();
        flashAllLightsToggle.SetButtonState(flashLightsEnabled, true);
        // Slider-holder canvas groups are enabled only while the profile does not override sim
        // control.
        SetCanvasGroupsEnabledState(!steeringWheel.ledControlService.ProfileOverridesSimControl);


        // Highest normalized active limit; the blink limit is kept at or above it.
        float maxActiveVal = rpmActiveValues.Max();
        if (flashLightsEnabled)
        {
            // The comparison is done in raw units. For example, a stored blink limit of 80 against
            // a highest active limit of raw 90 becomes 81 with the default offset of 1, and it is
            // then clamped to 0..100.
            float blinkLimit = rpmLeds[0].RpmBlinkLimit;
            if (blinkLimit < NormalizationUtil.GetRawValue(maxActiveVal, minValue, maxValue))
            {
                // Apply the default offset here
                blinkLimit = blinkLimit + blinkLimitOffset;
                blinkLimit = Mathf.Clamp(blinkLimit, minValue, maxValue);
            }

            float blinkLimitNormalized = NormalizationUtil.GetNormalizedValue(blinkLimit, minValue, maxValue);
            blinkValueSliderHandler.SetSliderValue(blinkLimitNormalized, false, true);
            // Cached so later slider drags and LED writes compare against this value.
            blinkLimitValidatedLast = blinkLimitNormalized;
        } else 
        {
            // With flashing off, the slider is placed one offset step above the highest limit. For
            // example, 0.9 + 1/100 gives 0.91, and 0.995 gives 1.005, which is clamped to 1.
            float blinkLimitNormalized = Mathf.Clamp(maxActiveVal + (blinkLimitOffset/maxValue) , 0, 1);
            blinkValueSliderHandler.SetSliderValue(blinkLimitNormalized, false, true);
            blinkLimitValidatedLast = blinkLimitNormalized;
        }

        CheckBlinkSliderActiveState();
    }


    
    
    // Event subscriptions

    private void SubscribeToDropdownMenuActions()
    {
        dropdownMenu.AddDropdownActionSelected(OnDropDownItemSelected);
    }

    private void SubscribeToSliderActions()
    {
        // Brightness and blink sliders both apply changes while dragging and also save on drag
        // end; each handler returns the text the slider shows.
        ledBrightnessSlider.AddToSliderDelegateDragEnd(OnBrightnessSliderDragEnd);
        ledBrightnessSlider.AddToSliderDelegate(OnBrightnessSliderDrag);
        blinkValueSliderHandler.AddToSliderDelegate(OnBlinkValueSliderChanged);
        blinkValueSliderHandler.AddToSliderDelegateDragEnd(OnBlinkValueSliderDragEnd);
    }

    private void SubscribeToLedSelectorGroupActions()
    {
        ledSelectorGroup.AddSelectorActionToGroup(OnColorPicked);
        // Clicks on the RPM selectors pass only the index on; the colour argument is ignored.
        ledSelectorGroupRPM.AddSelectorActionToGroup((color, index) =>
        {
            OnLEDSelectorClick(index);
        });
        // Per-LED colour changes reported by the colour handler are written to the wheel by
        // OnRpmLedColorChanged.
        ledLightColorHandler.AddLEDLightColorChangeAction(OnRpmLedColorChanged);
        
    }

    private void SubscribeToToggleButtonHandlerActions()
    {
        manualRpmSetupToggle.AddToToggleButtonDelegate((value) =>
        {
            OnManualRpmSetupToggle(value);
        });
        flashAllLightsToggle.AddToToggleButtonDelegate((value) =>
        {
            OnFlashAllLightsToggle(value);
        });
    }

    private void SubscribeToRevSliderGroup()
    {
        revLightSliderGroup.AddSliderDragEndAction(OnSliderGroupDragEnd);
        // Dragging only writes LED limits; saving happens on drag end through
        // OnSliderGroupDragEnd.
        revLightSliderGroup.AddSliderDragAction(SetRpmLedValues);
    }

    /// <summary>
    /// The palette group gets the default colours, while the RPM group starts clear until
    /// GetSavedSettings fills it from the wheel.
    /// </summary>
    private void SetupLedSelectorGroups()
    {
        ledSelectorGroup.RebuildSelectors();
        ledSelectorGroup.SetMultipleLEDSelectorColorsWithColorList(defaultGroupColors);

        ledSelectorGroupRPM.RebuildSelectors();
        ledSelectorGroupRPM.SetColorOnAllLEDSelectors(Color.clear);
    }

    private void OnSliderGroupDragEnd(float value, int index)
    {
        SetRpmLedValues(value, index);

        SaveToCurrentProfile();
    }

    private void SetRpmLedValues(float value, int index)
    {
        if (steeringWheel == null) { return; }

        float rawValue = NormalizationUtil.GetRawValue(value, minValue, maxValue, true);
        // When flashing is off, 255 is sent, the same value OnFlashAllLightsToggle writes when
        // flashing is turned off.
        float rawBlinkLimit = 255;
        if (flashAllLightsToggle.GetButtonState()) 
        {
            rawBlinkLimit = NormalizationUtil.GetRawValue(blinkLimitValidatedLast, minValue, maxValue, true);
        }

        steeringWheel.ledControlService.SetRpmLedValues(index, rawValue, rawBlinkLimit);
        // Dragging the highest slider past the blink slider pushes the blink limit up with it. For
        // example, with blink at 0.8 and the highest slider dragged to 0.85, validation lifts the
        // blink limit to 0.85 and corrects the slider.
        if (index == revLightSliderGroup.GetSliderWithHighestValueIndex() && value > blinkValueSliderHandler.sliderValue)
        {
            HandleBlinkValueSliderChanged(blinkValueSliderHandler.sliderValue, value, false);
        }
    }


    // Add a number of sliders to the slider group based on the selected ruleset
    private void OnDropDownItemSelected(int index)
    {
        // The dropdown index is cast directly to the enum, so items must stay in enum order;
        // IsDefined rejects indices outside it.
        ShiftLightDropdownSettings selectedRuleset = (ShiftLightDropdownSettings)index;
        if (!Enum.IsDefined(typeof(ShiftLightDropdownSettings), selectedRuleset)) 
        {
            Debug.LogWarning("Tried to set an invalid ShiftLightDropdownSetting, returning");
            return;
        }

        SelectSliderGroupRuleset(selectedRuleset);

        // The slider group changes even with no wheel; the service setting, preview restart and
        // save happen only with one.
        if (steeringWheel != null)
        {
            steeringWheel.ledControlService.ShiftLightDropdownSetting = selectedRuleset;

            ResetAutoRpm();
            SaveToCurrentProfile();
        }
    }
    private string OnBrightnessSliderDragEnd(float value)
    {
        // Drag end applies the brightness and also saves it.
        OnSliderBrightnessChanged();
        SaveToCurrentProfile();
        return GetBrightnessSliderHumanFriendlyString(value);
    }

    private string OnBrightnessSliderDrag(float value)
    {
        OnSliderBrightnessChanged();
        return GetBrightnessSliderHumanFriendlyString(value);
    }

    private string GetBrightnessSliderHumanFriendlyString(float value)
    {
        return "";
    }

    /// <summary>
    /// Rescales both the active and blink colours of every RPM LED from the slider value, with
    /// brightnessMinFactor passed as the lower factor. In sim-controlled mode the current control
    /// mode is reapplied for the profile; in manual mode the LEDs are sent directly through the
    /// communication service.
    /// </summary>
    private void OnSliderBrightnessChanged()
    {
        if (steeringWheel == null) { return; }

        var currentLeds = (SteeringWheelRpmLed[])steeringWheel.ledControlService.GetRpmLedGroup().Leds;

        for (int i = 0; i < currentLeds.Length; i++)
        {
            var led = currentLeds[i];
            led.ActiveColor.color = MediatorSteeringWheelMaster.ApplyBrightnessFactorToSavedColor(led.ActiveColor.color, ledBrightnessSlider.sliderValue, brightnessMinFactor);
            led.BlinkActiveColor.color = MediatorSteeringWheelMaster.ApplyBrightnessFactorToSavedColor(led.BlinkActiveColor.color, ledBrightnessSlider.sliderValue, brightnessMinFactor);
        }

        if (!manualRpmSetupToggle.GetButtonState())
        {
            steeringWheel.ledControlService.SetRpmLedControlMode(steeringWheel.ledControlService.RpmLedControlMode, steeringWheel.currentProfileGuid);
        } else
        {
            steeringWheel.communicationService.SetRpmLedsWithAction(currentLeds, true);
        }
    }

    private string OnBlinkValueSliderChanged(float value)
    {
        // Live drags are validated against the current highest rev slider; the returned string is
        // the raw blink value shown on the slider.
        return HandleBlinkValueSliderChanged(value, revLightSliderGroup.GetHighestSliderValue());
    }

    private string OnBlinkValueSliderDragEnd(float value)
    {
        var returnString = HandleBlinkValueSliderChanged(value, revLightSliderGroup.GetHighestSliderValue());
        SaveToCurrentProfile();
        return returnString;
    }

    /// <summary>
    /// Applies the picked palette colour to every selected RPM selector, and flags it so the next
    /// click on a selected LED narrows the selection.
    /// </summary>
    private void OnColorPicked(Color color, int index)
    {
        ledSelectorGroupRPM.SetColorOnSelectedLEDSelectors(color);
        newColorSelected = true;
    }

    /// <summary>
    /// If a colour was just applied and the clicked selector is selected, every other selector is
    /// deselected, leaving only that one ready for the next colour.
    /// </summary>
    public void OnLEDSelectorClick(int index)
    {
        List<LEDSelectorHandler> allLedSelectors = ledSelectorGroupRPM.GetLEDSelectorHandlers();

        // Trying to deselect group
        if (newColorSelected && allLedSelectors[index].Selected)
        {
            for (int i = 0; i < allLedSelectors.Count; i++)
            {
                if (i != index)
                {
                    allLedSelectors[i].Selected = false;
                }
            }
        }

        CheckDeselectButtonState();
    }

    /// <summary>
    /// Enables Deselect All only while at least one selector is selected. It also clears
    /// newColorSelected, so the narrowing in OnLEDSelectorClick applies only to the first click
    /// after a colour pick.
    /// </summary>
    private void CheckDeselectButtonState()
    {
        bool anySelected = false;
        foreach (LEDSelectorHandler selectorHandler in ledSelectorGroupRPM.GetLEDSelectorHandlers())
        {
            if (selectorHandler.Selected)
            {
                anySelected = true;
            }
        }
        newColorSelected = false;
        deselectAllButton.interactable = anySelected;
    }


    private void OnRpmLedColorChanged(Color color, int index)
    {
        if (steeringWheel == null) { return; }

        // The colour is converted to LED space and brightness-scaled, and its alpha is set to the
        // slider value so GetSavedSettings can restore brightness from it. The same colour is
        // written as both the active and the blink colour.
        Color ledColor = ColorUnityColorToLEDConversionUtil.GetLEDColor(color);
        ledColor = MediatorSteeringWheelMaster.ApplyBrightnessFactorToColor(ledColor, ledBrightnessSlider.sliderValue, brightnessMinFactor);
        ledColor.a = ledBrightnessSlider.sliderValue;

        steeringWheel.ledControlService.SetRpmLedColor(index, ledColor, ledColor);
        SaveToCurrentProfile();

        Debug.Log("Color changed on REV LED with index " + index + ". Color is: " + color);
    }

    private void OnManualRpmSetupToggle(bool state)
    {
        if (steeringWheel == null) { return; }

        // True means the profile's manual setup overrides sim control; the slider-holder canvas
        // groups are enabled only while it is false.
        steeringWheel.ledControlService.ProfileOverridesSimControl = state;
        
        SetCanvasGroupsEnabledState(!state);
        ResetAutoRpm();
        SaveToCurrentProfile();
    }

    private void OnFlashAllLightsToggle(bool state)
    {
        if (steeringWheel == null) { return; }

        // Turning flashing on forces a write of the current validated blink limit even if it has
        // not changed; turning it off writes 255 to every blink limit.
        if (state)
        {
            HandleBlinkValueSliderChanged(blinkValueSliderHandler.sliderValue, revLightSliderGroup.GetHighestSliderValue(), true);
        }
        else
        {
            steeringWheel.ledControlService.SetRpmBlinkLimits(255);
        }

        CheckBlinkSliderActiveState();
        ResetAutoRpm();
        SaveToCurrentProfile();
    }

    // Checks if a blink value is valid and acts accordingly
    // If the value exceeds 1 it is clamped to 1
    // If the value is lower than the maxActiveValue it is raised to equal the maxActiveValue
    private float ValidateBlinkLimitIsNotLowerThanMax(float blinkValue, float maxActiveValue)
    {
        if (blinkValue < maxActiveValue)
        {
            blinkValue = maxActiveValue;
        }

        if (blinkValue > 1)
        {
            blinkValue = 1;
        }

        return blinkValue;
    }

    private void SetBlinkLimits(float value)
    {
        float rawValue = NormalizationUtil.GetRawValue(value, minValue, maxValue, true);

        // Does nothing when no wheel is connected.
        steeringWheel?.ledControlService.SetRpmBlinkLimits(rawValue);
    }


    // Checks a value on the blink slider, updates all UI elements and settings accordingly
    // Returns a string that needs to be set to the blink slider handler
    private string HandleBlinkValueSliderChanged(float blinkValue, float maxActiveValue, bool forceUpdate = false)
    {
        // The value is validated first, then rounded to two decimals before being compared with
        // the cache. For example, blink 0.80 against maximum 0.857 gives a bound of 0.857 and a
        // cached 0.86.
        float boundValue = ValidateBlinkLimitIsNotLowerThanMax(blinkValue, maxActiveValue);

        bool valueChanged = false;
        float boundValueRounded = MathF.Round(boundValue, 2);

        if (Math.Abs(boundValueRounded - blinkLimitValidatedLast) > 0.001f) // If the blink value changed
        {
            valueChanged = true;
            blinkLimitValidatedLast = boundValueRounded;
        }

        // The slider is moved only when validation changed the input by more than 0.001, and it
        // receives the unrounded bound.
        if (Math.Abs(boundValue - blinkValue) > 0.001) { // If we need to correct the blink value
            blinkValueSliderHandler.SetSliderValue(boundValue, false, true);
        }

        // The wheel is written only while flashing is on, and only when the rounded value changed
        // or forceUpdate is set.
        if (flashAllLightsToggle.GetButtonState() && (valueChanged | forceUpdate))
        {
            SetBlinkLimits(blinkLimitValidatedLast);
        }

        // The label always reflects the cached value, even when this call changed nothing.
        return NormalizationUtil.GetRawValue(blinkLimitValidatedLast, minValue, maxValue, true).ToString("0");
    }

    private void OnDeselectButtonPress()
    {
        ledSelectorGroupRPM.DeselectAllSelectors();
        CheckDeselectButtonState();
    }

    private void OnLinearizeButtonPress()
    {
        // The linear and both exponential presets rewrite every rev slider in one step, using the
        // gammas set in the inspector, and then save.
        revLightSliderGroup.SetSliderValuesLinear();
        SaveToCurrentProfile();
    }

    private void OnExponentialButtonPress()
    {
        revLightSliderGroup.SetSliderValuesExponential(exponentialGamma);
        SaveToCurrentProfile();
    }

    private void OnExponentialInverseButtonPress()
    {
        revLightSliderGroup.SetSliderValuesExponentialInverse(exponentialInverseGamma);
        SaveToCurrentProfile();
    }

    /// <summary>
    /// Also refreshes the blink slider, whose canvas group follows the same manual-toggle rule.
    /// </summary>
    private void SetCanvasGroupsEnabledState(bool state)
    {
        foreach (var canvasGroup in canvasGroupSliderHolders)
        {
            canvasGroup.enabled = state;
        }

        CheckBlinkSliderActiveState();
    }

    // Builds the dropdown menu with LocalizedString names
    private void BuildDropDownMenu()
    {
        // Items are rebuilt in array order so each dropdown index matches the enum value
        // OnDropDownItemSelected casts it to; localized names are resolved once here.
        dropdownMenu.DestroyAllDropDownMenuItems();

        foreach (var item in dropDownItemNames)
        {
            dropdownMenu.AddDropDownMenuItem(item.GetLocalizedString(), false, false, false);
        }

        dropdownMenu.SelectDropDownMenuItem(0, false);
    }

    // Selects a slider group setup from a selection of predefined group setups
    public void SelectSliderGroupRuleset(ShiftLightDropdownSettings setting)
    {
        // Swapping the ruleset on the slider group is what changes the slider layout for each
        // shift-light setting.
        var ruleset = SliderGroupRuleset.GetRulesetFromShiftLightSetting(setting);
        revLightSliderGroup.SetNewRuleset(ruleset, true);
    }
    

    private void CheckBlinkSliderActiveState()
    {
        // The blink slider is shown only while flashing is on; its canvas group is enabled only
        // while manual setup is off.
        canvasGroupBlinkSlider.enabled = !manualRpmSetupToggle.GetButtonState();
        canvasGroupBlinkSlider.gameObject.SetActive(flashAllLightsToggle.GetButtonState());
    }

    // Methods for saving the profile


    private void SaveToCurrentProfile()
    {
        if (steeringWheel == null) { return; }

        // Saving is delegated to the master for the wheel's current profile GUID; without a wheel
        // nothing is saved.
        masterMediator.StartSaveRoutine(steeringWheel.currentProfileGuid);
    }


    private void ResetAutoRpm()
    {
        // Makes AutoRpm restart its sweep from zero on its next running frame, and sends an RPM of
        // 0 to the wheel right away.
        autoRpmReset = true;

        if (steeringWheel != null) 
        {
            steeringWheel.communicationService.SendRPMData(0, false);
        }
        
    }

    /// <summary>
    /// Runs one frame per loop as a small state machine. rpmVal climbs by the step, pauses once at
    /// the highest active limit and, with blinking enabled, jumps to the blink limit, pauses again,
    /// then drops back above the maximum. It then descends, pauses below the minimum, and climbs
    /// again. Each value is sent to the wheel as a percentage.
    /// </summary>
    private IEnumerator AutoRpm()
    {
        if (autoRpmRunning)
        {
            yield break;
        }
        autoRpmRunning = true;
        // These starting values are replaced on the first running frame, because
        // wasRunningLastFrame starts false.
        int minIndex = revLightSliderGroup.GetSliderWithLowestValueIndex();
        List<float> rpmVals = revLightSliderGroup.GetSliderValuesAsList();
        float rpmVal = rpmVals[minIndex] - 0.01f;
        float rpmDelta = 0;
        bool wasBlinking = false;
        bool waitedForMax = false;
        bool waitedForMin = false;
        bool wasRunningLastFrame = false;

        while (true) // Only run when the panel exists & is active
        {
            // Idle branch: while the mediator disallows this panel's routine or runAutoRpm is off,
            // a single zero is sent after the sweep had been running.
            if (!masterMediator.SubPanelLedRoutineAllowedToRun(panelGameObject) || !runAutoRpm)
            {
                // Fire a Zero, then stop firing
                // Last check stops the RPM running on the Simhub menus and when the app itself isn't focused
                if (wasRunningLastFrame && !masterMediator.SaveRoutineRunning || ((!Application.isFocused && GlobalData.SimRunning == Sim_ID.None) & wasRunningLastFrame))
                {
                    // The wheel may have been unplugged since the last frame.
                    steeringWheel?.communicationService.SendRPMData(0, true);
                    wasRunningLastFrame = false;
                }
                yield return new WaitForEndOfFrame();
            }
            else
            {
                // A missing wheel ends the coroutine instead of idling.
                if (steeringWheel == null)
                {
                    yield break;
                }

                // Indices come from the slider group and are used into whichever limit list is
                // chosen below.
                var maxIndex = revLightSliderGroup.GetSliderWithHighestValueIndex();
                var minIndex2 = revLightSliderGroup.GetSliderWithLowestValueIndex();
                float blinkLimitNorm;
                List<float> rpmListNorm;
                if (steeringWheel.ledControlService.ProfileOverridesSimControl) {
                    rpmListNorm = revLightSliderGroup.GetSliderValuesAsList();
                    blinkLimitNorm = blinkLimitValidatedLast;
                } else {
                    // In sim-controlled mode, limits come from the service's auto-control LED
                    // group. The blink limit is taken from its last LED, and a raw value above
                    // 100, such as 255, is treated as 1.
                    var rpmLedsFromSimControlService = (SteeringWheelRpmLed[])steeringWheel.ledControlService.GetRpmLedGroupAutoControl().Leds;
                    rpmListNorm = rpmLedsFromSimControlService.Select(x => NormalizationUtil.GetNormalizedValue(x.RpmActiveLimit, minValue, maxValue)).ToList();
                    float blinkLimitRaw = rpmLedsFromSimControlService[rpmLedsFromSimControlService.Length - 1].RpmBlinkLimit;
                    if (blinkLimitRaw > maxValue) { blinkLimitNorm = 1; } else { blinkLimitNorm = NormalizationUtil.GetNormalizedValue(blinkLimitRaw, minValue, maxValue); }
                }
                
                float rpmActiveMax = rpmListNorm[maxIndex];
                float rpmActiveMin = rpmListNorm[minIndex2];

                // Deriving how much to change rpmval by each update from cycle time (proportion of the differece between active hi and lo divided by cycleTimeSec)
                rpmDeltaCalculated = (((rpmActiveMax - rpmActiveMin) / rpmCycleTimeSec) * Time.deltaTime); 
                // For example, a maximum of 0.9, a minimum of 0.3, a cycle of 0.01 s and a 0.016 s
                // frame give 0.96. The lower bound is 0.01 divided by the LED count, so 10 LEDs
                // allow a step as small as 0.001.
                rpmDeltaCalculated = Mathf.Clamp(rpmDeltaCalculated, 0.01f / rpmListNorm.Count, 1);

                if (!wasRunningLastFrame || autoRpmReset) // Needed so don't start in the middle of an animation
                {
                    rpmVal = 0;
                    rpmDelta = rpmDeltaCalculated;
                    wasBlinking = false;
                    waitedForMax = false;
                    waitedForMin = false;
                }

                rpmVal += rpmDelta;
                // Return rpmVal to within limits after we've set it (must not !=== as it can exceed)
                rpmVal = Math.Clamp(rpmVal, rpmActiveMin - rpmDeltaCalculated, blinkLimitNorm);

                // With blinking off, the sweep turns around at the highest active limit.
                if (!steeringWheel.ledControlService.IsRpmBlinkEnabled() && rpmVal >= rpmActiveMax) // Blinking off, about to exceed max active val
                {
                    rpmVal = rpmActiveMax;
                    rpmDelta = -rpmDeltaCalculated;
                }

                // With blinking on, once the pause at the maximum is done, the next frame jumps
                // straight to the blink limit.
                if (waitedForMax && !wasBlinking && steeringWheel.ledControlService.IsRpmBlinkEnabled()) // If blinking on, and after we've waited at max, move it up to blinking
                {
                    rpmVal = blinkLimitNorm;
                }

                steeringWheel.communicationService.SendRPMData(ConverterUtil.ToUshortWithPercent(rpmVal, false, false), true);

                // Pauses once per cycle at the maximum; with blinking off, the direction is
                // reversed first so the sweep descends afterwards.
                if ((rpmVal >= rpmActiveMax) && !wasBlinking && !waitedForMax) // Reach active max - should wait, but other lights would blink in the meantime!
                {
                    // Move back down, without blinking, but so that any blinked off lights continue to blink
                    if (!steeringWheel.ledControlService.IsRpmBlinkEnabled())
                    {
                        rpmDelta = -rpmDeltaCalculated;
                    }
                    yield return new WaitForSeconds(waitTimeAtMax);
                    waitedForMax = true;
                    waitedForMin = false;
                }

                // After the blink pause, rpmVal is set one step above the maximum and moves
                // downward with wasBlinking set, so neither the maximum nor the blink branch fires
                // again until the minimum pause resets them.
                if ((rpmVal >= blinkLimitNorm) && steeringWheel.ledControlService.IsRpmBlinkEnabled() && (!wasBlinking)) // Controls blinking, not selecting lights manually
                {
                    rpmDelta = -rpmDeltaCalculated;
                    yield return new WaitForSeconds(waitTimeWhileBlinking);
                    rpmVal = rpmActiveMax + rpmDeltaCalculated;
                    wasBlinking = true;
                }

                // Pauses below the minimum, then clears the phase flags so the next climb repeats
                // the maximum and blink stages.
                if ((rpmVal < rpmActiveMin) & !waitedForMin)
                {
                    rpmDelta = rpmDeltaCalculated;
                    yield return new WaitForSeconds(waitTimeAtMin);
                    wasBlinking = false;
                    waitedForMax = false;
                    waitedForMin = true;
                }

                // Marks the sweep as running so the idle branch knows to send a zero, and consumes
                // any pending reset.
                wasRunningLastFrame = true;
                autoRpmReset = false;

                yield return new WaitForEndOfFrame();
            }

        }


    }

}
