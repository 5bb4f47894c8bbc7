/*
 * Spawns the selector prefab matching a device's class, manufacturer and wheel type as this
 * object's child, replacing earlier children, and remembers its handler. Spawning sets a flag, and
 * registered callbacks run in the next LateUpdate, after that frame's updates.
 */
using System;
using System.Collections.Generic;
using QuavaVex.MelteNo;
using UnityEngine;

public class WheelButtonSelectorInstantiator : MonoBehaviour
{
    /// <summary>
    /// Callbacks run in registration order after each selector change.
    /// </summary>
    private List<Action> selectorChangedActions = new List<Action>();

    [SerializeField]
    bool testDeviceInDevMode;
    [SerializeField]
    SimDeviceClass testDeviceClass;
    [SerializeField]
    SimDeviceManufacturer testManufacturer;
    [SerializeField]
    SimDeviceWheelType testWheelType;
    [SerializeField]
    WheelButtonSelectorVariant[] wheelButtonSelectorVariants;
    WheelButtonSelectorHandler currentWheelButtonSelectorHandler;
    private bool selectorChanged = false;

    void OnEnable()
    {
        if (testDeviceInDevMode)
        {
            // The test device is ignored in release player builds even if enabled.
            if (Application.isEditor || Debug.isDebugBuild)
            {
                TestScenario();
            }
        }
    }

    private void LateUpdate()
    {
        if(selectorChanged)
        {
            WheelButtonSelectorChangedActions();
            // Cleared after the callbacks, so several changes in one frame fire them once.
            selectorChanged = false;
        }
    }

    private void WheelButtonSelectorChangedActions()
    {
        foreach (var action in selectorChangedActions)
        {
            action();
        }
    }

    public WheelButtonSelectorHandler InstantiateWheelButtonSelector(SimDeviceClass deviceClass, SimDeviceManufacturer deviceManufacturer, SimDeviceWheelType simDeviceWheelType)
    {
        // Destroy is deferred to the end of the frame, so old children still exist briefly
        // alongside the new one.
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
        // The first compatible variant wins; if none match, this returns null and leaves the
        // current handler and flag unchanged, though old children are already destroyed.
        foreach (WheelButtonSelectorVariant wheelButtonSelectorVariant in wheelButtonSelectorVariants)
        {
            if (wheelButtonSelectorVariant.CheckCompatibility(deviceClass, deviceManufacturer, simDeviceWheelType))
            {
                GameObject buttonVariant = wheelButtonSelectorVariant.GetWheelButtonObject();
                GameObject instantiatedVariant = Instantiate(buttonVariant, gameObject.transform);
                WheelButtonSelectorHandler newWheelButtonSelectorHandler = instantiatedVariant.GetComponent<WheelButtonSelectorHandler>();
                currentWheelButtonSelectorHandler = newWheelButtonSelectorHandler;
                selectorChanged = true;
                return newWheelButtonSelectorHandler;
            }
        }

        return null;
    }

    public void AddWheelButtonSelectorChangedAction(Action action)
    {
        selectorChangedActions.Add(action);
    }

    public WheelButtonSelectorHandler GetCurrentWheelButtonSelector()
    {
        if (currentWheelButtonSelectorHandler == null)
        {
            Debug.LogWarning("Tried to get current wheel button selector. But there isn't one. returning null");
            return null;
        }

        return currentWheelButtonSelectorHandler;
    }

    void TestScenario()
    {
        InstantiateWheelButtonSelector(testDeviceClass, testManufacturer, testWheelType);
    }
}
