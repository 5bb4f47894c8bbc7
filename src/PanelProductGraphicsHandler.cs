using System.Collections.Generic;
using Race_Hub_Scripts.MelteNo.DataObjects;
using UnityEngine;

/// <summary>
/// Shows the product picture of the device a panel works with. Pictures of other device types are
/// left as they are, so each device panel keeps its own picture.
/// </summary>
public class PanelProductGraphicsHandler : MonoBehaviour
{
    private static readonly List<PanelProductGraphicsHandler> handlers = new List<PanelProductGraphicsHandler>();

    [SerializeField] private List<PanelProductGraphics> productGraphics;

    private void Awake()
    {
        handlers.Add(this);
    }

    private void OnDestroy()
    {
        handlers.Remove(this);
    }

    public static void ActivateCurrentDevice(RenroTorDeviceIdentifier deviceIdentifier, bool clutchConnected)
    {
        foreach (var handler in handlers)
        {
            handler.ActivateDevice(deviceIdentifier, clutchConnected);
        }
    }

    private void ActivateDevice(RenroTorDeviceIdentifier deviceIdentifier, bool clutchConnected)
    {
        foreach (var graphics in productGraphics)
        {
            if (graphics.deviceType != deviceIdentifier.DeviceType)
            {
                continue;
            }

            bool isCurrentDevice = graphics.deviceClass == deviceIdentifier.DeviceClass &&
                                   graphics.deviceManufacturer == deviceIdentifier.DeviceManufacturer;
            graphics.productGraphics.SetActive(isCurrentDevice);
            if (graphics.clutchGraphics != null)
            {
                graphics.clutchGraphics.SetActive(isCurrentDevice && clutchConnected);
            }
        }
    }
}
