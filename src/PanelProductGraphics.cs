using System;
using QuavaVex.MelteNo;
using UnityEngine;

/// <summary>
/// The product picture of one device model, with the clutch part that only pedal sets with a
/// connected clutch show.
/// </summary>
[Serializable]
public class PanelProductGraphics
{
    public SimDeviceType deviceType;
    public SimDeviceClass deviceClass;
    public SimDeviceManufacturer deviceManufacturer;
    public GameObject productGraphics;
    public GameObject clutchGraphics;
}
