/*
 * Shows one content panel at a time by switching on the game objects configured for a panel type,
 * keeping the left panel button highlight in step, and pausing the shared video while a panel is
 * open. PanelActivate first hides every configured object, then toggles the left panel button,
 * enables the matching objects, optionally clicks the first menu button of opted-in entries,
 * pauses the video and records currentPanel. Both deactivation paths resume the video and reset
 * currentPanel to -1. Callers may pass either an int or a ContentPanelType, and
 * SimDeviceToContentPanelType turns a device type into the panel type to pass.
 */
using System;
using QuavaVex.MelteNo;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Serialized entry that pairs a panel type with the objects it shows and with how its menu handler
/// is treated on activation.
/// </summary>
[Serializable]
public class ContentPanelActivatableObjectArray
{
    /// <summary>
    /// When true and disableMenuHandler is false, PanelActivate clicks the first button of
    /// panelMenuHandler after the panel's objects are enabled.
    /// </summary>
    public bool usePanelMenuHandlerForInitialMenuHandling;
    public PanelMenuHandler panelMenuHandler;
    /// <summary>
    /// When true, panelMenuHandler is never touched by this class, so it may be left unassigned.
    /// </summary>
    public bool disableMenuHandler;
    public ContentPanelType panelType;
    public GameObject[] ObjectsToActivate;
}

public class ContentPanelHandler : MonoBehaviour
{
    /// <summary>
    /// Enabled panel in the content panel
    /// </summary>
    private int currentPanel = -1;

    /// <summary>
    /// The current panel
    /// </summary>
    public int CurrentPanel
    {
        get
        {
            return currentPanel;
        }
    }

    public ContentPanelActivatableObjectArray[] activateableObjects;
    public LeftPanelHandler leftPanelHandler;

    /// <summary>
    /// Starts with every configured object hidden and no panel recorded, so the first PanelActivate
    /// call is never skipped as a repeat.
    /// </summary>
    private void Awake()
    {
        PanelDeactivateAll();
    }

    /// <summary>
    /// Returns the first entry whose enum value equals panelType, or null if none does; any later
    /// entry with the same type is not seen here.
    /// </summary>
    private ContentPanelActivatableObjectArray FindPanelObjectArray(int panelType)
    {
        foreach (ContentPanelActivatableObjectArray c in activateableObjects)
        {
            Debug.Log("Checking paneltype : " + c.panelType.ToString() + " " + ((int)c.panelType).ToString());
            if ((int)c.panelType == panelType)
            {
                return c;
            }
        }

        return null;
    }

    /// <summary>
    /// An object that is already active is left alone and does not reset the menu, but because
    /// PanelActivate hides everything first, each object is normally inactive when this runs.
    /// </summary>
    private void EnablePanelObjects(ContentPanelActivatableObjectArray panelObjects, int panelType)
    {
        foreach (GameObject c in panelObjects.ObjectsToActivate)
        {
            if (!c.activeSelf)
            {
                Debug.Log("Activating gameobject: " + c.name);
                c.SetActive(true);
                if (!panelObjects.disableMenuHandler)
                {
                    panelObjects.panelMenuHandler.SetPanelMenuButtonActive(0);
                }
            }
        }
    }

    /// <summary>
    /// Activates a panel
    /// </summary>
    /// <param name="panelType"></param>
    public void PanelActivate(int panelType)
    {
        Debug.Log("Panel activate: " + panelType);
        // Activating the panel that is already open does nothing, so its menu state and the paused
        // video are kept as they are.
        if (currentPanel != panelType)
        {
            PanelDeactivateAll();

            leftPanelHandler.ButtonStateToggleSingleButtonWithPanelType((ContentPanelType)panelType);
            // Requires an entry for panelType in activateableObjects, because the result of
            // FindPanelObjectArray is passed on without a null check.
            EnablePanelObjects(FindPanelObjectArray(panelType), panelType);

            foreach (ContentPanelActivatableObjectArray c in activateableObjects)
            {
                if ((int)c.panelType == panelType && c.usePanelMenuHandlerForInitialMenuHandling && !c.disableMenuHandler)
                {
                    // Clicks the first menu button of every matching entry that opts in and keeps its
                    // menu handler, so each such handler must have at least one button.
                    c.panelMenuHandler.panelMenuButtons[0].GetComponent<Button>().onClick.Invoke();
                }
            }

            // This pause is undone by the VideoPlay calls in PanelDeactivate and
            // PanelDeactivateAll.
            VideoPlayerUtil.instance.VideoPause(true);
            currentPanel = panelType;
        }
    }

    /// <summary>
    /// Activates a panel with enum type
    /// </summary>
    /// <param name="panelType"></param>
    public void PanelActivateWithEnum(ContentPanelType panelType)
    {
        PanelActivate((int)panelType);
    }

    /// <summary>
    /// Deactivates a panel with index panelType
    /// </summary>
    /// <param name="panelType">index</param>
    public void PanelDeactivate(int panelType)
    {
        // Unlike FindPanelObjectArray, this hides the objects of every entry with a matching type,
        // not only the first.
        foreach (ContentPanelActivatableObjectArray c in activateableObjects)
        {
            if ((int)c.panelType == panelType)
            {
                foreach (GameObject g in c.ObjectsToActivate)
                {
                    if (g.activeSelf)
                    {
                        g.SetActive(false);
                    }
                }
            }
        }

        // The video resumes and currentPanel resets only when the closed type is the open one;
        // closing another type just hides its objects.
        if (currentPanel == panelType)
        {
            if (VideoPlayerUtil.instance != null)
            {
                VideoPlayerUtil.instance.VideoPlay();
            }
            currentPanel = -1;
        }
    }

    /// <summary>
    /// Deactivates a panel with enum type
    /// </summary>
    /// <param name="panelType">Enum type</param>
    public void PanelDeactivateWithEnum(ContentPanelType panelType)
    {
        PanelDeactivate((int)panelType);
    }

    /// <summary>
    /// Deactivates all panels in ContentPanelDevice
    /// </summary>
    public void PanelDeactivateAll()
    {
        foreach (ContentPanelActivatableObjectArray c in activateableObjects)
        {
            foreach (GameObject g in c.ObjectsToActivate)
            {
                if (g.activeSelf)
                {
                    g.SetActive(false);
                }
            }
        }

        if (VideoPlayerUtil.instance != null)
        {
            VideoPlayerUtil.instance.VideoPlay();
        }

        currentPanel = -1;
    }

    /// <summary>
    /// Checks a sim device type to enum panel type
    /// </summary>
    /// <param name="type">The type of simdevice</param>
    /// <returns>The enum type for the panel</returns>
    public ContentPanelType SimDeviceToContentPanelType(SimDeviceType type)
    {
        // Only the steering wheel, wheelbase and pedal have panels of their own; the other listed
        // device types map to NONE, and an unlisted value throws ArgumentOutOfRangeException.
        switch (type)
        {
            case SimDeviceType.SteeringWheel:
                return ContentPanelType.DEVICESTEERINGWHEEL;
            case SimDeviceType.Wheelbase:
                return ContentPanelType.DEVICEWHEELBASE;
            case SimDeviceType.Pedal:
                return ContentPanelType.DEVICEPEDAL;
            case SimDeviceType.GearShifter:
                return ContentPanelType.NONE;
            case SimDeviceType.Handbrake:
                return ContentPanelType.NONE;
            case SimDeviceType.ButtonBox:
                return ContentPanelType.NONE;
            case SimDeviceType.Display:
                return ContentPanelType.NONE;
            case SimDeviceType.MotionRig:
                return ContentPanelType.NONE;
            case SimDeviceType.None:
                return ContentPanelType.NONE;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }
}
