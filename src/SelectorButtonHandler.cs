using System;
using System.Collections.Generic;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One selectable part on the wheel graphic. buttonIndex is the part's input index within its
/// type (button, encoder, switch or paddle number), buttonLEDIndex the index of its LED or LED
/// group. Its indicators follow the wheel's live input.
/// </summary>
public class SelectorButtonHandler : MonoBehaviour
{
    public WheelButtonType selectorType;
    public int buttonIndex;
    public int buttonLEDIndex;

    [SerializeField] private Button button;
    [SerializeField] private Image buttonColorImage;
    [SerializeField] private GameObject selectedGraphics;
    [SerializeField] private WheelButtonSelectorIndicatorGroup<SelectorIndicatorIdentifierInput> indicatorGroup;

    private bool selected = false;
    private bool selectorActive = true;

    /// <summary>
    /// Actions run in the order they were added, and none are ever removed.
    /// </summary>
    private List<Action<SelectorButtonHandler>> selectorClickActions = new List<Action<SelectorButtonHandler>>();

    public bool Selected
    {
        get
        {
            return selected;
        }
        // The graphics are updated even when the value does not change. selectedGraphics must be
        // assigned.
        set
        {
            selected = value;
            selectedGraphics.SetActive(selected);
        }
    }

    public bool SelectorActive
    {
        get
        {
            return selectorActive;
        }
    }

    private void Awake()
    {
        // The listener is added once; button must be assigned before Awake runs.
        button.onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        ActionUtil.RunActionListWithT(selectorClickActions, this);
    }

    public void AddSelectorClickAction(Action<SelectorButtonHandler> action)
    {
        selectorClickActions.Add(action);
    }

    public void SetButtonColor(Color color)
    {
        buttonColorImage.color = color;
    }

    /// <summary>
    /// An inactive selector (for example a clutch paddle that is not connected) cannot be clicked.
    /// </summary>
    public void SetSelectorActive(bool active)
    {
        selectorActive = active;
        // A non-interactable Unity Button ignores clicks, so OnClick never runs while the selector
        // is inactive.
        button.interactable = active;
    }

    /// <summary>
    /// Rocker switches take two buttons from buttonIndex on (up, then down). Inputs the holder
    /// does not have leave the indicators as they are.
    /// </summary>
    public void UpdateIndicators(SteeringWheelInputHolder inputHolder)
    {
        // Selector types without a case here leave the indicators unchanged.
        switch (selectorType)
        {
            case WheelButtonType.BUTTON:
            // A paddle button reads the same button array as a plain button, with buttonIndex as
            // its index there.
            case WheelButtonType.PADDLEBUTTON:
                var buttons = inputHolder.GetButtons();
                if (buttonIndex < buttons.Length)
                {
                    indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.BUTTON, buttons[buttonIndex]);
                }
                break;
            case WheelButtonType.ROCKERSWITCH:
                var switchButtons = inputHolder.GetButtons();
                // Both buttons must exist. With 10 buttons, the highest usable buttonIndex is 8.
                if (buttonIndex + 1 < switchButtons.Length)
                {
                    indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.UP, switchButtons[buttonIndex]);
                    indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.DOWN, switchButtons[buttonIndex + 1]);
                }
                break;
            case WheelButtonType.ROTARY:
                var absoluteEncoders = inputHolder.GetAbsoluteEncoders();
                if (buttonIndex < absoluteEncoders.Length)
                {
                    var encoder = absoluteEncoders[buttonIndex];
                    // This needs POSITION0 to POSITION11 to be consecutive enum values.
                    // encoder.position is compared with their integer values, so a position
                    // outside that range clears all twelve indicators.
                    for (int position = (int)SelectorIndicatorIdentifierInput.POSITION0; position <= (int)SelectorIndicatorIdentifierInput.POSITION11; position++)
                    {
                        indicatorGroup.SetIndicatorState((SelectorIndicatorIdentifierInput)position, position == encoder.position);
                    }
                    indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.TURNRIGHT, encoder.pulsedPlus);
                    indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.TURNLEFT, encoder.pulsedMinus);
                }
                break;
            case WheelButtonType.THUMBENCODER:
                var incrementalEncoders = inputHolder.GetIncrementalEncoders();
                if (buttonIndex < incrementalEncoders.Length)
                {
                    indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.TURNRIGHT, incrementalEncoders[buttonIndex].pulsedPlus);
                    indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.TURNLEFT, incrementalEncoders[buttonIndex].pulsedMinus);
                }
                break;
            case WheelButtonType.KINKYSWITCH:
                var kinkySwitches = inputHolder.GetKinkySwitches();
                if (buttonIndex < kinkySwitches.Length)
                {
                    var kinkySwitch = kinkySwitches[buttonIndex];
                    indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.UP, kinkySwitch.up);
                    indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.DOWN, kinkySwitch.down);
                    indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.LEFT, kinkySwitch.left);
                    indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.RIGHT, kinkySwitch.right);
                    indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.BUTTON, kinkySwitch.pushedIn);
                    indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.TURNRIGHT, kinkySwitch.pulsedPlus);
                    indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.TURNLEFT, kinkySwitch.pulsedMinus);
                }
                break;
            case WheelButtonType.PADDLE:
            // Both paddle kinds show the analog level and the button state.
            case WheelButtonType.PADDLEANALOG:
                var clutchPaddles = inputHolder.GetClutchPaddles();
                if (buttonIndex < clutchPaddles.Length)
                {
                    var clutchPaddle = clutchPaddles[buttonIndex];
                    indicatorGroup.SetIndicatorStateAnalog(SelectorIndicatorIdentifierInput.ANALOG,
                        NormalizationUtil.GetNormalizedValue(clutchPaddle.hidValue, 0, ushort.MaxValue));
                    indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.BUTTON, clutchPaddle.buttonPressed);
                }
                break;
        }
    }
}
