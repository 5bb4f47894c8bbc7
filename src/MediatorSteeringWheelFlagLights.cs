using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using UnityEngine;

/// <summary>
/// Flag lights sub-panel: one setup item per FIA flag. Switching an item on gives the wheel a flag
/// LED group priority handler for that flag, lighting the item's LEDs in its colour while the sim
/// shows the flag; switching it off removes the handler. Items higher in the list rank higher.
/// </summary>
[Serializable]
public class MediatorSteeringWheelFlagLights
{
    [SerializeField] private MediatorSteeringWheelMaster masterMediator;
    [SerializeField] private List<FlagLightSetupItemHandler> flagLightSetupItemHandlers;
    [SerializeField] private List<FlagLightColorIndexHandler> flagLightColorIndexHandlers;
    /// <summary>
    /// The flag's sim value must be above this for its lights to come on.
    /// </summary>
    [SerializeField] private int activeValue = 0;

    public void OnInit()
    {
        foreach (var itemHandler in flagLightSetupItemHandlers)
        {
            itemHandler.Init();
            itemHandler.AddToggleAction(OnFlagLightToggle);
        }

        masterMediator.AddNewSteeringWheelAction(GetSavedSettings);
        masterMediator.AddPanelEnableAction(GetSavedSettings);
    }

    /// <summary>
    /// Gives every item the LED index map of the wheel model; models without a map keep the
    /// current one.
    /// </summary>
    public void SetupItemHandlerColorIndexOverride(RenroTorSteeringWheelIdentifier steeringWheelIdentifier)
    {
        var colorIndexHandler = flagLightColorIndexHandlers.FirstOrDefault(handler => handler.GetIdentifier().Equals(steeringWheelIdentifier));
        if (colorIndexHandler == null)
        {
            return;
        }

        foreach (var itemHandler in flagLightSetupItemHandlers)
        {
            itemHandler.ChangeFlagLightColorIndexOverride(colorIndexHandler.GetFlagLightIndexMap());
        }
    }

    private void GetSavedSettings()
    {
        var steeringWheel = masterMediator.GetCurrentRenroTorSteeringWheel();
        if (steeringWheel == null)
        {
            return;
        }

        var priorityHandlers = steeringWheel.ledControlService.GetFlagLedGroupPriorityHandlers();
        foreach (var itemHandler in flagLightSetupItemHandlers)
        {
            bool flagEnabled = priorityHandlers.Any(handler => itemHandler.fiaFlag.Equals(handler.Identifier));
            itemHandler.SetEnabledState(flagEnabled, true);
        }
    }

    private void OnFlagLightToggle(FlagLightSetupItemHandler itemHandler)
    {
        var steeringWheel = masterMediator.GetCurrentRenroTorSteeringWheel();
        if (steeringWheel == null)
        {
            return;
        }

        steeringWheel.ledControlService.RemoveFlagLedGroupPriorityHandler(itemHandler.fiaFlag);
        if (itemHandler.enabled)
        {
            steeringWheel.ledControlService.AddFlagLedGroupPriorityHandler(CreatePriorityHandler(itemHandler));
        }

        masterMediator.StartSaveRoutine(steeringWheel.currentProfileGuid);
    }

    /// <summary>
    /// The group has one active colour: that of the item's lit LEDs (black or clear ones stay off).
    /// </summary>
    private SteeringWheelFlagLedGroupPriorityHandler<FIA_Flags> CreatePriorityHandler(FlagLightSetupItemHandler itemHandler)
    {
        var ledControlBits = new bool[SteeringWheelFlagLedGroup.ledCount];
        Color activeColor = Color.black;
        foreach (var flagLightColor in itemHandler.GetFlagLightColors())
        {
            if (flagLightColor.Color != Color.black && flagLightColor.Color != Color.clear)
            {
                ledControlBits[flagLightColor.index] = true;
                activeColor = flagLightColor.Color;
            }
        }

        return new SteeringWheelFlagLedGroupPriorityHandler<FIA_Flags>(itemHandler.fiaFlag,
            flagLightSetupItemHandlers.IndexOf(itemHandler), activeValue,
            new LedColor(ColorUnityColorToLEDConversionUtil.GetLEDColor(activeColor), 127), false, ledControlBits,
            (ushort)itemHandler.GetBlinkRate(), new LedColor(Color.black, 127));
    }
}
