/*
 * Coordinates the steering-wheel settings panel around one bound wheel, which is the first
 * RenroTorSteeringWheel the global device manager reports. The wheel is rebound whenever a
 * steering-wheel device change is flagged, and sub-panels are notified through action lists they
 * register. Enabling the panel puts the LEDs into UI mode and starts status polling every other
 * frame. Disabling it returns the wheel to standalone rainbow mode when no sim runs. Saving and
 * profile application raise saveRoutineRunning, which pauses polling and sub-panel LED routines
 * until the wheel's file queue drains, while input-holder changes are stored by an event handler
 * and forwarded to listeners in Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.MelteNo;
using QuavaVex.MelteNo.Devices.Wheel;
using QuavaVex.MelteNo.Manager;
using Assets.Race_Hub_Scripts.Services.SimData;
using MenuHandling.DialogBoxes;
using Mediators;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.SteeringWheel;
using ServicesAndManagers.ProfileManagers;
using TMPro;
using UnityEngine.Localization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Only one instance stays alive: a later copy destroys its GameObject in Awake, and the other
/// members reach shared state through the static Instance.
/// </summary>
[Serializable]
public class MediatorSteeringWheelMaster : MonoBehaviour, IDeviceMediator
{
    [SerializeField] RenroTorSteeringWheel renroTorSteeringWheel;

    [SerializeField] MediatorSteeringWheelButtonConfiguration mediatorButtonConfiguration;

    [SerializeField] MediatorSteeringWheelShiftLights mediatorShiftLights;
    [SerializeField] MediatorSteeringWheelFlagLights mediatorFlagLights;

    [SerializeField] Text panelMenuText = null;
    [SerializeField] TextMeshProUGUI panelMenuFirmwareVersionText = null;
    [SerializeField] TextMeshProUGUI panelMenuFirmwareVersionTitleText = null;
    [SerializeField] Button panelMenuFirmwareVersionButton = null;
    
    [SerializeField] GameObject FlagLightsMenuButton;

    [SerializeField] LocalizedString fileBrowserImportTitleText;
    [SerializeField] LocalizedString userDialogAskCancelText;
    [SerializeField] LocalizedString userDialogAskAcceptText;
    [SerializeField] LocalizedString userDialogAskWarningText;

    [SerializeField] LocalizedString firmwareUpdateOkButtonText;
    [SerializeField] LocalizedString firmwareUpdateCancelButtonText;
    [SerializeField] LocalizedString firmwareUpdateTitle;
    [SerializeField] LocalizedString firmwareUpdateDialogText;
    [SerializeField] LocalizedString updateWithArgs;
    [SerializeField] LocalizedString isUpToDateWithArgs;
    [SerializeField] LocalizedString localizedStringSteeringWheel;
    [SerializeField] LocalizedString localizedStringVersion;
    
    [SerializeField] ToggleButtonHandler wheelButtonModeToggle;
    
    [SerializeField] LocalizedString UserDialogWheelLegacyTitle;
    [SerializeField] LocalizedString UserDialogWheelLegacyText;

    /// <summary>
    /// Invoked after every rebind and also when the last wheel disappears, so each subscriber must
    /// cope with GetCurrentRenroTorSteeringWheel returning null.
    /// </summary>
    private List<Action> newSteeringWheelActions = new List<Action>();

    /// <summary>
    /// Run inside OnPanelEnable after the LED mode and flag-light colour override are set, and
    /// before polling starts; the disable list runs before polling stops.
    /// </summary>
    private List<Action> OnPanelEnableActions = new List<Action>();
    private List<Action> OnPanelDisableActions = new List<Action>();

    /// <summary>
    /// Set by the device-changed event and consumed in FixedUpdate, so rebinding happens in Unity's
    /// loop rather than inside the event handler.
    /// </summary>
    bool wheelChangeDetected = false;

    List<Action<SteeringWheelInputHolder>> onInputHolderChangedActions = new List<Action<SteeringWheelInputHolder>>();
    private SteeringWheelInputHolder _inputHolder;

    /// <summary>
    /// Raised by both SaveRoutine and ApplyProfileToCurrentSteeringWheel. While it is true, status
    /// polling idles, SubPanelLedRoutineAllowedToRun returns false and StartSaveRoutine refuses to
    /// start another save.
    /// </summary>
    private bool saveRoutineRunning = false;

    public bool SaveRoutineRunning
    {
        get
        {
            return saveRoutineRunning;
        }
    }

    Coroutine statusUpdateRoutine;
    /// <summary>
    /// Keeps OnPanelEnable from starting a second poller; cleared when the poller is stopped on
    /// disable or exits because the wheel is gone.
    /// </summary>
    bool statusUpdateRoutineRunning = false;

    public static MediatorSteeringWheelMaster Instance { get; private set; }

    /// <summary>
    /// StartSaveRoutine drops requests while this is false. It is false from Awake until the first
    /// rebind or panel enable, and for the span of OnPanelEnable, so saves asked for while the
    /// panel fills itself are ignored.
    /// </summary>
    bool readyToSave;

    void Awake()
    {
        // Runs first so a duplicate is marked for destruction before the later steps run.
        SingletonInstanceCheck();
        readyToSave = false;
        GlobalDeviceManager.DeviceChangedEvent += OnDeviceChangedEvent;
        SetRenroTorSportsSteeringWheel();
        SubscribeToButtonModeToggleActions();
    }

    /// <summary>
    /// A newly added profile is applied to the bound wheel through a coroutine; with no wheel bound
    /// the profile is not applied here.
    /// </summary>
    private void OnProfileAddedEvent(object sender, RenroTorSteeringWheelProfileXML e)
    {
        if (renroTorSteeringWheel == null)
        {
            return;
        }
        StartCoroutine(ApplyProfileToCurrentSteeringWheel(e));
    }

    void SingletonInstanceCheck()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs e)
    {
        // Changes to other device types are ignored, so only wheel hot-plugging triggers a rebind.
        if (e.deviceIdentifier.DeviceType == SimDeviceType.SteeringWheel)
        {
            wheelChangeDetected = true;
        }
    }

    void Start()
    {
        // Runs in Start, after Awake has already tried to bind a wheel, so the sub-mediators
        // initialise with whatever wheel was found.
        mediatorButtonConfiguration.OnInit();
        mediatorShiftLights.OnInit();
        mediatorFlagLights.OnInit();
        
        SteeringWheelProfileManager.profileAddedEvent += OnProfileAddedEvent;
    }

    public void OnPanelEnable()
    {

        if (renroTorSteeringWheel == null)
        {
            return;
        }

        readyToSave = false;

        renroTorSteeringWheel.ledControlService.wheelUiActive = true;

        // The LEDs are switched to UI-driven mode only while no sim is running; otherwise the
        // overall LED state is left as it is.
        if (GlobalData.SimRunning == Sim_ID.None)
        {
            renroTorSteeringWheel.communicationService.SetGlobalLedStateWithAction(LED_OVERALL_STATE_TYPE.LED_ACTIVE_STATE);
        }

        mediatorFlagLights.SetupItemHandlerColorIndexOverride(renroTorSteeringWheel.GetSteeringWheelIdentifier());
        
        GetSavedSettings();

        foreach (var action in OnPanelEnableActions)
        {
            action();
        }

        if (statusUpdateRoutineRunning == false)
        {
            statusUpdateRoutine = StartCoroutine(GetStatusEveryFrame());
        }
        
        readyToSave = true;
        // The flag-lights menu entry is hidden for wheels of the LaPrima device class and shown
        // for every other class.
        FlagLightsMenuButton.SetActive(!(renroTorSteeringWheel.GetDeviceIdentifier().DeviceClass == SimDeviceClass.LaPrima));

    }

    public void OnPanelDisable()
    {
        // Standalone mode is requested before the null check below, but
        // SetSteeringWheelStandAloneMode makes the same check itself.
        if (GlobalData.SimRunning == Sim_ID.None)
        {
            SetSteeringWheelStandAloneMode();
        }

        if (renroTorSteeringWheel == null)
        {
            return;
        }

        renroTorSteeringWheel.ledControlService.wheelUiActive = false;

        foreach (var action in OnPanelDisableActions)
        {
            action();
        }

        // The `this != null` test uses Unity's overloaded equality, which is false once this
        // component has been destroyed.
        if (statusUpdateRoutine != null && this != null)
        {
            StopCoroutine(statusUpdateRoutine);
            statusUpdateRoutineRunning = false;
        }
    }

    void Update()
    {
        
        // The flag is cleared before the listeners run. Several changes between two frames
        // therefore produce one call carrying only the latest holder, and a change arriving during
        // the loop is delivered on the next frame.
        if (inputHolderChanged) {
            inputHolderChanged = false;
            foreach (Action<SteeringWheelInputHolder> action in onInputHolderChangedActions)
            {
                action(_inputHolder);
            }
        }
           
    }

    void GetSavedSettings()
    {
    }


    void SetSteeringWheelStandAloneMode()
    {
        if (renroTorSteeringWheel == null)
        {
            return;
        }

        // The rainbow settings are serialised into a 64-byte report and sent before the overall
        // LED state switches to standalone.
        USB_SET_LED_RAINBOW_SETTINGS_TYPE ledRainbowSettingsType = new USB_SET_LED_RAINBOW_SETTINGS_TYPE();
        ledRainbowSettingsType.UsbCollection = 0x02;
        ledRainbowSettingsType.UsbGroupCommand = 0x52;
        ledRainbowSettingsType.UsbLedCommand = 0x01;
        ledRainbowSettingsType.hsvValue = 0x40;
        ledRainbowSettingsType.HueStart = 0x00;
        ledRainbowSettingsType.HueStop = 10000;
        ledRainbowSettingsType.Speed = -50;
        
        renroTorSteeringWheel.communicationService.SendUsbCommandWithReturn(StructUtil.Serialize(ledRainbowSettingsType, 64));
        renroTorSteeringWheel.communicationService.SetGlobalLedStateWithAction(LED_OVERALL_STATE_TYPE.LED_STANDALONE_STATE);

    }

    void FixedUpdate()
    {
        if (wheelChangeDetected)
        {
            SetRenroTorSportsSteeringWheel();
            wheelChangeDetected = false;
            // After any rebind saving is allowed again, even if the panel has never been enabled.
            readyToSave = true;
        }
    }

    void OnGUI()
    {
        // OnGUI can run several times per frame, so the button configuration is refreshed on each
        // GUI event while a wheel is bound.
        if (renroTorSteeringWheel != null)
        {
            mediatorButtonConfiguration.OnRefresh();
        }
    }

    void SetRenroTorSportsSteeringWheel()
    {
        // Only the first wheel in the list is used. Example: with wheel A bound and the list now
        // [B, A], the code unsubscribes from A and binds B.
        var renroTorSteeringWheels = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();

        if (renroTorSteeringWheels.Count == 0)
        {
            // With no wheel left, the handler is detached before the reference is cleared, because
            // UnsubscribeFromDevice needs the old reference.
            UnsubscribeFromDevice();
            renroTorSteeringWheel = null;
            // The sub-panels let go of the wheel too.
            newSteeringWheelActions.ForEach(action => action());
            return;
        }

        if (renroTorSteeringWheel != null)
        {
            // Devices are compared by hash id; the old wheel is unsubscribed only when the first
            // wheel in the list is a different device.
            if (renroTorSteeringWheels[0].GetDeviceHashId() != renroTorSteeringWheel.GetDeviceHashId())
            {
                UnsubscribeFromDevice();
            }
        }

        renroTorSteeringWheel = renroTorSteeringWheels[0];
        renroTorSteeringWheel.InputHolderChangedEvent += OnInputHolderChanged;
        _inputHolder = renroTorSteeringWheel.InputHolder;
        panelMenuText.text = renroTorSteeringWheel.GetDeviceUiName();

        SetFirmwareUpdateButtonState();
        
        if (renroTorSteeringWheel.HidDescriptorType == SteeringWheelDescriptorType.OneGamepad)
        {
            // Button-mode toggle mapping: one-gamepad shows the toggle off and three-gamepads
            // shows it on; any other descriptor type leaves the toggle unchanged.
            wheelButtonModeToggle.SetButtonState(false, true);
        }
        else if(renroTorSteeringWheel.HidDescriptorType == SteeringWheelDescriptorType.ThreeGamepads)
        {
            wheelButtonModeToggle.SetButtonState(true, true);
        }

        foreach (var action in newSteeringWheelActions)
        {
            action();
        }

        // renroTorSteeringWheel has already been set and used above, so this check cannot catch a
        // missing wheel here.
        if (renroTorSteeringWheel == null)
        {
            Debug.LogWarning("No RenroTor Steering Wheel found. Steering Wheel UI will not work properly");
            return;
        }

        PanelProductGraphicsHandler.ActivateCurrentDevice(renroTorSteeringWheel.GetDeviceIdentifier(), false);
    }

    void SetFirmwareUpdateButtonState()
    {

        // Without a known firmware version the button is only disabled, and both version texts
        // keep whatever they showed before.
        if (renroTorSteeringWheel.FirmwareVersion != null)
        {
            bool wheelNeedsUpdate = renroTorSteeringWheel.FirmwareVersion.UpdateState == UpdateState.OutDated;
            if(wheelNeedsUpdate)
            {
                panelMenuFirmwareVersionTitleText.text = updateWithArgs.GetLocalizedString(localizedStringSteeringWheel.GetLocalizedString());
            }
            else
            {
                panelMenuFirmwareVersionTitleText.text = isUpToDateWithArgs.GetLocalizedString(localizedStringSteeringWheel.GetLocalizedString());
            }
            // The localized "version" label and the version's presentable string are joined with
            // no separator added here.
            panelMenuFirmwareVersionText.text = localizedStringVersion.GetLocalizedString() + renroTorSteeringWheel.FirmwareVersion.PresentableString;

            panelMenuFirmwareVersionButton.interactable = wheelNeedsUpdate;
            // Old listeners are removed first so that repeated rebinds don't stack several update
            // handlers on one click.
            panelMenuFirmwareVersionButton.onClick.RemoveAllListeners();
            panelMenuFirmwareVersionButton.onClick.AddListener(UpdateFirmwareOnCurrentSteeringWheel);
        }
        else
        {
            panelMenuFirmwareVersionButton.interactable = false;
        }

    }

    void UnsubscribeFromDevice()
    {
        if (renroTorSteeringWheel == null)
        {
            return;
        }
        renroTorSteeringWheel.InputHolderChangedEvent -= OnInputHolderChanged;
    }

    private bool inputHolderChanged;

    /// <summary>
    /// Only stores the holder and raises a flag; listeners are called later from Update.
    /// </summary>
    private void OnInputHolderChanged(object sender, SteeringWheelInputHolder e)
    {
        _inputHolder = e;
        inputHolderChanged = true;
    }

    public RenroTorSteeringWheel GetCurrentRenroTorSteeringWheel()
    {
        return renroTorSteeringWheel;
    }

    public SteeringWheelInputHolder GetInputHolder()
    {
        return _inputHolder;
    }

    public static Color ApplyBrightnessFactorToColor(Color color, float sliderValue, float brightnessMinFactor)
    {

        // Any colour with zero red, green and blue, Color.clear included, goes to the else branch
        // and only has its alpha changed.
        if (color != Color.clear && (color.r != 0 || color.g != 0 || color.b != 0))
        {
            Color.RGBToHSV(color, out float h, out float s, out float v);

            // The HSV value is scaled by the slider and then passed to
            // NormalizationUtil.GetRawValue with brightnessMinFactor and 1. Example: pure red
            // (1,0,0) at slider 0.5 gives h=0, s=1 and an input of 0.5.
            v = NormalizationUtil.GetRawValue(v * sliderValue, brightnessMinFactor, 1f);

            Color newColor = Color.HSVToRGB(h, s, v);
            // The alpha always carries the slider value, for both the recoloured and the unchanged
            // colour.
            newColor.a = sliderValue;
            return newColor;
        }
        else
        {
            color.a = sliderValue;
        }
        return color;

    }

    /// <summary>
    /// For a colour that already has a brightness applied (a stored LED colour): the brightness
    /// replaces the old one instead of scaling it again. Black (an LED switched off) stays black.
    /// </summary>
    public static Color ApplyBrightnessFactorToSavedColor(Color savedColor, float sliderValue, float brightnessMinFactor)
    {
        bool off = savedColor.r == 0 && savedColor.g == 0 && savedColor.b == 0;
        // A lit colour is first converted back to its full-value LED colour so that the new
        // brightness is applied once, not on top of the stored one.
        Color fullValue = off ? savedColor : ColorUnityColorToLEDConversionUtil.GetLEDColor(ColorUnityColorToLEDConversionUtil.GetUncompensatedLedColorWithFullValue(savedColor));
        return ApplyBrightnessFactorToColor(fullValue, sliderValue, brightnessMinFactor);
    }

    private void UpdateFirmwareOnCurrentSteeringWheel()
    {
        DialogBoxHandler.instance.SpawnUserAskDialog(firmwareUpdateTitle.GetLocalizedString(), firmwareUpdateDialogText.GetLocalizedString("steering wheel's"), () =>
        {
            // The null-conditional call matters because the wheel may have been unplugged while
            // the dialog was open.
            renroTorSteeringWheel?.UpdateFirmware();
        }, firmwareUpdateOkButtonText, firmwareUpdateCancelButtonText);
    }

    public void AddNewSteeringWheelAction(Action action)
    {
        // The register methods below do no duplicate check, so an action added twice runs twice.
        newSteeringWheelActions.Add(action);
    }

    public void AddPanelEnableAction(Action action)
    {
        OnPanelEnableActions.Add(action);
    }

    public void AddPanelDisableAction(Action action)
    {
        OnPanelDisableActions.Add(action);
    }

    public void AddInputHolderChangedAction(Action<SteeringWheelInputHolder> action)
    {
        onInputHolderChangedActions.Add(action);
    }

    public void RemoveInputHolderChangedAction(Action<SteeringWheelInputHolder> action)
    {
        // List.Remove deletes only the first matching delegate.
        if (onInputHolderChangedActions.Contains(action))
        {
            onInputHolderChangedActions.Remove(action);
        }
    }

    public bool SubPanelLedRoutineAllowedToRun(GameObject panelGameObject)
    {
        // Sub-panel LED routines may run only while no sim is active, the application has focus,
        // the panel is active in the hierarchy and no save or profile application is in progress.
        return GlobalData.SimRunning == Sim_ID.None && Application.isFocused && panelGameObject.activeInHierarchy && SaveRoutineRunning == false;
    }
    
    public void ImportSettings()
    {

        // The texts are read through Instance rather than this; with the singleton rule these are
        // the same object. The import runs only if the user accepts.
        DialogBoxHandler.instance.SpawnUserAskDialog(Instance.fileBrowserImportTitleText.GetLocalizedString(), Instance.userDialogAskWarningText.GetLocalizedString(), () =>
        {
            XMLImportExportService.ImportXML(SimDeviceType.SteeringWheel, XmlImportExportType.Profile);
        }, Instance.userDialogAskAcceptText, Instance.userDialogAskCancelText);

    }

    public void ExportCurrentSettings()
    {
        if (renroTorSteeringWheel == null)
        {
            return;
        }

        // The export profile is built from the bound wheel's current state; with no wheel bound
        // nothing is exported.
        XMLImportExportService.ExportXml(new RenroTorSteeringWheelProfileXML(renroTorSteeringWheel), SimDeviceType.SteeringWheel, setDefaultFolderToWheel: true, importType: XmlImportExportType.Profile);
    }

    public void StartSaveRoutine(System.Guid profileGuid)
    {
        // Requests are dropped, not queued, while a save is running or the panel is not ready.
        if (saveRoutineRunning || readyToSave == false)
        {
            return;
        }

        StartCoroutine(SaveRoutine(profileGuid));
    }

    private IEnumerator SaveRoutine(System.Guid profileGuid)
    {
        if (renroTorSteeringWheel == null)
        {
            yield break;
        }

        saveRoutineRunning = true;
        // The fixed half-second delay comes before the queue check, so a save always takes at
        // least 0.5 s.
        yield return new WaitForSeconds(0.5f);

        // Waits until every queued file/device task has finished, so the profile stores values the
        // wheel has actually applied. A wheel unplugged meanwhile is not saved.
        while (renroTorSteeringWheel != null && renroTorSteeringWheel.SafeFileHandleDAO.IsQueueEmptyAndTasksDone() == false)
        {
            yield return new WaitForEndOfFrame();
        }
        
        if (renroTorSteeringWheel != null)
            SteeringWheelProfileManager.SetSettingsToProfileAndSave(SteeringWheelProfileManager.GetGuidForDefaultProfile(renroTorSteeringWheel), renroTorSteeringWheel);

        saveRoutineRunning = false;
    }

    /// <summary>
    /// Polls one status packet, then waits two end-of-frame yields; it stops when the wheel
    /// reference becomes null.
    /// </summary>
    private IEnumerator GetStatusEveryFrame()
    {
        if (renroTorSteeringWheel == null)
        {
            yield break;
        }

        statusUpdateRoutineRunning = true;

        while (renroTorSteeringWheel != null)
        {
            // During a save or profile application no status request is sent, but the loop keeps
            // running so polling resumes afterwards.
            if (saveRoutineRunning)
            {
                yield return new WaitForEndOfFrame();
                continue;
            }

            renroTorSteeringWheel.communicationService.GetStatusPacketWithAction();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
        }

        statusUpdateRoutineRunning = false;
    }

    private IEnumerator ApplyProfileToCurrentSteeringWheel(RenroTorSteeringWheelProfileXML profileXML)
    {
        if (renroTorSteeringWheel == null)
        {
            yield break;
        }

        // The flag is raised before applying so that polling and sub-panel LED routines keep off
        // the wheel while the profile is written.
        saveRoutineRunning = true;

        renroTorSteeringWheel.ApplyProfile(profileXML, true);

        while (renroTorSteeringWheel != null && renroTorSteeringWheel.SafeFileHandleDAO.IsQueueEmptyAndTasksDone() == false)
        {
            yield return new WaitForEndOfFrame();
        }

        saveRoutineRunning = false;
        // OnPanelEnable reloads the panel from the new values. The save runs afterwards because
        // OnPanelEnable sets readyToSave to true; a wheel unplugged meanwhile is not saved.
        OnPanelEnable();

        if (renroTorSteeringWheel != null)
            StartSaveRoutine(renroTorSteeringWheel.currentProfileGuid);

    }

    private void SubscribeToButtonModeToggleActions()
    {
        // The toggle is flipped back at once, and the requested state is shown again only if the
        // user confirms the dialog. On cancel it stays reverted and no descriptor command is sent.
        wheelButtonModeToggle.AddToToggleButtonDelegate((bool state) => {
            wheelButtonModeToggle.SetButtonState(!state, true);
            DialogBoxHandler.instance.SpawnUserAskDialog(UserDialogWheelLegacyTitle, UserDialogWheelLegacyText, userDialogAskAcceptText, userDialogAskCancelText, () => {
                    if (state)
                    {
                        OnSetHidDescType(SteeringWheelDescriptorType.ThreeGamepads);
                    }
                    else
                    {
                        OnSetHidDescType(SteeringWheelDescriptorType.OneGamepad);
                    }
                    wheelButtonModeToggle.SetButtonState(state, true);

            });
        });
    }

    public void OnSetHidDescType(SteeringWheelDescriptorType type)
    {
        // The device manager is queried again here instead of using the bound field, and the
        // command goes to the first wheel found; with none connected nothing happens.
        var simWheels = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();
        if (simWheels.Count == 0)
            return;

        simWheels[0].communicationService.SetHidDescriptorTypeWithAction(type);
    }
}
