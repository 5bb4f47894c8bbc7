/*
 * Connects the wheelbase settings panel to the first wheelbase that GlobalDeviceManager reports.
 * It passes toggle, slider, dropdown, LED-colour and button actions to that device, and shows the
 * device's state back in the UI. Device events and most UI callbacks only raise flags
 * (profileChanged, hightorqueChanged, forceSliderUpdateOnGUI). Update consumes the first two each
 * frame, and OnGUI turns the slider flag into one end-of-frame ForceUpdateAllSliders pass, so many
 * requests within a frame lead to a single refresh. A coroutine started in Start runs every
 * quarter second: it searches for a wheelbase when none is held, drops it on disconnect, and
 * refreshes warnings, status text, save buttons and the default-preset radio. InitializeMediator
 * adds UI callbacks once, and resets slider ranges and the revert snapshot whenever a different
 * wheelbase becomes first in the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuavaVex;
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.MelteNo;
using QuavaVex.MelteNo.Manager;
using Assets.Race_Hub_Scripts.MelteNo;
using Assets.Race_Hub_Scripts.MelteNo.DataObjects;
using Assets.Race_Hub_Scripts.MelteNo.DataObjects.StatusHolders;
using Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Assets.Race_Hub_Scripts.MelteNo.Devices.Wheelbase;
using Assets.Race_Hub_Scripts.MelteNo.Unity;
using Assets.Race_Hub_Scripts.Util;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.Wheelbase;
using ServicesAndManagers.ProfileManagers;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Random = UnityEngine.Random;

/// <summary>
/// Scene-bound MonoBehaviour whose public fields are wired in the editor. Only one wheelbase is
/// mediated at a time, and its profiles are addressed by the same index in the device list, the
/// dropdown and the snapshot lists.
/// </summary>
public class WheelbaseDataMediator : MonoBehaviour
{
    /// <summary>
    /// Read only in debug builds, by CheckAndUpdateWarningStates, which then shows the follow-error
    /// motor fault warning regardless of what the device reports.
    /// </summary>
    [SerializeField]
    private bool TestMode = false;
    
    /// <summary>
    /// Seconds that SaveConfirmedWait and ResetButtonConfirmedWait wait for the device before they
    /// show a timed-out dialog, unlock input and close all content panels.
    /// </summary>
    public float timeOutTime = 15.0f;
    
    /// <summary>
    /// Dropdown item indices match indices into renroTorWheelbase.profiles, because
    /// PopulateDropDownProfiles adds one item per profile in list order.
    /// </summary>
    public DropDownDataHandler dropDownDataHandler = new DropDownDataHandler();
    
    /// <summary>
    /// Fed every frame from UpdateCenterCalibrationGraphics with the wheel's X input and the
    /// current profile's max angle setting.
    /// </summary>
    public CenterCalibrationHandler centerCalibrationHandler = new CenterCalibrationHandler();
    
    public LocalizedString newProfileNameDialogText;
    public LocalizedString highTorqueWarningTitle;
    public LocalizedString highTorqueWarningSubTitle;
    public LocalizedString highTorqueWarningContentTitle;
    public LocalizedString highTorqueWarningContent;
    
    public LocalizedString advancedToggleWarningTitle;
    public LocalizedString advancedToggleWarningText;
    public LocalizedString advancedToggleYesText;
    public LocalizedString advancedToggleNoText;
    
    public LocalizedString safetyTorqueWarningTitle;
    public LocalizedString safetyTorqueWarningContent;

    public LocalizedString firmwareUpdateOkButtonText;
    public LocalizedString firmwareUpdateCancelButtonText;
    public LocalizedString firmwareUpdateTitle;
    public LocalizedString firmwareUpdateDialogText;
    
    public LocalizedString updateWithArgs;
    public LocalizedString isUpToDateWithArgs;
    public LocalizedString localizedStringWheelbase;
    public LocalizedString localizedStringVersion;
    
    public Button buttonSaveChanges;
    public Button buttonSaveChangesNew;
    public Button buttonSaveAsNew;
    public Button buttonCopy;
    public Button buttonReset;
    public Button buttonResetColor;
    public Button buttonDefaultPreset;
    public RadioButtonGroup radioButtonDefaultPreset;
    
    public Button buttonAddProfileAsOverride;
    public Button buttonAddProfileAsNew;
    public Button buttonExportProfile;
    
    public GameObject inputLocker;
    
    public Text PanelMenuTitleText;
    
    public TMP_Text textFirmwareVersion;
    
    public TMP_Text textFirmwareVersionTitle;
   
    public Button buttonUpdateFirmware;
    
    [FormerlySerializedAs("updateFirmwareInfoArea")]
    public GameObject infoBoxWarningArea;
    
    public PanelMenuHandler panelMenuHandler;
    
    public TextMeshProUGUI leftPanelStatusText;
    public ToolTipInstantiator leftPanelStatusTooltip;
    public LocalizedString leftPanelStatusHighTorque;
    public LocalizedString leftPanelStatusLowTorque;
    public LocalizedString leftPanelStatusStandby;
    public LocalizedString leftPanelStatusTorqueOff;
    /// <summary>
    /// Elapsed wait time of the running save or reset wait. SaveConfirmedWait measures it from
    /// Time.time at the start; ResetButtonConfirmedWait adds Time.deltaTime per frame. Both reset
    /// it to 0 before waiting.
    /// </summary>
    public float timeOutTimeCurrent;

    public ProductLEDGraphicsColorHandler LEDColorHandler;
    
    public ToggleButtonDataHandler toggleButtonHighTorque;
    public ToggleButtonDataHandler toggleButtonAdvancedTorque; 
    public ToggleButtonDataHandler toggleButtonNotificationDeviceStart;
    public ToggleButtonDataHandler toggleButtonNotificationTorqueClipping;
    public ToggleButtonDataHandler toggleButtonNotificationResonanceReduction;
    public ToggleButtonDataHandler toggleButtonNotificationAll;
    public ToggleButtonDataHandler toggleButtonNotificationLed;
    public ToggleButtonDataHandler toggleButtonLedOn;
    
    /// <summary>
    /// SetTorqueInteractableState sets enabled to true on each group when the selected profile
    /// index is below ReadOnlyProfilesCount, and to false otherwise.
    /// </summary>
    public List<CanvasGroup> torqueCanvasGroups;
    /// <summary>
    /// Single-setting sliders. Each one writes its backEndEnum setting to the current profile on
    /// drag end and is refreshed from the profile by UpdateSliderValue.
    /// </summary>
    public SliderDataHandler<WheelbaseProfileSettings>[] sliderDataHandlersProfile;

    /// <summary>
    /// Multi-handler sliders. SetSlewRateSliderRange gives slew-rate ranges only to holders that
    /// contain addr_slew_rate_limit, while ForceUpdateAllSliders fills every holder from the
    /// slew-rate setting.
    /// </summary>
    public SliderDataHandlerMultiHolder<WheelbaseProfileSettings>[] sliderDataHandlersMultiProfile;
    /// <summary>
    /// Simple-mode sliders, each keyed by a SimpleUISetting identification. Drag end stores the
    /// simple value, and the raw-range callback writes the real profile settings.
    /// </summary>
    public SliderDataHandlerMultiHolderWithIdenfication<WheelbaseProfileSettings, WheelbaseProfile.SimpleUISetting>[]
        sliderDataHandlersMultiProfileSimple;

    [SerializeField]
    private SliderDataHandlerMultiHolder<SafetySliderSetting>[] sliderDataHandlerSafetySettings;
    
    /// <summary>
    /// Overall force (main gain) sliders. SetOverallForceSliderRange requires these holders to
    /// contain only addr_main_gain handlers and stops at the first holder that does not.
    /// </summary>
    public SliderDataHandlerMultiHolder<WheelbaseProfileSettings>[] sliderDataHandlersOverallForce;

    public ContentPanelHandler contentPanelHandler;
    
    /// <summary>
    /// Current device. It is null until GetFirstWheelbase finds one, and the status coroutine sets
    /// it back to null on disconnect, so most members check it first.
    /// </summary>
    private RenroTorWheelbase renroTorWheelbase;
    private List<RenroTorWheelbase> renroTorWheelbaseList = null;

    /// <summary>
    /// Delegates built once in SubscribeToDropdownActions and handed to the dropdown; each receives
    /// a dropdown item index, which equals a profile index.
    /// </summary>
    private System.Action<int> currentSelectAction;
    private System.Action<int> currentTrashAction;
    private System.Action<int, string> currentRenameAction;
    private System.Action<string> currentAddAction;
    
    /// <summary>
    /// Set by the device's ProfileChangedEvent and consumed on the next Update by
    /// CheckProfileChanged, which does the UI rebuild on the main loop.
    /// </summary>
    private bool profileChanged;
    /// <summary>
    /// True when GetFirstWheelbase found a device different from the held one;
    /// CheckWheelBaseChanged then runs InitializeMediator once and clears it.
    /// </summary>
    private bool wheelbaseHasChanged;
    
    /// <summary>
    /// Per-profile settings snapshot used by ResetCurrentProfile to revert. It is refreshed on
    /// initialisation, on every handled profile change and after a confirmed save.
    /// </summary>
    private List<WheelbaseProfile> currentProfilesCopy = new List<WheelbaseProfile>();
    /// <summary>
    /// Scratch copy for SaveProfileAs, so that renaming the profile to be added does not touch the
    /// device's own profile objects.
    /// </summary>
    private List<WheelbaseProfile> currentProfilesCopySave = new List<WheelbaseProfile>();

    /// <summary>
    /// Held true while a save or reset wait runs, so Save, Save As and center calibration return
    /// early instead of starting a second operation.
    /// </summary>
    private bool currentlySaving;
    /// <summary>
    /// Lets CheckSliderValueDirtyState request one slider refresh for a dirty read-only profile
    /// right after a selection; it is cleared once a dirty profile has been checked.
    /// </summary>
    private bool newProfileSelection;
    /// <summary>
    /// Last advanced/simple panel state applied. SetTorqueSliderMenuState returns early when asked
    /// for the same state, so panels are not toggled and the dropdown is not marked edited twice.
    /// </summary>
    private bool lastTorqueSliderMenuState;
    /// <summary>
    /// This flag and the next one together make ForceUpdateAllSliders replay pointer-up on the
    /// simple sliders once, after the user confirms a switch to simple mode.
    /// </summary>
    private bool advancedModeHasChanged;
    private bool simpleModeSliderShouldBeApplied;
    /// <summary>
    /// Makes sure UI callbacks are added only once, even though InitializeMediator runs again for
    /// each newly found wheelbase.
    /// </summary>
    private bool subscribedToUIEvents;
    /// <summary>
    /// Set only for HighTorqueModeChangedEvent raised by the held wheelbase; CheckHighTorqueChanged
    /// recomputes the force range and clears it.
    /// </summary>
    private bool hightorqueChanged;
    /// <summary>
    /// True between WheelbaseOnEnable and WheelbaseOnDisable. OnWheelbaseProfileAdded ignores
    /// imported profiles while it is false.
    /// </summary>
    private bool wheelbasePanelEnabled;

    /// <summary>
    /// Slider refresh request. OnGUI clears it and starts one ForceSliderUpdateRoutine, so any
    /// number of requests in a frame become one refresh.
    /// </summary>
    private bool forceSliderUpdateOnGUI;

    /// <summary>
    /// Chosen by which import button was pressed and read when the import event arrives: true
    /// replaces the current profile, false adds a new one. Both paths clear it afterwards.
    /// </summary>
    private bool profileImportOverride;
    
    public GameObject slidersNormalPanel;
    public GameObject slidersAdvancedPanel;
    public CanvasGroup canvasGroupLed;
    public WarningUIHandler warningUIHandler;
    public WarningUIHandler warningUIHandlerHighTorque;
    public List<WarningUIObject<WheelbaseMotorFaultBits>> warningMotorFaults;
    public List<WarningUIObject<WheelbaseSMPFaults>> warningSMPFaults;
    public List<WarningUIObject<WheelbaseSystemStatus>> warningSystemFaults;
    public List<WarningUIObject<WheelbaseSimucubeStatusBits>> warningStatusBits;
    public List<WarningUIObject<WheelbaseSimucubeStatusBits>> warningStatusBitsHighTorque;

    private void Awake()
    {
        SetTorqueSliderMenuState(false);
    }

    /// <summary>
    /// Entry point when the panel opens. It finds the first wheelbase, reinitialises only if it
    /// differs from the held one, and returns early, with input still locked, when there is none or
    /// it is not connected. Each successful call subscribes to the device's profile and high-torque
    /// events, and WheelbaseOnDisable removes them.
    /// </summary>
    public void WheelbaseOnEnable(bool noWarning = false)
    {
        //Main application start point. 
        //Here we set everything up that wasn't connected in the editor. Because doing it in editor can get heavy with larger scenes.
        //we need to connect a few events to the right receiver
        
        wheelbasePanelEnabled = true;
        
        GetFirstWheelbase(noWarning);
        CheckWheelBaseChanged(); //this means that we only initialize when the found wheelbase changes.
       
        if (renroTorWheelbase == null || !renroTorWheelbase.connected)
        {
            return;
        }
       
        // Input is unlocked only after a connected wheelbase is present, so the panel cannot be
        // used with no device behind it.
        inputLocker.SetActive(false);        
       
        // A simple profile shows the simple slider panel, and an advanced one shows the advanced
        // panel.
        SetTorqueSliderMenuState(!GetCurrentWheelbaseProfile().IsSimple);
        
        CheckToggleStates();

        CheckButtonDirtyState();

        PanelMenuTitleText.text = renroTorWheelbase.GetDeviceUiName();
        
        RePopulateDropDownProfiles();
        // Both handlers only set flags; the real work happens in Update so that UI changes stay on
        // the main loop.
        renroTorWheelbase.ProfileChangedEvent += OnProfileChanged;
        renroTorWheelbase.HighTorqueModeChangedEvent += OnHighTorqueChangedEvent;
        
        PanelProductGraphicsHandler.ActivateCurrentDevice(renroTorWheelbase.GetDeviceIdentifier(), false);
        
        UpdateLEDColorHandlerUI();
        
        CheckButtonAddProfileState();
    }

    /// <summary>
    /// Clears the panel flag before the null check, so imports are refused even when no wheelbase
    /// was ever found.
    /// </summary>
    public void WheelbaseOnDisable()
    {
        wheelbasePanelEnabled = false;
        
        if (renroTorWheelbase == null)
        {
            return;
        }
        
        renroTorWheelbase.ProfileChangedEvent -= OnProfileChanged;
        renroTorWheelbase.HighTorqueModeChangedEvent -= OnHighTorqueChangedEvent;
    }

    private void OnApplicationQuit()
    {
    }
    
    /// <summary>
    /// Status text and the high-torque warning stay hidden until the status coroutine fills them.
    /// The profile manager event is static, so imports reach this mediator through
    /// OnWheelbaseProfileAdded.
    /// </summary>
    private void Start()
    {
        warningUIHandlerHighTorque.WarningDisable();
        leftPanelStatusText.text = "";
        leftPanelStatusText.gameObject.SetActive(false);
        leftPanelStatusTooltip.toolTipEnabled = false;
        StartCoroutine(PeriodicStatusUpdateRequest());

        WheelbaseProfileManager.profileAddedEvent += OnWheelbaseProfileAdded;
    }

    //Run Constantly with direct data coming from the wheelbase
    private void Update()
    {
        // Skips the frame while there is no device or communication service, or while the device
        // is reinitialising, for example during a settings reset.
        if (renroTorWheelbase == null || renroTorWheelbase.communicationService == null || renroTorWheelbase.initializingCurrently)
        {
            return;
        }
        // so there is a real chance to get wheelbase object destroyed here - so we need to make sure that we have slot wheelbase beffor we do this
        //first run on runs if prfiles have updated and newe needs to be updated
        //then we rund a pase if we are beginning to have a wheelbase
        //then we count on the events from wheelbase asetekmaingui to keep this updated

        UpdateCenterCalibrationGraphics();
        // Runs before the high-torque check, so the rebuilt profile UI and the recomputed force
        // range can both fold into the same pending slider refresh.
        CheckProfileChanged();
        CheckHighTorqueChanged();
    }

    /// <summary>
    /// OnGUI can run several times per frame. The flag is cleared before the coroutine starts, so
    /// each request starts only one refresh.
    /// </summary>
    private void OnGUI()
    {
        //this works ao ensure that it happens only every once evne when calls are recevived more times.
        //do not remove as it will reduce refreshnumber significantly
        if (forceSliderUpdateOnGUI)
        {
            if (renroTorWheelbase == null)
            {
                Debug.LogWarning("No wheelbase found. Can't do a slider update.");
                forceSliderUpdateOnGUI = false;
                return;
            }
        
            forceSliderUpdateOnGUI = false;
            StartCoroutine(ForceSliderUpdateRoutine());
        }
    }
    
    //every time a new wheelbase is added we need to initialize the mediator. Otherwise we just check for profile and wheelbase changes. Quite heavy if the UI needs a lot of refreshing.
    private void InitializeMediator()
    {
        // UI callbacks are added only once for the life of this component; later wheelbase changes
        // only reset ranges, data and snapshots below.
        if (subscribedToUIEvents == false)
        {
            SubscribeToToggleButtonActions();
            SubscribeToDropdownActions();
            SubscribeToSliderEvents();
            SubscribeToLEDColorActions();
            SubscribeToButtonActions();
            subscribedToUIEvents = true;
        }
        
        if (renroTorWheelbase == null)
        {
            return;
        }

        // set up ranges
        SetOverallForceSliderRange();
        SetSlewRateSliderRange();
        
        if (renroTorWheelbase != null)
        {
            newProfileSelection = true;
            RePopulateDropDownProfiles();
            CheckSliderValueDirtyState();
            CheckButtonDirtyState();
            // Takes the revert snapshot from the new device's profiles, so ResetCurrentProfile
            // goes back to what this device held on connection.
            CopyProfiles(renroTorWheelbase.profiles, currentProfilesCopy);
            SetFirmwareUpdateButtonState();
        }
        
        LEDColorHandler.Init();
        UpdateLEDColorHandlerUI();

        // Turns high torque on automatically only when the user setting asks for it; switching
        // high torque off through SetHighTorqueState clears that setting.
        if (renroTorWheelbase.HighTorqueModeOn == false)
        {
            bool autoHightorque = SettingsManager.GetBoolSetting(RaceHubSettingsBool.WheelbaseAutoEnableHighTorque);
            if (autoHightorque)
            {
                renroTorWheelbase.communicationService.ActivateHighTorqueWithAction();
            }
        }

        // The LED panel menu button is disabled for the LaPrima device class and enabled for every
        // other class.
        if (renroTorWheelbase.GetDeviceIdentifier().DeviceClass == SimDeviceClass.LaPrima)
        {
            panelMenuHandler.SetPanelMenuButtonEnabledState(WheelbasePanelMenuType.LED,false);
        }
        else
        {
            panelMenuHandler.SetPanelMenuButtonEnabledState(WheelbasePanelMenuType.LED,true);
        }
    }
    
    /// <summary>
    /// Waits until the end of the frame, so the profile index and the values read are the ones left
    /// after all of this frame's updates.
    /// </summary>
    private IEnumerator ForceSliderUpdateRoutine()
    {
        yield return new WaitForEndOfFrame();
        
        ForceUpdateAllSliders(renroTorWheelbase.CurrentProfile);
        forceSliderUpdateOnGUI = false;
    }
    
    /// <summary>
    /// Runs for the life of the component, four times a second. Each tick does one of four things:
    /// searches when no device is held, drops the device on disconnect, hides status when there is
    /// no communication service, or, outside firmware updates, refreshes status and the UI that
    /// depends on it.
    /// </summary>
    private IEnumerator PeriodicStatusUpdateRequest()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.25f);
            
            if (renroTorWheelbase == null)
            {
                warningUIHandler.WarningDisable();
                infoBoxWarningArea.SetActive(false);
                warningUIHandlerHighTorque.WarningDisable();
                leftPanelStatusText.gameObject.SetActive(false);
            
                // Looking for a wheelbase does not open the panel: imports stay with an open panel.
                var panelEnabled = wheelbasePanelEnabled;
                WheelbaseOnEnable(true);
                wheelbasePanelEnabled = panelEnabled;
                
                continue;
            }

            // Dropping the reference makes the next tick search again, so a reconnected or
            // different wheelbase is picked up there.
            if (renroTorWheelbase.connected == false)
            {
                renroTorWheelbase = null;
                warningUIHandler.WarningDisable();
                infoBoxWarningArea.SetActive(false);
                warningUIHandlerHighTorque.WarningDisable();
                leftPanelStatusText.gameObject.SetActive(false);
                continue;
            }

            if (renroTorWheelbase.communicationService == null) //this devices status is validated multiple times, so just in case it is disconnected in the middle
            {
                leftPanelStatusText.gameObject.SetActive(false);
                continue;
            }
            
            // No status requests are sent while firmware is updating, so the panel's warnings and
            // buttons keep their last state during the update.
            if (!SoftwareUpdateService.IsUpdatingFirmware)
            {
                renroTorWheelbase.communicationService.RequestStatusUpdateWithAction(0, true);
                    
                CheckAddAllowedState();
                        
                // The device's unsaved-settings bit, not the profile's Dirty flag, decides whether
                // the save and reset controls are shown.
                if (renroTorWheelbase[WheelbaseSimucubeStatusBits.UNSAVED_SETTINGS_BIT].Status)
                {
                    ResetButtonState();
                    EnableSaveButtons();
                }
                else
                {
                    ResetButtonState();
                    buttonCopy.gameObject.SetActive(true);
                }

                CheckAndUpdateWarningStates();
                    
                UpdateWheelbaseStatusText();
                
                CheckAndUpdateDefaultProfile();
            }
        }
    }

    /// <summary>
    /// Radio button 0 is on exactly when the current profile index equals the device's default
    /// profile index.
    /// </summary>
    private void CheckAndUpdateDefaultProfile()
    {
        var current = renroTorWheelbase.CurrentProfile == renroTorWheelbase.DefaultProfileIndex;
        radioButtonDefaultPreset.radioButtons[0].SetRadioButtonStateWithBool(current);
    }

    /// <summary>
    /// Chooses one status line by priority: power stage forced off, then servo standby, then high
    /// or low torque. For example, standby with high torque on shows the standby text. The tooltip
    /// is enabled only for the first two states.
    /// </summary>
    private void UpdateWheelbaseStatusText()
    {
        var hightorque = renroTorWheelbase.HighTorqueModeOn;

        var standby = renroTorWheelbase.statusBitsDict[WheelbaseSimucubeStatusBits.SERVO_STANDBY_BIT].Status;
        
        var powerStageForcedOff = renroTorWheelbase.motorFaultBitsDict[WheelbaseMotorFaultBits.FLT_PSTAGE_FORCED_OFF].Status;
        
        if (powerStageForcedOff)
        {
            leftPanelStatusText.text = leftPanelStatusTorqueOff.GetLocalizedString();
            leftPanelStatusTooltip.toolTipEnabled = true;
        }
        else if (standby)
        {
            leftPanelStatusText.text = leftPanelStatusStandby.GetLocalizedString();
            leftPanelStatusTooltip.toolTipEnabled = true;
        }
        else
        {
            if (hightorque)
            {
                leftPanelStatusText.text = leftPanelStatusHighTorque.GetLocalizedString();
                leftPanelStatusTooltip.toolTipEnabled = false;
            }
            else
            {
                leftPanelStatusText.text = leftPanelStatusLowTorque.GetLocalizedString();
                leftPanelStatusTooltip.toolTipEnabled = false;
            }
        }
        leftPanelStatusText.gameObject.SetActive(true);
    }
    
    /// <summary>
    /// The update button is interactable only when the firmware is OutDated. Listeners are removed
    /// before one is added, so repeated initialisation does not stack handlers. With no firmware
    /// version, the texts keep their previous content.
    /// </summary>
    private void SetFirmwareUpdateButtonState()
    {
        //Update actions and set the state of the update button
        if (renroTorWheelbase.FirmwareVersion!=null)
        {
          bool state =renroTorWheelbase.FirmwareVersion.UpdateState == UpdateState.OutDated;
          if (state)
          {
              textFirmwareVersionTitle.text =  updateWithArgs.GetLocalizedString(localizedStringWheelbase.GetLocalizedString());
          }
          else
          {
              textFirmwareVersionTitle.text =  isUpToDateWithArgs.GetLocalizedString(localizedStringWheelbase.GetLocalizedString());
          }
          textFirmwareVersion.text =  localizedStringVersion.GetLocalizedString()+ renroTorWheelbase.FirmwareVersion.PresentableString;
          buttonUpdateFirmware.interactable = state;
          buttonUpdateFirmware.onClick.RemoveAllListeners();
          buttonUpdateFirmware.onClick.AddListener(UpdateFirmwareOnCurrentWheelbase);
          
        }
        else
        {
            buttonUpdateFirmware.interactable = false;
        }
    }
    
    /// <summary>
    /// Asks for confirmation first. The device may disconnect before the user confirms, which is
    /// why the update call goes through a null check.
    /// </summary>
    private void UpdateFirmwareOnCurrentWheelbase()
    {
        DialogBoxHandler.instance.SpawnUserAskDialog(
            firmwareUpdateTitle.GetLocalizedString(),
            firmwareUpdateDialogText.GetLocalizedString("wheelbase's"),
            () =>
            {
                renroTorWheelbase?.UpdateFirmware();
            },
            firmwareUpdateOkButtonText,
            firmwareUpdateCancelButtonText);
    }
    
    /// <summary>
    /// For each set bit, enables every warning object with that identifier through
    /// UpdateWarningState. The info area is switched on for any set bit, but it is switched off at
    /// the end when no matching warning object was found. For example, a set motor fault with no
    /// entry in warningMotorFaults leaves the area hidden.
    /// </summary>
    private void CheckAndUpdateWarningStates()
    {
        var updatedWarningHandlerHightorque = false;
        var updatedWarningHandler = false;
        
        //first we check high torque
        if (renroTorWheelbase[WheelbaseSimucubeStatusBits.HIGH_TORQUE_MODE_BIT].Status)
        {
            updatedWarningHandlerHightorque = UpdateWarningState(warningStatusBitsHighTorque, WheelbaseSimucubeStatusBits.HIGH_TORQUE_MODE_BIT,warningUIHandlerHighTorque);
        }
        
        //then we check status bits
        foreach (var bit in renroTorWheelbase.statusBitsDict)
        {
            if (bit.Value.Status)
            {
                infoBoxWarningArea.SetActive(true);
                if (UpdateWarningState(warningStatusBits, bit.Key,warningUIHandler))
                {
                    updatedWarningHandler = true;
                }
            }
        }
        
        //then we check the motor fault bits
        foreach (var bit in renroTorWheelbase.motorFaultBitsDict)
        {
           if (bit.Value.Status)
           {
               infoBoxWarningArea.SetActive(true);
               if (UpdateWarningState(warningMotorFaults, bit.Key, warningUIHandler))
               {
                    updatedWarningHandler = true;
               }
           }
        }
        
        //then we check the SMP fault bits
        foreach (var bit in renroTorWheelbase.SMPFaultsDict)
        {
            if (bit.Value.Status)
            {
                infoBoxWarningArea.SetActive(true);
                if (UpdateWarningState(warningSMPFaults, bit.Key,warningUIHandler))
                {
                    updatedWarningHandler = true;
                }
            }
        }
        
        //override test can overwrite what displays
        if (Debug.isDebugBuild)
        {
            if (TestMode)
            {
                infoBoxWarningArea.SetActive(true);
                if (UpdateWarningState(warningMotorFaults, WheelbaseMotorFaultBits.FLT_FOLLOWERROR, warningUIHandler))
                {
                    updatedWarningHandler = true;
                }

            }
        }
        
        //finally disable all inactive warning objects
        if (updatedWarningHandler == false)
        {
            infoBoxWarningArea.SetActive(false);
            warningUIHandler.WarningDisable();
        }

        if (updatedWarningHandlerHightorque == false)
        {
            warningUIHandlerHighTorque.WarningDisable();
        }
    }

    /// <summary>
    /// Rebuilds the dropdown, syncs the advanced toggle and panel, and takes a new revert snapshot
    /// after the device reports a profile change. If no profile can be read, it returns without
    /// clearing profileChanged, so the next frame tries again.
    /// </summary>
    private void CheckProfileChanged()
    {
        if (profileChanged)
        {
            dropDownDataHandler.DestroyAllMenuItems();
            PopulateDropDownProfiles();

            var currentProfile = GetCurrentWheelbaseProfile();
            if (currentProfile == null)
            {
                Debug.LogError("Current profile is null. Do you need to wait for the wheelbase to be ready?");
                return;
            }
            
            toggleButtonAdvancedTorque.SetToggleValue(!currentProfile.IsSimple);

            forceSliderUpdateOnGUI = true;
            // A profile change that comes from the device must not replay simple-slider values
            // onto it; only a user-confirmed switch to simple mode does that.
            simpleModeSliderShouldBeApplied = false;
            // Passes the profile's Dirty flag as setDropdownAsEdited, so switching panels for a
            // clean profile does not mark its dropdown item as edited.
            SetTorqueSliderMenuState(toggleButtonAdvancedTorque.GetToggleValue(), currentProfile.Dirty);
            CheckSliderValueDirtyState();
            CopyProfiles(renroTorWheelbase.profiles, currentProfilesCopy);
            
            profileChanged = false;
        }
    }
      
    /// <summary>
    /// High torque mode changes the overall force maximum, so the range is recomputed before the
    /// sliders are refreshed with it.
    /// </summary>
    private void CheckHighTorqueChanged()
    {
        if (hightorqueChanged)
        {
            SetOverallForceSliderRange();
            forceSliderUpdateOnGUI = true;
            hightorqueChanged = false;
        }
    }

    private void CheckWheelBaseChanged()
    {
        if (wheelbaseHasChanged) //only resubscribe changed profiles when wheelbase has changed.
        {
            InitializeMediator();
            wheelbaseHasChanged = false;
        }
    }

    /// <summary>
    /// Clears the target and adds one new WheelbaseProfile per source profile in the same order,
    /// copying each Settings value through SetSetting. Indices therefore match the device list, and
    /// later edits to device profiles do not reach the copy's settings.
    /// </summary>
    private void CopyProfiles(List<WheelbaseProfile> copyFrom, List<WheelbaseProfile> copyTo)
    {
        copyTo.Clear();

        foreach (var originalProfile in copyFrom)
        {
            var newProfile = new WheelbaseProfile();
            foreach (var wsSetting in originalProfile.Settings.Keys)
            {
                newProfile.SetSetting(wsSetting, originalProfile.Settings[wsSetting]);
            }
            copyTo.Add(newProfile);
        }
    }
    
    /// <summary>
    /// Only raises a flag; CheckProfileChanged does the rebuild on the next Update.
    /// </summary>
    private void OnProfileChanged(object sender, int index)
    {
        profileChanged = true;
    }

    /// <summary>
    /// Events from any other wheelbase instance are ignored, so only the held device triggers a
    /// range recompute.
    /// </summary>
    private void OnHighTorqueChangedEvent(object sender, bool state)
    {
        if (sender == renroTorWheelbase)
        {
            hightorqueChanged = true;
        }
    }

    /// <summary>
    /// Hides the save, reset and related buttons for a clean profile; a dirty profile leaves the
    /// button state unchanged.
    /// </summary>
    private void CheckButtonDirtyState()
    {
        if (!GetCurrentWheelbaseProfile().Dirty)
        {
            ResetButtonState();
        }
    }

    /// <summary>
    /// Always takes index 0 of the device list and compares device hash ids to detect a different
    /// device. An empty list leaves both the held reference and wheelbaseHasChanged untouched.
    /// </summary>
    private void GetFirstWheelbase(bool noWarning = false)
    {
        renroTorWheelbaseList = GlobalDeviceManager.GetAllDevicesOfType<RenroTorWheelbase>();

        if (renroTorWheelbaseList.Count > 0)
        {
            if (renroTorWheelbase != null)
            {
                wheelbaseHasChanged = renroTorWheelbase.GetDeviceHashId() != renroTorWheelbaseList[0].GetDeviceHashId(); //is the current wheelbase still the first in the list?
            }
            else
            {
                wheelbaseHasChanged = true;
            }
            
            renroTorWheelbase = renroTorWheelbaseList[0];
        }
    }

    /// <summary>
    /// Requests a HID input read every frame and draws the wheel at the latest report's X value,
    /// scaled against the current profile's max angle setting.
    /// </summary>
    private void UpdateCenterCalibrationGraphics()
    {
        if (renroTorWheelbase == null)
        {
            Debug.LogWarning("WheelbaseDataMediator - attempted to update center calibration graphics - renroTorWheelbase is null");
            return;
        }
        
        renroTorWheelbase.communicationService.ReadHidInputWithAction(true);
        var rotationInput = renroTorWheelbase.latestInputReport.Item1.X;
        var maxAngle = renroTorWheelbase.GetProfileSetting(renroTorWheelbase.CurrentProfile, WheelbaseProfileSettings.addr_max_angle);
        centerCalibrationHandler.SetWheelRotation(rotationInput, maxAngle);
    }
    
    /// <summary>
    /// Returns the current profile. When the index is past the end, it falls back to profile 0; for
    /// example, 3 profiles with CurrentProfile 3 gives profiles[0]. Without a wheelbase it returns
    /// a new placeholder that is in no list, so changes to it reach no device.
    /// </summary>
    private WheelbaseProfile GetCurrentWheelbaseProfile()
    {
        if (renroTorWheelbase == null)
        {
            Debug.LogWarning("Wheelbase Mediator can't get current wheelbase profile - Wheelbase is null - Returning fake profile.");

            return new WheelbaseProfile()
            {
                Name = "Profile not found"
            };
        }
        
        if (renroTorWheelbase.profiles.Count <= renroTorWheelbase.CurrentProfile)
        {
            Debug.LogError("Current wheelbase profile is out of range. Can't get it. returning first profile.");
            
            return renroTorWheelbase.profiles[0];
        }
        
        return renroTorWheelbase.profiles[renroTorWheelbase.CurrentProfile];
    }

    /// <summary>
    /// Sets each toggle from the device state. canvasGroupLed is enabled while the LEDs are off,
    /// the same as in the LED toggle callback.
    /// </summary>
    private void CheckToggleStates()
    {
        //HardwareConfig
        var highTorqueOn = renroTorWheelbase[WheelbaseSimucubeStatusBits.HIGH_TORQUE_MODE_BIT].Status;
        toggleButtonHighTorque.SetToggleValue(highTorqueOn);

        //Notifications
        var audibleNotificationsOn = renroTorWheelbase[WheelbaseHardwareSettingsBits.BIT_AUDIBLE_NOTIFICATIONS_ENA].Status;
        toggleButtonNotificationDeviceStart.SetToggleValue(audibleNotificationsOn);
        
        toggleButtonNotificationResonanceReduction.SetToggleValue(renroTorWheelbase.ResonanceReductionEnabled);
        toggleButtonNotificationTorqueClipping.SetToggleValue(renroTorWheelbase.TorqueSaturationSoundEnabled);
        
        toggleButtonAdvancedTorque.SetToggleValue(!GetCurrentWheelbaseProfile().IsSimple);
        
        forceSliderUpdateOnGUI = true;
        SetTorqueSliderMenuState(toggleButtonAdvancedTorque.GetToggleValue());
        
        var LEDStateOn = renroTorWheelbase.LedSetting == WheelbaseLedSettings.On;
        toggleButtonLedOn.SetToggleValue(LEDStateOn);
        canvasGroupLed.enabled = !LEDStateOn;
    }

    /// <summary>
    /// Turning high torque off also clears the auto-enable setting, so InitializeMediator will not
    /// switch it back on at the next connection.
    /// </summary>
    public void SetHighTorqueState(bool highTorqueEnabled)
    {
        if (renroTorWheelbase == null)
        {
            return;
        }
        
        if (highTorqueEnabled)
        {
            renroTorWheelbase.communicationService.ActivateHighTorqueWithAction();
        }
        else
        {
            renroTorWheelbase.communicationService.DisableHighTorqueModeWithAction();
            //if user disables high torque we want to disable auto high torque
            SettingsManager.SetBoolSetting(RaceHubSettingsBool.WheelbaseAutoEnableHighTorque, false);
        }
    }

    /// <summary>
    /// The local checkbox callback writes the auto-enable setting only when it differs. Confirming
    /// activates high torque; cancelling sets the toggle back to off.
    /// </summary>
    public void InitializeHighTorqueDialog()
    {
        void CheckBoxAction(bool state)
        {
            var setting = SettingsManager.GetBoolSetting(RaceHubSettingsBool.WheelbaseAutoEnableHighTorque);
            if (setting != state)
            {
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.WheelbaseAutoEnableHighTorque, state);
            }
        }

        DialogBoxHandler.instance.SpawnWarningUserAskDialog(
            () =>
            {
                SetHighTorqueState(true);
            },
            () =>
            {
                toggleButtonHighTorque.SetToggleValue(false);
            },
            CheckBoxAction,
            highTorqueWarningTitle,
            highTorqueWarningSubTitle,
            highTorqueWarningContentTitle,
            highTorqueWarningContent);
    }

    /// <summary>
    /// Adds one item per profile, passing whether the index is at or past ReadOnlyProfilesCount and
    /// the profile's Dirty flag. An out-of-range current index selects item 0 and skips updating
    /// the torque interactable state. Without a wheelbase, a single placeholder item is shown.
    /// </summary>
    private void PopulateDropDownProfiles()
    {
        if (renroTorWheelbase == null)
        {
            Debug.LogWarning("Wheelbase Mediator can't populate dropdown profiles. Wheelbase is null");
            dropDownDataHandler.DropDownMenuItemAdd(GetCurrentWheelbaseProfile().Name);
            dropDownDataHandler.SelectMenuItem(0, false);
            return;
        }
        
        for (var index = 0; index < renroTorWheelbase.profiles.Count; index++)
        {
            var profile = renroTorWheelbase.profiles[index];

            var name = profile.Name;
            
            dropDownDataHandler.DropDownMenuItemAdd(name, index >= RenroTorWheelbase.ReadOnlyProfilesCount, profile.Dirty);
        }

        if (renroTorWheelbase.CurrentProfile >= renroTorWheelbase.profiles.Count)
        {
            Debug.LogError("Wheelbase profile is out of range. Selecting first profile instead");
            dropDownDataHandler.SelectMenuItem(0, true);
        }
        else
        {
            dropDownDataHandler.SelectMenuItem(renroTorWheelbase.CurrentProfile, true);
            SetTorqueInteractableState(dropDownDataHandler.GetDropDownSelectedIndex() < RenroTorWheelbase.ReadOnlyProfilesCount);
        }
        
        CheckButtonAddProfileState();
    }

    /// <summary>
    /// Items are destroyed first, so repopulating does not duplicate entries.
    /// </summary>
    private void RePopulateDropDownProfiles()
    {
        dropDownDataHandler.DestroyAllMenuItems();
        PopulateDropDownProfiles();
    }
  
    private void SetTorqueInteractableState(bool state)
    {
        foreach (var panel in torqueCanvasGroups)
        {
            panel.enabled = state;
        }
    }

    /// <summary>
    /// Hides the save, save-as and reset buttons and disables save-new. The copy button is shown
    /// only while the dropdown has room: with a maximum allowed index of 9 and items 0 to 9
    /// present, 9 &lt;= 9 hides it.
    /// </summary>
    private void ResetButtonState()
    {
        buttonSaveChanges.gameObject.SetActive(false);
        buttonSaveChangesNew.interactable = false;
        buttonSaveAsNew.gameObject.SetActive(false);
        buttonReset.gameObject.SetActive(false);
        if (dropDownDataHandler.GetMaxIndexAllowedInDropdown() <= dropDownDataHandler.GetDropDownMenuItemMaxIndex())
        {
            buttonCopy.gameObject.SetActive(false);
            return;
        }

        buttonCopy.gameObject.SetActive(true);
    }
    
    /// <summary>
    /// The toggle first goes back to its old value, so a cancelled dialog or a refused read-only
    /// profile leaves it unchanged. ToggleAdvancedTorqueSettings sets the requested value only once
    /// the change goes ahead. Switching to simple mode (false) needs confirmation, and confirming
    /// flags the simple sliders to be applied.
    /// </summary>
    private void ToggleAdvancedTorqueSettingsStart(bool state)
    {
        //we do this so that if the event times out we still know we are in slider mode
        toggleButtonAdvancedTorque.SetToggleValue(!state);

        if (renroTorWheelbase != null && renroTorWheelbase.CurrentProfile < RenroTorWheelbase.ReadOnlyProfilesCount)
        {
            Debug.Log("Mode change isn't possible with a read-only profile.");
            return;
        }
        
        if (!state)
        {
            DialogBoxHandler.instance.SpawnUserAskDialog(
                advancedToggleWarningTitle.GetLocalizedString(),
                advancedToggleWarningText.GetLocalizedString(),
                () =>
                {
                    simpleModeSliderShouldBeApplied = true;
                    ToggleAdvancedTorqueSettings(state);
                },
                advancedToggleYesText,
                advancedToggleNoText);
        }
        else
        {
            ToggleAdvancedTorqueSettings(state);
        }
    }

    /// <summary>
    /// Switches the slider panels before checking for a wheelbase. The profile's simple state is
    /// stored as the opposite of the advanced toggle.
    /// </summary>
    private void ToggleAdvancedTorqueSettings(bool state)
    {
        SetTorqueSliderMenuState(state);
        toggleButtonAdvancedTorque.SetToggleValue(state);

        if (renroTorWheelbase == null)
        {
            Debug.LogWarning("No wheelbase found when attempting to toggle from/to simple/advanced mode.");
            return;
        }
        
        renroTorWheelbase.SetProfileSimpleState(renroTorWheelbase.CurrentProfile, !state);
        
        forceSliderUpdateOnGUI = true;
    }

    /// <summary>
    /// Switching high torque on goes through the warning dialog, while switching it off is applied
    /// directly. The notification toggles write straight to the device and check for a wheelbase
    /// first.
    /// </summary>
    private void SubscribeToToggleButtonActions()
    {
        //Advanced HighTorque
        toggleButtonHighTorque.AddToggleButtonDelegate((toggleState) =>
        {
            if (toggleState) //Check which way the toggle is going.
            {
                InitializeHighTorqueDialog();
            }
            else
            {
                SetHighTorqueState(false);
            }
        });

        //Toggle Advanced mode.
        toggleButtonAdvancedTorque.AddToggleButtonDelegate(ToggleAdvancedTorqueSettingsStart);
        
        //Notification Device start
        toggleButtonNotificationDeviceStart.AddToggleButtonDelegate((toggleState) =>
        {
            if (renroTorWheelbase == null)
            {
                Debug.LogWarning("No wheelbase found. Can't change setting.");
                return;
            }

            renroTorWheelbase[WheelbaseHardwareSettingsBits.BIT_AUDIBLE_NOTIFICATIONS_ENA] = new StatusHolderBool(toggleState);
        });
        
        //Notification Resonance Reduction
        toggleButtonNotificationResonanceReduction.AddToggleButtonDelegate((toggleState) =>
        {
            if (renroTorWheelbase == null)
            {
                Debug.LogWarning("No wheelbase found. Can't change setting.");
                return;
            }
            
            renroTorWheelbase.ResonanceReductionEnabled = toggleState;
        });
        
        //Notification Torque Clipping
        toggleButtonNotificationTorqueClipping.AddToggleButtonDelegate((toggleState) =>
        {
            if (renroTorWheelbase == null)
            {
                Debug.LogWarning("No wheelbase found. Can't change setting.");
                return;
            }
            
            renroTorWheelbase.TorqueSaturationSoundEnabled = toggleState;
        });

        //Notification All
        toggleButtonNotificationAll.AddToggleButtonDelegate((toggleState) =>
        {
            //Check which way the toggle is going.
            if (toggleState == false)
            {
                toggleButtonNotificationDeviceStart.SetToggleValue(false);
                toggleButtonNotificationResonanceReduction.SetToggleValue(false);
                toggleButtonNotificationTorqueClipping.SetToggleValue(false);
            }
            toggleButtonNotificationDeviceStart.SetToggleActiveState(toggleState);
            toggleButtonNotificationResonanceReduction.SetToggleActiveState(toggleState);
            toggleButtonNotificationTorqueClipping.SetToggleActiveState(toggleState);
        });
        
        // canvasGroupLed is enabled while the LEDs are off. The picker is refreshed after the
        // device setting changes, so the product graphic turns black when the setting is Off.
        toggleButtonLedOn.AddToggleButtonDelegate((togglestate) =>
        {
            canvasGroupLed.enabled = !togglestate;
            if (togglestate == false)
            {
                renroTorWheelbase.SetLedSetting(WheelbaseLedSettings.Off);
                UpdateLEDColorHandlerUI();
            }
            else
            {
                renroTorWheelbase.SetLedSetting(WheelbaseLedSettings.On);
                UpdateLEDColorHandlerUI();
            }
        });
    }

    /// <summary>
    /// Builds the four dropdown delegates once and hands them to the dropdown together; each works
    /// on the held wheelbase at the time of the call.
    /// </summary>
    private void SubscribeToDropdownActions()
    {
        currentSelectAction = index =>
        {
            //This will be where we select a profile.
            renroTorWheelbase.communicationService.SetActiveProfileWithAction(index);
            
            // The torque canvas groups are enabled for read-only profiles and disabled for
            // writable ones, matching PopulateDropDownProfiles.
            SetTorqueInteractableState(index < RenroTorWheelbase.ReadOnlyProfilesCount);
            
            newProfileSelection = true;
            CheckAndUpdateDefaultProfile();
            CheckButtonAddProfileState();
        };

        // Deleting shifts later indices down, so the previous selection is re-selected one lower
        // when it came after the deleted profile. For example, current 3 and delete 1 selects 2.
        // Deleting the selected profile itself is left to the profile-change flag path.
        currentTrashAction = index => { 
            //This will be where we delete a profile.
            var lastIndex = renroTorWheelbase.CurrentProfile;
            renroTorWheelbase.communicationService.DeleteProfileWithAction(index);
       
            if (lastIndex != index) //the mediator now checks for changed selected profile and will update the dropdown, therefore we don't need to select a profile here
            {
                renroTorWheelbase.communicationService.SetActiveProfileWithAction(lastIndex > index ? lastIndex - 1 : lastIndex);
            }

            CheckAddAllowedState();
            CheckButtonAddProfileState();
        };

        // The rename goes to the device's profile list, and the item is shown as edited until the
        // next repopulate.
        currentRenameAction = (index, str) =>
        {
            //This will be where we rename a profile.
            renroTorWheelbase.ProfileRename(index, str);
           
            dropDownDataHandler.SetDropDownItemAsEdited(index);
        };
        
        currentAddAction = (str) =>
        {
            SaveProfileAs(str);
            CheckButtonAddProfileState();
        };
        
        dropDownDataHandler.AddDropDownActionsAll(currentSelectAction, currentTrashAction, currentRenameAction, currentAddAction);
    }

    /// <summary>
    /// Slider values reach the device only on drag end or through raw-range callbacks, not on every
    /// value change. Writes are skipped for profiles below ReadOnlyProfilesCount, but a refresh is
    /// still requested, so those sliders go back to the stored values.
    /// </summary>
    private void SubscribeToSliderEvents()
    {
        foreach (var dataHandler in sliderDataHandlersProfile)
        {
            dataHandler.AddSliderValueChangedDummyAction();
            dataHandler.AddSliderDragEndAction(()=>
            {
                SliderChanged(dataHandler);
                forceSliderUpdateOnGUI = true;
            });
        }
        
        foreach (var dataHandlerHolder in sliderDataHandlersMultiProfileSimple)
        {
            dataHandlerHolder.Init();
            // A simple slider stores its raw simple-mode value on the current profile under its
            // identification and marks the selected dropdown item edited.
            dataHandlerHolder.AddToSliderDragEndDelegate((rawValue) =>
            {
                if (renroTorWheelbase == null)
                {
                    Debug.LogWarning("No wheelbase found for multi setting slider. Can't set raw variable.");
                    return;
                }
                
                renroTorWheelbase.SetProfileSimpleUISetting(renroTorWheelbase.CurrentProfile,dataHandlerHolder.identification, rawValue);
                dropDownDataHandler.SetDropDownItemAsEdited(-1);
            });
            // Writes the real profile setting from a simple slider's mapped raw value, but only
            // for writable profiles; the refresh runs either way.
            dataHandlerHolder.AddRawRangeReturnAction((rawValue, setting) =>
            {
                if (renroTorWheelbase == null)
                {
                    Debug.LogWarning("No wheelbase found for multi setting slider. Can't set raw variable.");
                    return;
                }

                //Force update before this is called by the setting being set with a check to disallow changes to read only profiles.            
                if (renroTorWheelbase.CurrentProfile >= RenroTorWheelbase.ReadOnlyProfilesCount)
                {
                    SetRawNumber(renroTorWheelbase.CurrentProfile,setting, rawValue);
                }
                forceSliderUpdateOnGUI = true;
            });
        }
        
        foreach (var dataHandlerHolder in sliderDataHandlersOverallForce)
        {
            dataHandlerHolder.Init();
            dataHandlerHolder.AddRawRangeReturnAction((rawValue, setting) =>
            {
                if (renroTorWheelbase == null)
                {
                    Debug.LogWarning("No wheelbase found for multi setting slider. Can't set raw variable.");
                    return;
                }

                //Force update before this is called by the setting being set with a check to disallow changes to read only profiles.            
                if (renroTorWheelbase.CurrentProfile >= RenroTorWheelbase.ReadOnlyProfilesCount)
                {
                    SetRawNumber(renroTorWheelbase.CurrentProfile,setting, rawValue);
                }
                
                dropDownDataHandler.SetDropDownItemAsEdited(-1);
                forceSliderUpdateOnGUI = true;
            });
        }
        
        //Check behind the scenes so the slider dirty state gets checked.
        foreach (var dataHandlerHolder in sliderDataHandlersMultiProfile)
        {
            dataHandlerHolder.Init();
            dataHandlerHolder.AddRawRangeReturnAction((rawValue, setting) =>
            {
                if (renroTorWheelbase == null)
                {
                    Debug.LogWarning("No wheelbase found for multi setting slider. Can't set raw variable.");
                    return;
                }

                //Force update before this is called by the setting being set with a check to disallow changes to read only profiles.            
                if (renroTorWheelbase.CurrentProfile >= RenroTorWheelbase.ReadOnlyProfilesCount)
                {
                    SetRawNumber(renroTorWheelbase.CurrentProfile,setting, rawValue);
                }

                dropDownDataHandler.SetDropDownItemAsEdited(-1);
                forceSliderUpdateOnGUI = true;
            });
        }
        
        foreach (var dataHandlerHolder in sliderDataHandlerSafetySettings)
        {
            dataHandlerHolder.Init();
            dataHandlerHolder.AddRawRangeReturnAction((rawValue, setting) =>
            {
                // Setting hands-off sensitivity to 0 needs confirmation. Declining writes nothing,
                // while every other value is written immediately.
                if (rawValue == 0 && setting == SafetySliderSetting.HandsOffSensitivity)
                {
                    DialogBoxHandler.instance.SpawnUserAskDialog(
                        safetyTorqueWarningTitle.GetLocalizedString(),
                        safetyTorqueWarningContent.GetLocalizedString(),
                        () =>
                        {
                            SetSafetySetting(rawValue, setting);
                            forceSliderUpdateOnGUI = true;
                        },
                        advancedToggleYesText,
                        advancedToggleNoText);
                }
                else
                {
                    SetSafetySetting(rawValue, setting);
                }
            });
        }
    }


    /// <summary>
    /// Adds button listeners; this is called once, through InitializeMediator's subscription guard.
    /// </summary>
    void SubscribeToButtonActions()
    {
        radioButtonDefaultPreset.AddRadioButtonOnAction(SetDefaultProfileToCurrentSelected);
        buttonAddProfileAsNew.onClick.AddListener(OnButtonAddProfileAsNew);
        buttonAddProfileAsOverride.onClick.AddListener(OnButtonAddProfileAsOverride);
        buttonExportProfile.onClick.AddListener(OnButtonExportProfile);
    }

    //we need to choose do as we do here because the intended onclick receiver doesn't work as information isn't passed when sending values directly.
    private void SetDefaultProfileToCurrentSelected(int index)
    {
        // Uses the dropdown's selected index rather than the radio index, and sends a command only
        // when it differs from the current default.
        if (renroTorWheelbase.DefaultProfileIndex != dropDownDataHandler.GetDropDownSelectedIndex())
        {
            renroTorWheelbase.communicationService.SetDefaultProfileWithAction(dropDownDataHandler.GetDropDownSelectedIndex());
        }
    }

    /// <summary>
    /// Clamps before writing: hands-off detection level to 0 to 3, and centering spring gain to 0
    /// to 100 before the uint cast. For example, 120 becomes 100 and -5 becomes 0. Any other
    /// setting throws ArgumentOutOfRangeException.
    /// </summary>
    private void SetSafetySetting(int rawValue, SafetySliderSetting setting)
    {
        if (renroTorWheelbase == null)
        {
            Debug.LogWarning("No wheelbase found for multi setting slider. Can't set raw variable.");
            return;
        }

        switch (setting)
        {
            case SafetySliderSetting.HandsOffSensitivity:
                renroTorWheelbase.HandsOffDetectionLevel = Math.Clamp(rawValue, 0, 3);
                break;
            case SafetySliderSetting.AutomaticCenteringStrength:
                renroTorWheelbase[WheelbaseHardwareSettings.addr_desktop_spring_gain] = (uint)Math.Clamp(rawValue, 0, 100);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(setting), setting, null);
        }
    }

    /// <summary>
    /// Returns early when the panel state is unchanged. Otherwise it switches panels, marks the
    /// mode as changed for ForceUpdateAllSliders and requests a refresh.
    /// </summary>
    private void SetTorqueSliderMenuState(bool advancedStateOn, bool setDropdownAsEdited = true)
    {
        if (advancedStateOn == lastTorqueSliderMenuState)
        {
            return;
        }

        lastTorqueSliderMenuState = advancedStateOn;

        advancedModeHasChanged = true;
        
        slidersNormalPanel.SetActive(!advancedStateOn);
        slidersAdvancedPanel.SetActive(advancedStateOn);

        if (setDropdownAsEdited)
        {
            dropDownDataHandler.SetDropDownItemAsEdited(-1);
        }

        forceSliderUpdateOnGUI = true;
    }

    /// <summary>
    /// Uses the same full-dropdown test as ResetButtonState: the add button is off once the highest
    /// item index reaches the maximum allowed index.
    /// </summary>
    private void CheckAddAllowedState()
    {
        if (dropDownDataHandler.GetMaxIndexAllowedInDropdown() <= dropDownDataHandler.GetDropDownMenuItemMaxIndex())
        {
            dropDownDataHandler.SetDropDownAddButtonState(false);
            return;
        }
        dropDownDataHandler.SetDropDownAddButtonState(true);
    }

    /// <summary>
    /// Example with rated current 20000: ampsMax is 20, and with torque constant 1.2, torqueMax is
    /// 24. A minimum of 1 Nm gives a raw minimum of round(1/1.2/20*100, 1) = 4.2. In low torque
    /// with MaxSafeTorqueNm 8, the raw maximum is ceil(33.33) = 34 and pips are (8-1)*2+1 = 15. In
    /// high torque, the maximum is 100 and there are 47 pips, one per half Nm.
    /// </summary>
    private void SetOverallForceSliderRange()
    {
        //used for overall force slider and torque slider in slider mode.
        uint ratedCurrent = renroTorWheelbase[WheelbaseHardwareSettings.addr_max_motor_current];
        var torqueConstant = renroTorWheelbase.GetTorqueConstant();

        float ampsMax = 0;
        float torqueMax = 0;
        
        //This is a workaround to support the apex.
        if (ratedCurrent != 0)
        {
            ampsMax = ratedCurrent / 1000f;
            torqueMax = ampsMax * torqueConstant;
        }
        else
        {
            ampsMax = renroTorWheelbase.MaxTorqueNm / torqueConstant;
            torqueMax = renroTorWheelbase.MaxTorqueNm;
        }

        // Raw values are percentages of ampsMax, rounded to one decimal, so the minimum torque
        // maps to a raw floor on the 0 to 100 scale.
        var torqueMinRawRate = (float)System.Math.Round((renroTorWheelbase.MinTorqueNm / torqueConstant / ampsMax) * 100, 1);

        var rawRangeMax = 100;
        
        var pipCount = 0;

        //We need to get the low torque value, so that we can check for high torque setting and adjust the sliders accordingly.
        if (!renroTorWheelbase[WheelbaseSimucubeStatusBits.HIGH_TORQUE_MODE_BIT].Status) //we want the low torque variants
        {
            torqueMax = renroTorWheelbase.MaxSafeTorqueNm; //HID values are the actual overallforce values.
            var max = torqueMax; //We don't round so that sliders work with curserprecisions below 1 Nm.
             
            rawRangeMax = (int)Math.Ceiling((max / torqueConstant / ampsMax) * 100);
        }

        
        pipCount = (int)((Mathf.Floor(torqueMax) - renroTorWheelbase.MinTorqueNm) *2)+1;
        
        //Set up all the "overall force" sliders simultaneously.
        foreach (var dataHandlerHolder in sliderDataHandlersOverallForce)
        {
            // A holder containing any handler other than main gain ends the whole loop, so holders
            // listed after it are not given a range.
            var onlyOverallForce = true;
            foreach (var dataHandler in dataHandlerHolder.dataHandlers)
            {
                //We only want to update the overall force sliders, not the ones in desktop mode. Otherwise the mapping gets confused.
                if (dataHandler.backEndEnum != WheelbaseProfileSettings.addr_main_gain)
                {
                    onlyOverallForce = false;
                    break;
                }
    
                dataHandler.rawRangeMaxCustom = rawRangeMax;
                dataHandler.rawRangeMinCustom = torqueMinRawRate;
            }
    
            if (!onlyOverallForce)
            {
                //if this slider was not the overall force slider then break
                break; //stop the process because the rest of the sliders won't be overall forece sliders either.
            }

            dataHandlerHolder.slider.pipCount = pipCount;
            
            dataHandlerHolder.normalizedToHumanFriendlyMaxVal = Mathf.Floor(torqueMax); //This can't use decimals. so we remove the overhang
            // The human-readable minimum scales floored full torque by the raw minimum percentage:
            // floor(24) * 4.2 / 100 = 1.008 in the example above.
            dataHandlerHolder.normalizedToHumanFriendlyMinVal = Mathf.Floor(ampsMax * torqueConstant) * dataHandlerHolder.dataHandlers[0].rawRangeMinCustom / 100;
        }
    }

    /// <summary>
    /// Only holders that contain a slew-rate handler get the device's slew-rate limits as their raw
    /// range. The displayed limits are those values divided by 1000, so 8000 shows as 8.
    /// </summary>
    private void SetSlewRateSliderRange()
    {
        var slewrateMaxValue = renroTorWheelbase.MaxSlewRateNmS;
        var slewrateMaxHumanFriendlyValue = slewrateMaxValue / 1000;
        var slewrateMinValue = renroTorWheelbase.MinSlewRateNmS;
        var slewrateMinHumanFriendlyValue = slewrateMinValue / 1000;
        
        //set up slew rate slider ranges
        foreach (var dataHandlerHolder in sliderDataHandlersMultiProfile)
        {
            if (dataHandlerHolder.dataHandlers.All(x => x.backEndEnum != WheelbaseProfileSettings.addr_slew_rate_limit))
            {
                continue;
            }
                
            foreach (var dataHandler in dataHandlerHolder.dataHandlers)
            {
                dataHandler.rawRangeMinCustom = slewrateMinValue;
                dataHandler.rawRangeMaxCustom = slewrateMaxValue;
            }
                
            dataHandlerHolder.normalizedToHumanFriendlyMaxVal = slewrateMaxHumanFriendlyValue;
            dataHandlerHolder.normalizedToHumanFriendlyMinVal = slewrateMinHumanFriendlyValue;
        }
    }

    /// <summary>
    /// Converts the slider's normalised position into a raw int through its normalisation range and
    /// writes it only to writable profiles. It then checks the dirty state, marks the selected item
    /// edited and returns the handler's updated text.
    /// </summary>
    private string SliderChanged(SliderDataHandler<WheelbaseProfileSettings> dataHandler) //this will be used for any slider with the update graphics included in the original slider script
    {
        var rawNumber = (int)dataHandler.GetSliderValueNormalized().GetRawValueWithRangeEnum(dataHandler.normalizationRange);
        
        if (renroTorWheelbase == null)
        {
            Debug.LogWarning("Wheelbase Mediator Slider Changed event - Wheelbase is null");
            return dataHandler.SliderValueUpdated();
        }

        if (renroTorWheelbase.CurrentProfile >= RenroTorWheelbase.ReadOnlyProfilesCount)
        {
            SetRawNumber(renroTorWheelbase.CurrentProfile, dataHandler.backEndEnum, rawNumber);
        }
      
        CheckSliderValueDirtyState();
        dropDownDataHandler.SetDropDownItemAsEdited(-1);
        
        return dataHandler.SliderValueUpdated();
    }

    /// <summary>
    /// Used by the status coroutine right after ResetButtonState while the unsaved bit is set, so
    /// only save-new and reset come back.
    /// </summary>
    private void EnableSaveButtons()
    {
        buttonSaveChangesNew.interactable = true;
        buttonReset.gameObject.SetActive(true);
    }

    private void SetRawNumber(int index, WheelbaseProfileSettings setting, int value)
    {
        renroTorWheelbase.SetProfileSetting(index, setting, value);
    }
    
    /// <summary>
    /// Requests a refresh only for a dirty profile: always for writable ones, and once after a new
    /// selection for read-only ones. newProfileSelection is cleared only on this dirty path.
    /// </summary>
    private void CheckSliderValueDirtyState()
    {
        if (renroTorWheelbase==null)
        {
            Debug.LogWarning("Wheelbase Mediator dirty state check - Wheelbase is null");
            return;
        }

        var currentProfile = renroTorWheelbase.CurrentProfile;
        if (currentProfile >= renroTorWheelbase.profiles.Count)
        {
            Debug.LogError("Current wheelbase profile is out of range. Can't check slider dirty state");
            return;
        }

        if (renroTorWheelbase.profiles[currentProfile].Dirty)
        {
            //If we are dealing with a writable profile we want to update the sliders, if we are dealing with a ready only one we want to do it only on new profile
            if (renroTorWheelbase.CurrentProfile >= RenroTorWheelbase.ReadOnlyProfilesCount || newProfileSelection)
            {
                forceSliderUpdateOnGUI = true;
            }
            
            newProfileSelection = false;
        }
    }
    
    /// <summary>
    /// Refreshes every slider group from the given profile, without notifying listeners. The safety
    /// values are normalised over 0 to 3 and 0 to 100. An unknown safety setting throws.
    /// </summary>
    private void ForceUpdateAllSliders(int profileIndex)
    {
        float normalizedValue;
        foreach (var dataHandler in sliderDataHandlersProfile)
        {
            var value = renroTorWheelbase.profiles[profileIndex].Settings[dataHandler.backEndEnum];
            UpdateSliderValue(dataHandler,value);
        }

        foreach (var sliderSettingHolder in sliderDataHandlerSafetySettings)
        {
            switch (sliderSettingHolder.dataHandlers[0].backEndEnum)
            {
                case SafetySliderSetting.HandsOffSensitivity:
                    normalizedValue = NormalizationUtil.GetNormalizedValue(renroTorWheelbase.HandsOffDetectionLevel, 0, 3f);
                    sliderSettingHolder.slider.SetSliderValue(normalizedValue,false);
                    break;
                case SafetySliderSetting.AutomaticCenteringStrength:
                    normalizedValue = NormalizationUtil.GetNormalizedValue(renroTorWheelbase[WheelbaseHardwareSettings.addr_desktop_spring_gain], 0, 100);
                    sliderSettingHolder.slider.SetSliderValue(normalizedValue,false);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        foreach (var dataHandlerHolder in sliderDataHandlersMultiProfileSimple)
        {
            normalizedValue = NormalizationUtil.GetNormalizedValue(renroTorWheelbase.profiles[profileIndex].GetSimpleUISetting(dataHandlerHolder.identification), dataHandlerHolder.normalizationRangeMin, dataHandlerHolder.normalizationRangeMax);
            dataHandlerHolder.holder.slider.SetSliderValue(normalizedValue,false);
        }

        // After a confirmed switch to simple mode, replaying pointer-up on the simple sliders
        // sends their values through the raw-range callbacks, so the profile takes the simple-mode
        // settings.
        if (advancedModeHasChanged && simpleModeSliderShouldBeApplied)
        {
            //in this mode we have to trigger the OnPointerUp event on the simple mode sliders in order to apply their changes
            if (toggleButtonAdvancedTorque.GetToggleValue() == false)
            {
                foreach (var dataHandlerHolder in sliderDataHandlersMultiProfileSimple)
                {
                    dataHandlerHolder.holder.slider.OnSliderValueChangedPointerUp();
                }
            }

            advancedModeHasChanged = false;
            simpleModeSliderShouldBeApplied = false;
        }

        foreach (var dataHandlerHolder in sliderDataHandlersOverallForce)
        {
            //we need to offset the rounding up of number so the sliders can be N Nm accurate even when the step is above 1
            var handlerRawRangeMax = dataHandlerHolder.dataHandlers[0].rawRangeMaxCustom;
            var handlerRawRangeMin = dataHandlerHolder.dataHandlers[0].rawRangeMinCustom;
            float value = renroTorWheelbase.profiles[profileIndex].Settings[WheelbaseProfileSettings.addr_main_gain];
            // Main gain is capped at the raw maximum; for example, 50 with a low-torque maximum of
            // 34 shows as 34. Values within 0.5 of the raw minimum snap to it, so 4 with a minimum
            // of 4.2 becomes 4.2.
            value = value > handlerRawRangeMax ? (int)handlerRawRangeMax : value;
            //below only present because we are overwriting the overal force nm handler with normalized power/torque values.
            if (Mathf.Abs(value - handlerRawRangeMin) < 0.5f)
            {
                value = handlerRawRangeMin;
            }
                        
            normalizedValue = NormalizationUtil.GetNormalizedValue(value,dataHandlerHolder.dataHandlers[0].rawRangeMinCustom, handlerRawRangeMax);
            
            dataHandlerHolder.slider.SetSliderValue(normalizedValue,false,true);
        }
        
        // Every holder in this group is filled from the slew-rate setting, using its first
        // handler's custom range.
        foreach (var dataHandlerHolder in sliderDataHandlersMultiProfile)
        {
            normalizedValue = NormalizationUtil.GetNormalizedValue(renroTorWheelbase.profiles[profileIndex].Settings[WheelbaseProfileSettings.addr_slew_rate_limit], dataHandlerHolder.dataHandlers[0].rawRangeMinCustom, dataHandlerHolder.dataHandlers[0].rawRangeMaxCustom);
            dataHandlerHolder.slider.SetSliderValue(normalizedValue,false,true);
        }
    }

    /// <summary>
    /// Sets the slider only when the stored value differs from the slider's current raw value,
    /// which avoids moving sliders that already match.
    /// </summary>
    private void UpdateSliderValue<T>(SliderDataHandler<T> dataHandler, int value) where T : Enum
    {
        var rawNumber = (int)dataHandler.GetSliderValueNormalized().GetRawValueWithRangeEnum(dataHandler.normalizationRange);

        if (value != rawNumber)
        {
            dataHandler.SetSliderValue(value);
        }
    }
    //called from a button - resets the currently selected profile.
    public void ResetCurrentProfile()
    {
        if (renroTorWheelbase == null)
        {
            Debug.LogWarning("Couldn't find wheelbase when resetting a profile. Returning.");
            return;
        }
        
        var currentProfile = GetCurrentWheelbaseProfile();

        foreach (var key in (WheelbaseProfileSettings[])Enum.GetValues(typeof(WheelbaseProfileSettings)))
        {
            var value = currentProfilesCopy[renroTorWheelbase.CurrentProfile].Settings[key];
            currentProfile.SetSetting(key, value);
        }
        
        currentProfile.Dirty = false;
        
        renroTorWheelbase?.communicationService?.SendProfileWithAction(renroTorWheelbase.CurrentProfile);

        CheckSliderValueDirtyState();
        forceSliderUpdateOnGUI = true;
    }
    
    //Save button
    public void SaveButtonPressed()
    {
        if (renroTorWheelbase == null)
        {
            Debug.LogWarning("Save Button was pressed. But no wheelbase was found by mediator.");
            return;
        }

        if (currentlySaving)
        {
            Debug.LogWarning("Save Button was pressed, but we are currently already saving. Returning.");
            return;
        }
        
        if (renroTorWheelbase[WheelbaseSimucubeStatusBits.UNSAVED_SETTINGS_BIT].Status)
        {
            renroTorWheelbase.SaveSettings();
            StartCoroutine(SaveConfirmedWait());
        }
    }
    
    //We need to rename the sim's name to something unique then add a profile to the sim:
    public void SaveAsButtonPressed()
    {
        if (renroTorWheelbase == null)
        {
            Debug.LogWarning("SaveAs Button was pressed. But no wheelbase was found by mediator.");
            return;
        }

        if (currentlySaving)
        {
            Debug.LogWarning("Save As Button was pressed, but we are currently already saving. Returning.");
            return;
        }

        if (dropDownDataHandler.GetMaxIndexAllowedInDropdown() <= dropDownDataHandler.GetDropDownMenuItemMaxIndex())
        {
            dropDownDataHandler.SpawnTooManyItemsDialog();
            return;
        }
        
        DialogBoxHandler.instance.SpawnTextEnterDialog(
            newProfileNameDialogText.GetLocalizedString(), 
            (profileName) =>
            {
                //On Okay
                SaveProfileAs(profileName);
                CheckAddAllowedState();
            }, 
            "");
    }

    /// <summary>
    /// Copies all profiles, renames the copy of the current one and asks the device to add it. The
    /// device's own current profile keeps its name because the copy is a separate object.
    /// </summary>
    public void SaveProfileAs(string profileName)
    {
        if (renroTorWheelbase == null)
        {
            Debug.LogWarning("Couldn't find a wheelbase when trying to save profile as.");
            return;
        }
        CopyProfiles(renroTorWheelbase.profiles,currentProfilesCopySave);
        currentProfilesCopySave[renroTorWheelbase.CurrentProfile].Name = profileName;
        renroTorWheelbase.communicationService.AddProfileWithAction(currentProfilesCopySave[renroTorWheelbase.CurrentProfile]);
        StartCoroutine(SaveAsConfirmedWait());
        ResetButtonState();
    }
    
    //called from a button
    public void ResetButtonPressed()
    {
        if (renroTorWheelbase == null)
        {
            Debug.LogWarning("Reset Button was pressed. But no wheelbase was found by mediator.");
            return;
        }
        
        StartCoroutine(ResetButtonConfirmedWait());
    }

    /// <summary>
    /// Sends the set-center-here USB command; the wheel graphic follows through the per-frame
    /// calibration update.
    /// </summary>
    public void CenterCalibrationButtonPressed()
    {
        if (currentlySaving)
        {
            Debug.LogWarning("Center calibration operation was called while saving. This should not be possible.");
            return;
        }
        
        if (renroTorWheelbase == null)
        {
            Debug.LogWarning("Center calibration operation was called, but no wheelbase was found.");
            return;
        }
        
        renroTorWheelbase.communicationService.SendUsbCommandWithAction(WheelbaseUsbCommand.set_wheel_center_here);
        
    }
    
    /// <summary>
    /// Runs to completion within its first step, so the input lock is set and cleared in that step.
    /// Its lasting effect is the slider refresh request.
    /// </summary>
    private IEnumerator SaveAsConfirmedWait()
    {
        currentlySaving = true;
        inputLocker.SetActive(true);
        
        forceSliderUpdateOnGUI = true;
        
        currentlySaving = false;
        inputLocker.SetActive(false);
        yield break;
    }

    /// <summary>
    /// Requests status each frame until the unsaved bit clears, or until timeOutTime seconds pass.
    /// On success it rebuilds the dropdown and retakes the revert snapshot, so a later reset goes
    /// back to the saved values.
    /// </summary>
    private IEnumerator SaveConfirmedWait()
    {
        timeOutTimeCurrent = 0;
        var timeStart = Time.time;
        renroTorWheelbase.communicationService.RequestStatusUpdateWithAction(0, false);

        currentlySaving = true;
        inputLocker.SetActive(true);
        
        //wait for the status bits signaling unsaved settings
        while (renroTorWheelbase[WheelbaseSimucubeStatusBits.UNSAVED_SETTINGS_BIT].Status)
        {
            timeOutTimeCurrent = Time.time - timeStart;

            if (timeOutTimeCurrent >= timeOutTime)
            {
                DialogBoxHandler.instance.SpawnConfirmationDialog("Timed out", "Wheelbase response timed out.");
                inputLocker.SetActive(false);
                currentlySaving = false;
                contentPanelHandler.PanelDeactivateAll();
                contentPanelHandler.leftPanelHandler.ButtonStateAllOff();
                yield break;
            }
            
            yield return new WaitForEndOfFrame();
            
            renroTorWheelbase.communicationService.RequestStatusUpdateWithAction(0,false);
        }
        
        RePopulateDropDownProfiles();
        ResetButtonState();
        forceSliderUpdateOnGUI = true;
        // Revert goes back to what was saved.
        CopyProfiles(renroTorWheelbase.profiles, currentProfilesCopy);

        currentlySaving = false;
        inputLocker.SetActive(false);
    }

    /// <summary>
    /// Resets the device settings, then waits while the device reinitialises, under the same
    /// timeout as saving. A disable and enable pair resubscribes events and reloads the UI. The old
    /// profile is re-selected only if it still exists; for example, old index 5 with 3 profiles
    /// after the reset keeps the device's choice.
    /// </summary>
    private IEnumerator ResetButtonConfirmedWait()
    {
        var oldProfile = renroTorWheelbase.CurrentProfile;
        
        timeOutTimeCurrent = 0;
        currentlySaving = true;
        renroTorWheelbase.ResetSettings();
        renroTorWheelbase.communicationService.RequestStatusUpdateWithAction(0, false);
        
        inputLocker.SetActive(true);

        while (renroTorWheelbase.initializingCurrently)
        {
            timeOutTimeCurrent += Time.deltaTime;
            
            if (timeOutTimeCurrent >= timeOutTime)
            {

                DialogBoxHandler.instance.SpawnConfirmationDialog("Timed out", "Wheelbase response timed out.");
                inputLocker.SetActive(false);
                currentlySaving = false;
                contentPanelHandler.PanelDeactivateAll();
                contentPanelHandler.leftPanelHandler.ButtonStateAllOff();
                yield break;
            }
            
            yield return new WaitForEndOfFrame();
        }
            
        
        WheelbaseOnDisable();
        WheelbaseOnEnable(true);
        
        ResetButtonState();
        forceSliderUpdateOnGUI = true;


        currentlySaving = false;
        inputLocker.SetActive(false);
        
        if (oldProfile < renroTorWheelbase.profiles.Count)
        {
            renroTorWheelbase.communicationService.SetActiveProfileWithAction(oldProfile);
        }
    }
    
     /// <summary>
     /// Enables every warning object whose identifier matches and returns whether any matched.
     /// ErrorId is taken from MotorFaultLocationID for warnings of every kind.
     /// </summary>
     private bool UpdateWarningState<T>(List<WarningUIObject<T>> warningUIObjects, T identifier, WarningUIHandler handler) where T : Enum
    {
        var updated = false;
        foreach (var warningUIObject in warningUIObjects)
        {
            if (EqualityComparer<T>.Default.Equals(warningUIObject.warningIdentifier, identifier))
            {
                warningUIObject.ErrorId = renroTorWheelbase.MotorFaultLocationID;
                handler.WarningEnable(warningUIObject);
                updated = true;
            }
        }
        return updated;
    }
    
    /// <summary>
    /// Both live colour changes and drag end send the colour, so the device follows the picker
    /// while dragging.
    /// </summary>
    private void SubscribeToLEDColorActions()
    {
        LEDColorHandler.AddColorChangedAction(SetWheelbaseLEDColor);
        LEDColorHandler.AddColorChangedDragEndAction(SetWheelbaseLEDColor);
    }
    
    /// <summary>
    /// The picker receives the device colour in every case. The product graphic shows black while
    /// the LED setting is Off, and that colour otherwise.
    /// </summary>
    private void UpdateLEDColorHandlerUI()
    {
        var color = GetWheelbaseLEDColor();
        LEDColorHandler.SetColorRGB(color, true);
        
        if (renroTorWheelbase.LedSetting == WheelbaseLedSettings.Off)
        {
            LEDColorHandler.SetGraphicsColorRGB(Color.black);
        }
        else
        {
            LEDColorHandler.SetGraphicsColorRGB(color);
        }
    }

    /// <summary>
    /// Red is returned when no wheelbase is held. Otherwise the device's stored LED colour is
    /// converted back to the uncompensated form that the picker uses.
    /// </summary>
    private Color GetWheelbaseLEDColor()
    {
        if (renroTorWheelbase == null)
        {
            return Color.red;
        }

        return ColorUnityColorToLEDConversionUtil.GetUncompensatedLEDColorFromLEDColor(renroTorWheelbase.RGB.ConvertSystemColorToUnityColor());
    }
    
    /// <summary>
    /// The reverse of GetWheelbaseLEDColor: the picker colour is converted to an LED colour before
    /// it is sent to all LEDs.
    /// </summary>
    private void SetWheelbaseLEDColor(Color color)
    {
        var colorConverted = ColorUnityColorToLEDConversionUtil.GetLEDColor(color);
        renroTorWheelbase?.communicationService.SetAllLedsWithAction(colorConverted, true);
    }

    /// <summary>
    /// Moves the picker to the device's default solid colour and does nothing without a wheelbase.
    /// </summary>
    public void SetWheelbaseDefaultColor()
    {
        if (renroTorWheelbase == null)
        {
            return;
        }
        
        // The default is an LED colour, as the device's RGB is: the picker takes it uncompensated.
        LEDColorHandler.SetColorRGB(ColorUnityColorToLEDConversionUtil.GetUncompensatedLEDColorFromLEDColor(renroTorWheelbase.DefaultSolidColor.ConvertSystemColorToUnityColor()), false);
    }
    
    /// <summary>
    /// Imports are handled only while the panel is open. The imported profile is marked dirty and
    /// either replaces the current profile or is added, depending on which import button was
    /// pressed.
    /// </summary>
    private void OnWheelbaseProfileAdded(object sender, WheelbaseProfileXML profileXML)
    {
        if (wheelbasePanelEnabled == false)
        {
            return;
        }
        
        var wheelbaseProfile = profileXML.ToWheelbaseProfile();
        wheelbaseProfile.Dirty = true;
        if (profileImportOverride)
        {
            OverwriteCurrentProfileWithNew(wheelbaseProfile);
        }
        else
        {
            AddProfileAsNew(wheelbaseProfile);
        }
        
    }

    /// <summary>
    /// Replaces the current profile in the device list, sends it, and raises the profile-changed
    /// event, so the flag path rebuilds the dropdown and sliders.
    /// </summary>
    private void OverwriteCurrentProfileWithNew(WheelbaseProfile profile)
    {
        var index = renroTorWheelbase.CurrentProfile;
        
        renroTorWheelbase.profiles[index] = profile;
        renroTorWheelbase.communicationService.SendProfileWithAction(index, true);
        renroTorWheelbase.OnProfileChangedEvent(index);
        profileImportOverride = false;
    }

    /// <summary>
    /// Refuses to add when the last profile index has reached the maximum allowed index; for
    /// example, 10 profiles with a maximum index of 9 is refused. After adding, the last dropdown
    /// item is marked edited.
    /// </summary>
    private void AddProfileAsNew(WheelbaseProfile profile)
    {
        if ((renroTorWheelbase.profiles.Count - 1) >= dropDownDataHandler.GetMaxIndexAllowedInDropdown())
        {
            Debug.LogError("Tried to add more profiles than allowed.");
            return;
        }
        renroTorWheelbase.communicationService.AddProfileWithAction(profile);
        profileImportOverride = false;
        CheckButtonAddProfileState();
        dropDownDataHandler.SetDropDownItemAsEdited(dropDownDataHandler.GetDropDownMenuItemMaxIndex());
    }

    /// <summary>
    /// Overriding read-only profiles is refused before the import starts, so the flag is never left
    /// set for them.
    /// </summary>
    private void OnButtonAddProfileAsOverride()
    {
        if (renroTorWheelbase.CurrentProfile < RenroTorWheelbase.ReadOnlyProfilesCount)
        {
            Debug.LogError("Can't override read only profiles.");
            return;
        }

        profileImportOverride = true;
        
        XMLImportExportService.ImportXML(SimDeviceType.Wheelbase, XmlImportExportType.Preset);
    }

    private void OnButtonAddProfileAsNew()
    {
        profileImportOverride = false;
        
        XMLImportExportService.ImportXML(SimDeviceType.Wheelbase, XmlImportExportType.Preset);
    }

    /// <summary>
    /// Exports the currently selected profile of the held wheelbase as a preset XML.
    /// </summary>
    private void OnButtonExportProfile()
    {
        XMLImportExportService.ExportXml(new WheelbaseProfileXML(renroTorWheelbase.CurrentProfile,renroTorWheelbase), SimDeviceType.Wheelbase, true, XmlImportExportType.Preset);
    }

    /// <summary>
    /// Adding is disabled when the dropdown is at capacity (the same test as AddProfileAsNew).
    /// Overriding is disabled while a read-only profile is selected.
    /// </summary>
    private void CheckButtonAddProfileState()
    {
        if ((renroTorWheelbase.profiles.Count - 1) >= dropDownDataHandler.GetMaxIndexAllowedInDropdown())
        {
            buttonAddProfileAsNew.interactable = false;
        }
        else
        {
            buttonAddProfileAsNew.interactable = true;
        }

        if (renroTorWheelbase.CurrentProfile < RenroTorWheelbase.ReadOnlyProfilesCount)
        {
            buttonAddProfileAsOverride.interactable = false;
        }
        else
        {
            buttonAddProfileAsOverride.interactable = true;
        }
    }
}
