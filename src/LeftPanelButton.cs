using QuavaVex.MelteNo;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Represents a sim device connected button in the left panel in the UI
/// </summary>
public class LeftPanelButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// The button state of a left panel button
    /// </summary>
    private enum ButtonStates
    {
        ActiveNoHover,
        ActiveHover,
        SelectedNoHover,
        SelectedHover,
        Deactivated,
        None
    }

    /// <summary>
    /// None stays in place until Start runs CheckState; UpdateGraphics only logs a warning while it
    /// is None.
    /// </summary>
    private ButtonStates buttonState = ButtonStates.None;
    public SimDeviceType deviceType = SimDeviceType.None;
    public ContentPanelType panelType = ContentPanelType.NONE;
    public Button button = null;
    public bool toggleButton = false;
    public bool activated = false;
    private bool toggleState;
    private bool mouseHover = false;
    
    public ColorObject colorActiveObj;
    public ColorObject colorActiveSelectObj;
    public ColorObject colorActiveHoverObj;
    public ColorObject colorActiveHoverSelectObj;
    public ColorObject colorDeactivatedObj;

    private void Start()
    {
        CheckState();
        UpdateGraphics();
    }

    #region HandlingUIColorMethods
    /// <summary>
    /// Called when the mouse enters the gameobject area
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerEnter(PointerEventData eventData)
    {
        mouseHover = true;
        // On hover the selected look is used whenever toggleState is set, while on exit the button
        // also has to be a toggle button.
        if (toggleState)
        {
            buttonState = ButtonStates.SelectedHover;
            UpdateGraphics();
        }
        else
        {
            buttonState = ButtonStates.ActiveHover;
            UpdateGraphics();
        }
    }
    
    /// <summary>
    /// Called when the mouse leaves the gameobject area
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerExit(PointerEventData eventData)
    {
        mouseHover = false;
        if (toggleState && toggleButton)
        {
            buttonState = ButtonStates.SelectedNoHover;
            UpdateGraphics();
        }
        else
        {
            buttonState = ButtonStates.ActiveNoHover;
            UpdateGraphics();
        }
    }
    #endregion
    
    /// <summary>
    /// Activates the button and makes it visible in the left panel in the uI
    /// </summary>
    public void ButtonActivate()
    {
        activated = true;
        button.interactable = true;
        ButtonActiveDefault();
    }

    /// <summary>
    /// Deactivates the button and makes it invisible in the left panel in the UI
    /// </summary>
    public void ButtonDeactivate()
    {
        activated = false;
        button.interactable = false;
        toggleState = false;
        buttonState = ButtonStates.Deactivated;
        UpdateGraphics();
    }

    #region InternalUIColorChangeMethods
    /// <summary>
    /// Sets the graphics for the button to its default state
    /// </summary>
    void ButtonActiveDefault()
    {
        // Each colour setter checks activated, so hover events on a deactivated button change
        // buttonState but not the colours.
        if (activated)
        {
            colorActiveObj.SetColors();
        }
    }

    /// <summary>
    /// Sets the graphics for the button to its clicked state
    /// </summary>
    void ButtonActiveSelect()
    {
        if (activated)
        {
            colorActiveSelectObj.SetColors();
        }
    }

    /// <summary>
    /// Sets the graphics for the button to its hover state
    /// </summary>
    void ButtonActiveHover()
    {
        if (activated)
        {
            colorActiveHoverObj.SetColors();
        }
    }

    /// <summary>
    /// Sets the graphics for the button to its hover clicked state
    /// </summary>
    void ButtonActiveHoverSelect()
    {
        if (activated)
        {
            colorActiveHoverSelectObj.SetColors();
        }
    }

    /// <summary>
    /// Sets the graphics for the button to its inactive state
    /// </summary>
    void ButtonInactive()
    {
        // Deactivated colours apply only while activated is false, which is the opposite of the
        // other setters.
        if (!activated)
        {
            colorDeactivatedObj.SetColors();
        }
    }
    #endregion

    #region StateMethods
    /// <summary>
    /// Updates the UI colors based on the current mouse and active state
    /// </summary>
    public void UpdateGraphics()
    {
        switch (buttonState)
        {
            case (ButtonStates.ActiveNoHover):
                ButtonActiveDefault();
                break;
            case (ButtonStates.ActiveHover):
                ButtonActiveHover();
                break;
            case (ButtonStates.SelectedNoHover):
                ButtonActiveSelect();
                break;
            case (ButtonStates.SelectedHover):
                ButtonActiveHoverSelect();
                break;
            case (ButtonStates.Deactivated):
                ButtonInactive();
                break;
            case (ButtonStates.None):
                Debug.LogWarning("A button had no state when trying to update graphics state for button");
                break;
        }
    }

    /// <summary>
    /// Checks the internal state of the button
    /// </summary>
    private void CheckState()
    {
        // Priority order: deactivated first, then hover, then toggle state. Example: activated,
        // not hovered and toggled gives SelectedNoHover.
        if (activated)
        {
            if (mouseHover)
            {
                if (toggleState)
                {
                    buttonState = ButtonStates.SelectedHover;
                }
                else
                {
                    buttonState = ButtonStates.ActiveHover;
                }
            }
            else
            {
                if (toggleState)
                {
                    buttonState = ButtonStates.SelectedNoHover;
                }
                else
                {
                    buttonState = ButtonStates.ActiveNoHover;
                }
            }
        }
        else
        {
            buttonState = ButtonStates.Deactivated;
        }
    }

    /// <summary>
    /// Sets the button toggel state
    /// </summary>
    /// <param name="state">The button state to use</param>
    public void ButtonSetToggleState(bool state)
    {
        toggleState = state;

        // Hover is cleared on every toggle change, so the button shows the non-hover look until
        // the pointer enters again.
        mouseHover = false;
        CheckState();
        UpdateGraphics();
    }
    #endregion
}
