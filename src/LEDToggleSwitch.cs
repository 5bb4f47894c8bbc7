/*
 * Syncs an LED on/off toggle with the selected pedal's color each time the object is enabled,
 * treating any color other than black as on. Later toggle changes update the canvas group and pass
 * the new state to the pedal LED setting switch.
 */
using UnityEngine;


public class LEDToggleSwitch : MonoBehaviour
{
    bool firstTime = true;
    bool toggleActionAdded = false;

    public ToggleButtonHandler toggleButton;
    public CanvasGroup canvasGroup;
    public PedalLEDSettingToggleSwitch pedalLedSettingToggleSwitch;

    void Awake()
    {
        if (firstTime)
        {
           

            firstTime = false;
        }
    }

    void OnEnable()
    {
        if (!firstTime)
        {
            firstTime = true;
            Awake();
        }
        
        // Without a selected pedal nothing is synced, and the toggle handler is not yet attached.
        if (PedalDeviceHolder.instance?.selectedPedal == null) return;
        
        if (ConverterUtil.ConvertSystemColorToUnityColor(PedalDeviceHolder.instance.selectedPedal.RGB) != Color.black)
        {
            toggleButton.SetButtonState(true, true);
            canvasGroup.enabled = false;
            canvasGroup.blocksRaycasts = true;
        }
        else
        {
            toggleButton.SetButtonState(false, true);
            canvasGroup.enabled = true;
            canvasGroup.blocksRaycasts = false;
        }
        
        // The handler is added once, on the first enable with a selected pedal.
        if (toggleActionAdded) return;
        toggleActionAdded = true;
        toggleButton.AddToToggleButtonDelegate(state =>
        {
            SetCanvasGroupStateInverse(state);
            pedalLedSettingToggleSwitch.ToggleSwitch(state);
        });
    }
    
    /// <summary>
    /// Matches the OnEnable branches: true disables the group and turns raycast blocking on, and
    /// false does the reverse.
    /// </summary>
    public void SetCanvasGroupStateInverse(bool state)
    {
        canvasGroup.enabled = !state;
        canvasGroup.blocksRaycasts = state;
    }
}
