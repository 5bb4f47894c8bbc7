using QuavaVex.MelteNo;
using UnityEngine;

/// <summary>
/// Handles the active state of buttons in the left panel.
/// </summary>
public class LeftPanelHandler : MonoBehaviour
{
    public LeftPanelButton[] leftPanelButtons;
    public bool testAllDevices;
    public SimDeviceType testDevice = SimDeviceType.None;

    private void Start()
    {
        DeviceDeactivateAll();

        // Test buttons only turn on in development builds and in the editor, after everything has
        // been deactivated.
        if (UnityEngine.Debug.isDebugBuild || Application.isEditor)
        {
            DeviceTest();
        }
    }

    /// <summary>
    /// Activates the relevant button for the SimDeviceType that has been connected
    /// </summary>
    /// <param name="type"></param>
    public void DeviceActivate(SimDeviceType type = SimDeviceType.None, ContentPanelType contentType = ContentPanelType.NONE)
    {
        Debug.Log("Attempting to activate device with type " + type.ToString());
        foreach (LeftPanelButton b in leftPanelButtons)
        {
            // A button matches by device type, or by panel type when one is given.
            if (b.deviceType == type || (contentType != ContentPanelType.NONE && b.panelType == contentType))
            {
                b.ButtonActivate();
            }
        }
    }

    /// <summary>
    /// Deactivates the relevant button for the SimDeviceType that has been disconnected
    /// </summary>
    /// <param name="type"></param>
    public void DeviceDeactivate(SimDeviceType type = SimDeviceType.None, ContentPanelType contentType = ContentPanelType.NONE)
    {
        foreach (LeftPanelButton b in leftPanelButtons)
        {
            if (b.deviceType == type || (contentType != ContentPanelType.NONE && b.panelType == contentType))
            {
                b.ButtonDeactivate();
            }
        }
    }

    /// <summary>
    /// Deactivates all buttons in the left panel
    /// </summary>
    public void DeviceDeactivateAll()
    {
        foreach (LeftPanelButton b in leftPanelButtons)
        {
            b.ButtonDeactivate();
        }
    }

    /// <summary>
    /// Sets all buttons in the panel with toggle state off. This will enable the buttons to be selected again.
    /// </summary>
    public void ButtonStateAllOff()
    {
        foreach (LeftPanelButton b in leftPanelButtons)
        {
            b.ButtonSetToggleState(false);
        }
    }

    /// <summary>
    /// Sets one button in the left panel in toggle state. This will make the button stay selected until otherwise is required.
    /// </summary>
    public void ButtonStateToggleSingleButtonWithPanelType(ContentPanelType contentType = ContentPanelType.NONE)
    {
        // All other buttons are untoggled, so at most the buttons of one panel type stay selected.
        foreach (LeftPanelButton b in leftPanelButtons)
        {
            if (b.panelType == contentType)
            {
                b.ButtonSetToggleState(true);
            }
            else
            {
                b.ButtonSetToggleState(false);
            }
        }
    }

    /// <summary>
    /// Activates a set of test buttons to enable testing of the functionality in the left panel
    /// </summary>
    public void DeviceTest()
    {
        foreach (LeftPanelButton b in leftPanelButtons)
        {
            if (b.deviceType == testDevice || testAllDevices == true)
            {
                b.ButtonActivate();
            }
        }
        // The last button is always activated in test mode, so the array must not be empty.
        leftPanelButtons[leftPanelButtons.Length-1].ButtonActivate();
    }
}
