/*
 * Describes one selector prefab and the exact device class, manufacturer and wheel type it serves.
 */
using System;
using QuavaVex.MelteNo;
using UnityEngine;

[Serializable]
public class WheelButtonSelectorVariant
{
    [SerializeField]
    GameObject WheelButtonVariant;
    [SerializeField]
    SimDeviceClass wheelClass;
    [SerializeField]
    SimDeviceManufacturer manufacturer;
    [SerializeField]
    SimDeviceWheelType wheelType;

    public GameObject GetWheelButtonObject()
    {
        return WheelButtonVariant;
    }

    public bool CheckCompatibility(SimDeviceClass deviceClass, SimDeviceManufacturer deviceManufacturer, SimDeviceWheelType deviceWheelType)
    {
        // All three must match exactly; there are no wildcards, so a variant differing in any
        // field is rejected.
        if(deviceClass == wheelClass && deviceManufacturer == manufacturer && deviceWheelType == wheelType)
        {
            return true;
        }
        return false;
    }
}
