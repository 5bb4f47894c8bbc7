/*
 * Keeps one scene-wide pedal holder that gathers the connected pedals from the global device
 * manager, selects the first, and shows its LED colour, name and product graphics. Edits made
 * elsewhere call StartSaveCoroutine, which waits about a second of fixed-update time after the
 * last call and then asks the pedal to save all settings, so a burst of changes ends in a single
 * save. While the application has focus, a coroutine queries the clutch connection every second.
 * The pedal's property handler only sets a flag, and Update acts on that flag in the frame loop. A
 * quit request is refused once, and the application quits again by itself about three seconds
 * later.
 */
using System.Collections;
using System.Collections.Generic;
using QuavaVex.MelteNo;
using QuavaVex.MelteNo.Devices;
using QuavaVex.MelteNo.Devices.Pedals;
using QuavaVex.MelteNo.Manager;
using QuavaVex.MelteNo.Services;
using MenuHandling;
using Race_Hub_Scripts.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PedalDeviceHolder : MonoBehaviour
{
    /// <summary>
    /// Rebuilt from the global device manager on Awake and on each enable; the pedal at index 0
    /// becomes the selected pedal.
    /// </summary>
    public List<RenroTorPedal> connectedPedals = new List<RenroTorPedal>();
    public RenroTorPedal selectedPedal;

    /// <summary>
    /// Starts at -1 before any selection, then holds the hash id of the selected pedal; a change of
    /// id is only logged.
    /// </summary>
    public int selectedPedalId = -1;
    public RenroTorDevice Device;

    /// <summary>
    /// True from the start of a delayed save until SaveAllSettings has run; while it is true,
    /// further StartSaveCoroutine calls only push the delay back.
    /// </summary>
    public bool IsSaving { get; private set; }

    public Behaviour[] behavioursToEnable;
    public PedalInputService inputService;
    public PedalLEDController LED;
    public MeshRenderer[] pedalLEDrenderer;
    public MeshRenderer[] pedalLEDGlow;
    public Color color = new Color();
    public bool colorSet = false;

    public Text debugText;

    public event System.EventHandler<DevicePropertyEventArgs> PedalChangedEvent;

    private bool firstTime = true;
    private bool startedQuitRoutine = false;
    private bool readyToQuit = false;
    private Color globalColorVar = new Color();

    public Coroutine saveCoroutine;
    /// <summary>
    /// Seconds left before the pending save; StartSaveCoroutine resets it to 1 and SaveWithDelay
    /// counts it down by fixedDeltaTime.
    /// </summary>
    public float saveDelay;

    /// <summary>
    /// The first flag keeps OnApplicationFocus from starting a second polling loop; the second
    /// carries a clutch event from the pedal's handler to Update.
    /// </summary>
    private bool clutchConnectionCheckRunning = false;
    private bool clutchConnectionChanged = false;

    public Text panelMenuTitle;

    // Singleton
    private static PedalDeviceHolder _instance;
    /// <summary>
    /// Set by the first holder to wake; the static import and export methods reach the selected
    /// pedal through it, so they need an awake holder.
    /// </summary>
    public static PedalDeviceHolder instance { get { return _instance; } }

    private void SingletonInstanceCheck()
    {
        if ((_instance != null) && (_instance != this))
        {
            Destroy(this.gameObject);
            return;
        }
        _instance = this;
    }

    public UnityEngine.Localization.LocalizedString fileBrowserImportTitleText;
    public UnityEngine.Localization.LocalizedString fileBrowserExportTitleText;

    public UnityEngine.Localization.LocalizedString userDialogAskCancelText;
    public UnityEngine.Localization.LocalizedString userDialogAskAcceptText;
    public UnityEngine.Localization.LocalizedString userDialogAskWarningText;

    private void Awake()
    {
        SingletonInstanceCheck();
        // A second instance is destroyed at the end of the frame and takes no part till then.
        if (_instance != this) return;
        AwakeActions();
        Application.wantsToQuit += WantsToQuit;
    }

    private void Start()
    {
        if (this.connectedPedals == null)
        {
            this.connectedPedals = new List<RenroTorPedal>();
        }
        firstTime = false;

    }

    private void OnEnable()
    {
        if (_instance != this) return;
        // A save still waiting for its delay when the object was switched off lost its coroutine
        // with it: it starts again.
        if (IsSaving)
        {
            IsSaving = false;
            StartSaveCoroutine();
        }
        RefreshOnEnable();

        // Subscribes after RefreshOnEnable, so the handler is attached to the pedal just chosen
        // from the fresh list.
        if (this.selectedPedal == null)
        {
            return;
        }
        this.selectedPedal.propertyChangedEvent += OnPropertyChanged;
    }

    private void OnDisable()
    {
        if (this.selectedPedal == null)
        {
            return;
        }
        this.selectedPedal.propertyChangedEvent -= OnPropertyChanged;
    }

    private void Update()
    {
        if (selectedPedal == null)
        {
            return;
        }

        // Dumps the response curves of the first three analog pins, every byte in row order, one
        // pin per line; a 2×6 curve gives twelve comma-separated values on its line.
        if (this.debugText != null)
        {
            this.debugText.text = "";
            for (int i = 0; i < 3; i++)
            {
                var curveArray = this.selectedPedal.analogSettings.AnalogPins[i].ResponseCurve;
                var length = curveArray.GetUpperBound(0);
                var height = curveArray.GetUpperBound(1);

                for (int j = curveArray.GetLowerBound(0); j <= length; j++)
                {
                    for (int k = curveArray.GetLowerBound(1); k <= height; k++)
                    {
                        var byteValue = curveArray[j, k];
                        this.debugText.text += byteValue.ToString() + ", ";
                    }
                }
                this.debugText.text += System.Environment.NewLine;
            }
        }
        // The flag is consumed here once per change and then cleared, so the graphics switch
        // happens in the frame loop rather than inside the pedal's event.
        if (clutchConnectionChanged)
        {
            PanelProductGraphicsHandler.ActivateCurrentDevice(selectedPedal.GetDeviceIdentifier(), selectedPedal.ClutchConnected);
            clutchConnectionChanged = false;
        }
    }
    /// <summary>
    /// Every property event goes to the debug handler, but only a clutch-connection event sets the
    /// flag that Update handles.
    /// </summary>
    private void OnPropertyChanged(object sender, DevicePropertyEventArgs args)
    {
        PedalDebugHandler.DecipherEvent(args);
        if (args.property == DevicePropertyEventType.ClutchConnection)
        {
            clutchConnectionChanged = true;
        }
    }

    /// <summary>
    /// Regaining focus restarts the one-second clutch poll, which ends by itself once focus is
    /// lost.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus && !clutchConnectionCheckRunning)
        {
            StartCoroutine(PeriodicClutchConnectionCheck());
        }
    }

    /// <summary>
    /// This is open so it can be opened on Active and Disable, when you are returning to menu scene
    /// </summary>
    public void AwakeActions()
    {
        // Clears the list before refilling it, so disconnected pedals drop out and no pedal
        // appears twice.
        connectedPedals.Clear();
        connectedPedals.AddRange(GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>());
        SelectFirstPedalAndEnableBehaviours();
    }

    /// <summary>
    /// This is open so it can be opened on Active and Disable, when you are returning to menu scene
    /// </summary>
    public void RefreshOnEnable()
    {
        connectedPedals.Clear();
        connectedPedals.AddRange(GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>());
        SelectFirstPedalAndEnableBehaviours();
        StartCoroutine(PeriodicClutchConnectionCheck());

        if (selectedPedal == null)
        {
            return;
        }
        // The LED settings button is enabled for every pedal class except LaPrima, and the
        // graphics show the pedal with or without its clutch.
        PedalLedSettingsHandler.SetButtonState(selectedPedal.GetDeviceIdentifier().DeviceClass != SimDeviceClass.LaPrima);
        PanelProductGraphicsHandler.ActivateCurrentDevice(selectedPedal.GetDeviceIdentifier(), selectedPedal.ClutchConnected);
    }

    //For Panel Menu
    private void SelectFirstPedalAndEnableBehaviours()
    {
        // With no pedals nothing changes: the previous selection, colour and behaviours stay as
        // they were.
        if (this.connectedPedals.Count > 0)
        {
            selectedPedal = this.connectedPedals[0];
            if(this.selectedPedal.GetDeviceHashId() != this.selectedPedalId)
            {
                Debug.Log("PedalDeviceHolder: Set new pedals as selectedPedal");
            }
            this.selectedPedalId = this.selectedPedal.GetDeviceHashId();
            // Listeners learn of the new selection through a CalibrationsAndDeadzones event with
            // pin 0 that carries the pedal itself.
            PedalChangedEvent?.Invoke(this, new DevicePropertyEventArgs(DevicePropertyEventType.CalibrationsAndDeadzones, 0, this.selectedPedal));  

            // The pedal's stored RGB becomes a Unity colour and then its uncompensated form, which
            // is what the 3D model and the UI are given.
            Color ledColor = ConverterUtil.ConvertSystemColorToUnityColor(selectedPedal.RGB);
            color = ColorUnityColorToLEDConversionUtil.GetUncompensatedLEDColorFromLEDColor(ledColor);

            LED.SetColorOn3DModelandUI(color);

            // Behaviours that need a selected pedal are switched on only here, once a pedal
            // exists.
            foreach (var behaviour in this.behavioursToEnable)
            {
                behaviour.enabled = true;
            }

            if(debugText!=null)
            {
                this.debugText.text = "";
                for (int i = 0; i < 3; i++)
                {
                    var curveArray = this.selectedPedal.analogSettings.AnalogPins[i].ResponseCurve;
                    var length = curveArray.GetUpperBound(0);
                    var height = curveArray.GetUpperBound(1);

                    for (int j = curveArray.GetLowerBound(0); j <= length; j++)
                    {
                        for (int k = curveArray.GetLowerBound(1); k <= height; k++)
                        {
                            var byteValue = curveArray[j, k];
                            this.debugText.text += byteValue.ToString() + ", ";
                        }
                    }
                    this.debugText.text += System.Environment.NewLine;
                }
            }
            panelMenuTitle.text = selectedPedal.GetDeviceUiName();

        }
    }

    public void StartSaveCoroutine()
    {
        // Each call resets the delay to one second. If a save is already waiting, that coroutine
        // counts down the new second, so rapid changes produce one save about a second after the
        // last change.
        saveDelay = 1f;
        if (!IsSaving)
        {
            saveCoroutine = StartCoroutine(SaveWithDelay());
        }
    }

    /// <summary>
    /// Does nothing without a selected pedal; otherwise it wraps the pedal in a profile XML and
    /// hands it to the export service.
    /// </summary>
    public static void ExportCurrentPedalProfile()
    {
        var currentPedal = instance.selectedPedal;
        if (currentPedal == null)
        {
            return;
        }

        Race_Hub_Scripts.MelteNo.XML.XMLImportExportService.ExportXml(
                        new Race_Hub_Scripts.MelteNo.XML.Pedals.RenroTorPedalProfileXML(currentPedal),
                        SimDeviceType.Pedal,
                        true, Race_Hub_Scripts.MelteNo.XML.XmlImportExportType.Profile);
    }

    /// <summary>
    /// The import runs only if the user accepts the warning dialog; a result that is not a pedal
    /// profile becomes null through the as cast and is skipped.
    /// </summary>
    public static void ImportProfileToCurrentPedals()
    {
        MenuHandling.DialogBoxes.DialogBoxHandler.instance.SpawnUserAskDialog(_instance.fileBrowserImportTitleText.GetLocalizedString(), _instance.userDialogAskWarningText.GetLocalizedString(),
        delegate
        {
            (Race_Hub_Scripts.MelteNo.XML.XMLImportExportService.ImportXML(SimDeviceType.Pedal, Race_Hub_Scripts.MelteNo.XML.XmlImportExportType.Profile) as Race_Hub_Scripts.MelteNo.XML.Pedals.RenroTorPedalProfileXML)?.ApplyToPedal(_instance.selectedPedal);
        }, _instance.userDialogAskAcceptText, _instance.userDialogAskCancelText);
    }

    private IEnumerator SaveWithDelay()
    {
        if (selectedPedal == null)
        {
            yield break;
        }
        if (!IsSaving)
        {
            IsSaving = true;
            // A delay of zero or less is raised to one second, so a save never happens without
            // waiting.
            if (this.saveDelay <= 0)
            {
                this.saveDelay = 1f;
            }
            // Counted in fixed steps: with a fixedDeltaTime of 0.02, one second takes about 50
            // fixed updates.
            while (this.saveDelay > 0)
            {
                yield return new WaitForFixedUpdate();
                this.saveDelay -= Time.fixedDeltaTime;
            }
            selectedPedal.generalFunctionsService.SaveAllSettings();
            IsSaving = false;
        }
        yield return null;
    }

    public IEnumerator PeriodicClutchConnectionCheck()
    {
        if (selectedPedal == null)
        {
            yield break;
        }
        clutchConnectionCheckRunning = true;
        while (true)
        {
            // Queries the peripheral connection state each second; on the first pass after focus
            // is lost, the loop clears the running flag and ends.
            selectedPedal.analogService.GetPeripheralConnectionState();
            if (!Application.isFocused)
            {
                clutchConnectionCheckRunning = false;
                yield break;
            }
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// enablePad and disablePad forward to the selected pedal's analog service and need a selected
    /// pedal.
    /// </summary>
    public void enablePad()
    {
        selectedPedal.analogService.EnablePadData();
    }

    public void disablePad()
    {
        selectedPedal.analogService.DisablePadData();
    }

    /// <summary>
    /// Registered on Application.wantsToQuit. The first request is refused and starts TimerToQuit,
    /// requests during the wait are also refused, and the request is allowed once readyToQuit is
    /// set.
    /// </summary>
    private bool WantsToQuit()
    {
        Debug.Log("Player prevented from quitting.");

        if (!startedQuitRoutine)
        {
            if (this.debugText != null)
            {
                this.debugText.text = "Prevented quitting";
            }
            StartCoroutine(TimerToQuit());
            startedQuitRoutine = true;
            return false;
        }
        else if (readyToQuit)
        {
            if (this.debugText != null)
            {
                this.debugText.text = "Quitting started";
            }
            return true;
        }
        return false;

    }

    /// <summary>
    /// Waits 2 s and then 1 s, three seconds in all, then marks the holder ready and quits again,
    /// which WantsToQuit now allows.
    /// </summary>
    private IEnumerator TimerToQuit()
    {
        yield return new WaitForSeconds(2f);
        if (this.debugText != null)
        {
            this.debugText.text = "waiting in coroutine";
        }
        yield return new WaitForSeconds(1f);

        readyToQuit = true;

        Application.Quit();
    }

}
