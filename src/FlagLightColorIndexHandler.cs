/*
 * A serializable settings entry that pairs a steering-wheel description (class, manufacturer and
 * wheel type) with a flag-light index map. GetIdentifier builds an identifier for a SteeringWheel
 * device from those fields, passing false as the last argument.
 */
using Race_Hub_Scripts.MelteNo.DataObjects;
using System;
using UnityEngine;

[Serializable]
public class FlagLightColorIndexHandler
{
    [SerializeField]
    private QuavaVex.MelteNo.SimDeviceClass simClass;
    [SerializeField]
    private QuavaVex.MelteNo.SimDeviceManufacturer simManufacturer;
    [SerializeField]
    private QuavaVex.MelteNo.SimDeviceWheelType simWheelType;
    [SerializeField]
    private int[] FlagLightIndexMap;

    public int[] GetFlagLightIndexMap()
    {
        return FlagLightIndexMap;
    }

    public RenroTorSteeringWheelIdentifier GetIdentifier()
    {
        return new RenroTorSteeringWheelIdentifier(QuavaVex.MelteNo.SimDeviceType.SteeringWheel, simClass, simManufacturer, simWheelType, false);
    }
}
