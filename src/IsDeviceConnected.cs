/*
 * Turns device-manager events into UI updates. The event handler and the startup scan only add
 * entries to two concurrent bags. Update drains those bags, enabling or disabling left-panel
 * entries and content panels and queuing "connected" notifications. Identifiers of devices found
 * at start, connected or still initializing, are recorded. Their first later activation then
 * updates the panel without a notification.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using QuavaVex.MelteNo.Manager;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.MelteNo.DataObjects;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
 
public class IsDeviceConnected : MonoBehaviour
{
    /// <summary>
    /// ConcurrentBag is unordered, so TryTake does not return items in arrival order.
    /// </summary>
    public ConcurrentBag<(RenroTorDeviceIdentifier, string)> deviceTypeActivated = new ConcurrentBag<(RenroTorDeviceIdentifier, string)>();
    public ConcurrentBag<(RenroTorDeviceIdentifier, string)> deviceTypeDeactivated = new ConcurrentBag<(RenroTorDeviceIdentifier, string)>();
    /// <summary>
    /// Each identifier silences one activation and is then removed.
    /// </summary>
    public List<RenroTorDeviceIdentifier> deviceTypePresentAtStart = new List<RenroTorDeviceIdentifier>();
    
    public List<string> deviceNames;
    public GameObject devicePopup;
    public LeftPanelHandler leftPanelHandler;
    public ContentPanelHandler contentPanelHandler;

    public LocalizedString connectedMessage;
    public LocalizedString connectedMessagePlural;

    /// <summary>
    /// Stops OnEnable from calling Start before Unity's own first Start. After that, every
    /// re-enable reruns the scan, so devices still connected are re-queued silently.
    /// </summary>
    private bool firstTime = true;

    void Start()
    {
        // Start reruns from OnEnable, so the subscription is dropped first and each event is queued
        // only once.
        GlobalDeviceManager.DeviceChangedEvent -= OnDeviceChangedEvent;
        GlobalDeviceManager.DeviceChangedEvent += OnDeviceChangedEvent;
        foreach (QuavaVex.MelteNo.SimDeviceType type in Enum.GetValues(typeof(QuavaVex.MelteNo.SimDeviceType)))
        {
            var devices = GlobalDeviceManager.GetAllDevicesOfType(type);
            if (GlobalDeviceManager.GetAllDevicesOfType(type).Count != 0)
            {
                foreach (var device in devices)
                {
                    deviceTypeActivated.Add((device.GetDeviceIdentifier(),device.GetDeviceName()));
                    deviceTypePresentAtStart.Add(device.GetDeviceIdentifier());
                }
            }
        }

        // Initializing devices are only marked as present, so a later activation of the same
        // identifier shows no notification.
        foreach (var device in GlobalDeviceManager.InitializingMelteNo.Values)
        {
            deviceTypePresentAtStart.Add(device.GetDeviceIdentifier());
        }

        firstTime = false;
    }

    private void OnEnable()
    {
        if(!firstTime)
        Start();
    }

    private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs args)
    {
        switch (args.eventType)
        {
            case DeviceChangedEventType.Added:
                deviceTypeActivated.Add((args.deviceIdentifier, args.deviceName));
                break;
            case DeviceChangedEventType.Removed:
                // Removal is queued only when the manager reports no device of that type. If
                // another pedal is still listed, nothing is queued and the panels stay.
                if (GlobalDeviceManager.GetAllDevicesOfType(args.deviceIdentifier.DeviceType).Count == 0)
                {
                    deviceTypeDeactivated.Add((args.deviceIdentifier, args.deviceName));
                }
                break;
            default:
                // Any other event type throws, and the log line below is skipped.
                throw new ArgumentOutOfRangeException();
        }
        
        Debug.Log($"Received device changed event - type: {args.eventType} | device type: {args.deviceIdentifier.DeviceType}");
    }

    void Update()
    {
        if (deviceTypeActivated.Count > 0)
        {
            bool suppressNotification = false;
            
            while (!deviceTypeActivated.IsEmpty)
            {
                // Reset for each item, so one suppressed device does not silence the next.
                suppressNotification = false;
                if (deviceTypeActivated.TryTake(out var activatedDevice))
                {
                    var deviceIdentifier = activatedDevice.Item1;
                    leftPanelHandler.DeviceActivate(deviceIdentifier.DeviceType);

                    //find if new, if so, don't spawn tooltip, it's a reboot
                    if(deviceTypePresentAtStart.Count != 0 && deviceTypePresentAtStart.Contains(deviceIdentifier))
                    {
                        deviceTypePresentAtStart.Remove(deviceIdentifier);
                        suppressNotification = true;
                    }

                    if (!suppressNotification)
                    {
                        // Pedals use the plural message; all other types use the singular one.
                        if (deviceIdentifier.DeviceType == QuavaVex.MelteNo.SimDeviceType.Pedal)
                        {
                            DialogBoxHandler.AddToNotificationQueue(activatedDevice.Item2 + " " + connectedMessagePlural.GetLocalizedString(), 3.0f);
                        }
                        else
                        {
                            DialogBoxHandler.AddToNotificationQueue(activatedDevice.Item2 + " " + connectedMessage.GetLocalizedString(), 3.0f);
                        }

                    }
                }
            }
        }
        if (deviceTypeDeactivated.Count > 0)
        {
            while (!deviceTypeDeactivated.IsEmpty)
            {
                if (deviceTypeDeactivated.TryTake(out var deactivatedDevice))
                {
                    var deviceIdentifier = deactivatedDevice.Item1;
                    // The content panel closes before the left-panel entry is disabled, and any
                    // open tooltip is then hidden.
                    contentPanelHandler.PanelDeactivateWithEnum(contentPanelHandler.SimDeviceToContentPanelType(deviceIdentifier.DeviceType));
                    leftPanelHandler.DeviceDeactivate(deviceIdentifier.DeviceType);
                    ToolTipHolder.HideTooltip();
                }
            }
        }
    }

    /// <summary>
    /// Maps device types to content panel indices. The gear shifter shares the steering-wheel
    /// panel, and unlisted types give -1.
    /// </summary>
    private static int SimDeviceTypeToContentPanelType(QuavaVex.MelteNo.SimDeviceType type)
    {
        switch (type)
        {
            case QuavaVex.MelteNo.SimDeviceType.SteeringWheel:
                return (int) ContentPanelType.DEVICESTEERINGWHEEL;
            case QuavaVex.MelteNo.SimDeviceType.Wheelbase:
                return (int) ContentPanelType.DEVICEWHEELBASE;
            case QuavaVex.MelteNo.SimDeviceType.Pedal:
                return (int) ContentPanelType.DEVICEPEDAL;
            case QuavaVex.MelteNo.SimDeviceType.GearShifter:
                return (int) ContentPanelType.DEVICESTEERINGWHEEL;
            case QuavaVex.MelteNo.SimDeviceType.Handbrake:
            case QuavaVex.MelteNo.SimDeviceType.ButtonBox:
            case QuavaVex.MelteNo.SimDeviceType.Display:
            case QuavaVex.MelteNo.SimDeviceType.MotionRig:
            case QuavaVex.MelteNo.SimDeviceType.None:
            default:
                return -1;
        }
    }

    public void BackgroundClick()
    {
        
    }
}
