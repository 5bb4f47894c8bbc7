/*
 * Sets up one flag-light row in the UI. Each LED of the left selector group, then of the right
 * one, gets an LEDLightColor carrying a default colour chosen by UI position and a device index
 * taken from the override array. Init must run first to build the selectors, colours, title and
 * toggle subscription. Toggling the button updates enabled, the canvas group and the shadow, then
 * passes this handler to each registered toggle action.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using System;
using System.Collections.Generic;
using UnityEngine;

public class FlagLightSetupItemHandler : MonoBehaviour
{
    // LED SELECTORS
    [SerializeField]
    private LEDSelectorGroup ledSelectorGroupRight;
    [SerializeField]
    private LEDSelectorGroup ledSelectorGroupLeft;

    // TOGGLE
    [SerializeField]
    private ToggleButtonHandler toggleButtonHandler;

    // TEXTS
    [SerializeField]
    public FIA_Flags fiaFlag;
    [SerializeField]
    private TMPro.TextMeshProUGUI titleText;
    [SerializeField]
    private string titleTextStart;
    [SerializeField]
    private string titleTextEnd;
    [SerializeField]
    private UnityEngine.Localization.LocalizedString titleLocalized;
    public UnityEngine.Localization.LocalizedString TitleLocalized
    {
        get
        {
            return titleLocalized;
        }
        set
        {
            titleLocalized = value;
            UpdateLocalizedTitleText();
        }
    }

    // FLAGLIGHT colors & blink rate
    [SerializeField]
    private uint blinkRate;
    [SerializeField]
    private Color[] defaultFlagLightColors;
    /// <summary>
    /// Indexed by UI position across the left group and then the right group, so its length must be
    /// at least the total LED count.
    /// </summary>
    private int[] flagLightColorIndexOverrides = new int[] {0, 1 ,2 , 3 , 4, 5}; // default 0 to 5 for left to right.

    private List<LEDLightColor> flagLightColors = new List<LEDLightColor>();

    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private GameObject shadow;
    /// <summary>
    /// Mirrors the toggle button. When true, the canvas group is switched off and the shadow is
    /// shown.
    /// </summary>
    public bool enabled;

    // action to execute.
    private List<Action<FlagLightSetupItemHandler>> toggleActions = new List<Action<FlagLightSetupItemHandler>>();

    // INIT
    public void Init()
    {
        // Selectors are rebuilt before colours are bound to them. The colours are then pushed to
        // the selectors, which are made non-interactable.
        RebuildSelectors();
        RepopulateFlagLightColors();
        ApplyColorsOnFlagLightColors();
        SetLEDSelectorGroupsInteractableState(false);
        UpdateLocalizedTitleText();
        SubscribeToToggleButtonAction();
        UpdateCanvasGroupState(!enabled);
    }

    private void RebuildSelectors()
    {
        ledSelectorGroupLeft.RebuildSelectors();
        ledSelectorGroupRight.RebuildSelectors();
    }

    private void RepopulateFlagLightColors()
    {
        flagLightColors.Clear();
        // The index runs across both groups: with three LEDs each, the left group uses 0 to 2 and
        // the right group 3 to 5.
        int index = 0;
        foreach (LEDSelectorHandler ledSelector in ledSelectorGroupLeft.GetLEDSelectorHandlers())
        {
            AddNewFlagLightColor(ledSelector, flagLightColorIndexOverrides[index], index);
            index++;
        }
        foreach (LEDSelectorHandler ledSelector in ledSelectorGroupRight.GetLEDSelectorHandlers())
        {
            AddNewFlagLightColor(ledSelector, flagLightColorIndexOverrides[index], index);
            index++;
        }
    }

    private void AddNewFlagLightColor(LEDSelectorHandler selector, int indexOverride, int uiIndex)
    {
        LEDLightColor flagLight = new LEDLightColor();
        flagLight.SetLEDSelector(selector);
        // The colour follows the UI position, not the override, so changing the overrides changes
        // device indices but not colours.
        flagLight.Color = defaultFlagLightColors[uiIndex];
        flagLight.index = indexOverride;
        flagLightColors.Add(flagLight);
    }

    private void SetLEDSelectorGroupsInteractableState(bool state)
    {
        ledSelectorGroupLeft.SetGroupInteractableState(state);
        ledSelectorGroupRight.SetGroupInteractableState(state);
    }

    private void ApplyColorsOnFlagLightColors()
    {
        foreach(LEDLightColor flagLightColor in flagLightColors)
        {
           flagLightColor.ApplyColorToLEDSelector();
        }
    }

    private void UpdateLocalizedTitleText()
    {
        // The title is titleTextStart, then the localized string, then titleTextEnd.
        titleText.text = titleTextStart + titleLocalized.GetLocalizedString() + titleTextEnd;
    }

    private void SubscribeToToggleButtonAction()
    {
        // The enabled state and the canvas group are set once, before the registered actions run.
        toggleButtonHandler.AddToToggleButtonDelegate(delegate (bool toggleValue) {
            enabled = toggleValue;
            UpdateCanvasGroupState(!enabled);
            // Actions run in the order they were added, each receiving this handler.
            foreach (Action<FlagLightSetupItemHandler> toggleAction in toggleActions) {
                toggleAction(this);
            }
        });
    }

    public void AddToggleAction(Action<FlagLightSetupItemHandler> action)
    {
        toggleActions.Add(action);
    }

    public List<LEDLightColor> GetFlagLightColors()
    {
        // Returns the live list itself, which RepopulateFlagLightColors clears and refills.
        return flagLightColors;
    }

    public uint GetBlinkRate()
    {
        return blinkRate;
    }

    public void ChangeFlagLightColorIndexOverride(int[] overrides)
    {
        // Rebuilds every LEDLightColor with its default colour and the new indices, but does not
        // reapply colours to the selectors.
        flagLightColorIndexOverrides = overrides;
        RepopulateFlagLightColors();
    }

    public void UpdateCanvasGroupState(bool state)
    {
        // A true state enables the canvas group and hides the shadow.
        canvasGroup.enabled = state;
        shadow.SetActive(!state);
    }

    public void SetEnabledState(bool state, bool noUpdate = false)
    {
        toggleButtonHandler.SetButtonState(state, noUpdate);
        // With noUpdate set, enabled is assigned here directly. Otherwise enabled keeps whatever
        // value it holds after SetButtonState returns, and the canvas state below follows that
        // value.
        if (noUpdate)
        {
            enabled = state;
        }
        UpdateCanvasGroupState(!enabled);
    }
}
