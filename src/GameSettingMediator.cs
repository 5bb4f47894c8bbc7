/*
 * Runs a game settings screen. Once GlobalData is ready, it has gameHandler build one item per
 * game and fills in each item's install path, plugin state, UDP ports and device-file patch state
 * from GlobalData. It then wires the item buttons to handlers in this class. Each handler changes
 * state through GlobalData and shows a localized result dialog; the path, add, remove and patch
 * handlers also rebuild the whole item list. Two endless coroutines run once per frame: one
 * refreshes status icons for items flagged as changed, and the other updates the detected-sim
 * label and the static simIsRunning flag. For the sims in simAndDeviceConfigPathDict, it reads the
 * install's device_defines.xml, matches device ids against ids built from known wheelbase USB
 * PID/VID pairs, and can rename entries or append cloned ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using QuavaVex.MelteNo.Manager;
using Assets.Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using MenuHandling.DialogBoxes;
using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.Tools;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

public class GameSettingMediator : MonoBehaviour
{
    /// <summary>
    /// Supplies the games list, the item handlers, their active and inactive lists, and the button
    /// registration methods; this class only passes in callbacks and sets item state.
    /// </summary>
    [SerializeField] private GameSettingGameHandler gameHandler;  

    [SerializeField] private TextMeshProUGUI gameDetectedText;

    /// <summary>
    /// The label is built as "&lt;sim display name&gt; &lt;gameDetectedlocalizedStr&gt; |
    /// &lt;gameDetectedStatuslocalizedStr&gt; &lt;localized connection state&gt;".
    /// </summary>
    [SerializeField] private LocalizedString gameDetectedlocalizedStr;
    [SerializeField] private LocalizedString gameDetectedStatuslocalizedStr;
    /// <summary>
    /// Every label in this list gets the same text: the detected or the not-detected wheel message,
    /// depending on whether a sim is running.
    /// </summary>
    [SerializeField] private List<TextMeshProUGUI> gameDetectedWheelInfoText = new List<TextMeshProUGUI>();
    [SerializeField] private LocalizedString gameDetectedWheelInfo;
    [SerializeField] private LocalizedString gameNotDetectedWheelInfo;

    [SerializeField] private LocalizedString gameErrorTitleInput;
    [SerializeField] private LocalizedString gameErrorTitleOutput;
    [SerializeField] private LocalizedString gameSuccessTitleInputOutput;

    [SerializeField] private LocalizedString gamePluginInstallSuccessTitle;
    [SerializeField] private LocalizedString gamePluginInstallFailTitle;

    [SerializeField] private LocalizedString gamePluginUninstallSuccessTitle;
    [SerializeField] private LocalizedString gamePluginUninstallFailTitle;

    [SerializeField] private LocalizedString gamePortGuideText;

    [SerializeField] private LocalizedString gameGuideOkButtonText;
    [SerializeField] private LocalizedString gameGuideCancelButtonText;
    
    [SerializeField] private LocalizedString gamePatchSuccessTitle;
    [SerializeField] private LocalizedString gamePatchSuccessText;
    
    [SerializeField] private LocalizedString gamePatchFailTitle;
    [SerializeField] private LocalizedString gamePatchFailText;
    
    [SerializeField] private LocalizedString gameFolderChangeSuccessTitle;
    [SerializeField] private LocalizedString gameFolderChangeSuccessText;
    
    [SerializeField] private LocalizedString gameFolderChangeFailTitle;
    [SerializeField] private LocalizedString gameFolderChangeFailText;

    /// <summary>
    /// Turn result enums from GlobalData into dialog body text. Plugin install and uninstall use
    /// separate localizers, so the same is_enabled value can read differently in the two dialogs.
    /// </summary>
    [SerializeField] private EnumLocalizer<is_enabled> pluginResultLocalizer;
    [SerializeField] private EnumLocalizer<is_enabled> pluginUninstallResultLocalizer;
    [SerializeField] private EnumLocalizer<PortResult> portResultLocalizer;
    [SerializeField] private EnumLocalizer<ConnectionState> connectionStateLocalizer;

    /// <summary>
    /// Re-entry guard for UpdateItemHandlerInfoState. The per-frame loop also checks it, so a
    /// refresh already in progress is not started again.
    /// </summary>
    private bool updatingInfoState = false;

    /// <summary>
    /// Starts at Sim_ID.Max so that, for any other running-sim value, the first comparison in
    /// GetCurrentDetectedSim differs and the labels are drawn on the first frame.
    /// </summary>
    private Sim_ID lastSimRunning = Sim_ID.Max;
    private ConnectionState lastConnectionState;

    /// <summary>
    /// Static, so other code can read it without holding this component; it is written only by
    /// GetCurrentDetectedSim.
    /// </summary>
    public static bool simIsRunning;

    /// <summary>
    /// Maps each generated device-define id string to the display name written into
    /// device_defines.xml. It is filled once in Start, and every device-file check compares against
    /// its full key set.
    /// </summary>
    private Dictionary<string, string> codemastersDeviceIdsAndNames = new Dictionary<string, string>();
    
    /// <summary>
    /// Sims whose install needs the device-define patch. Each entry gives the file path relative to
    /// the install folder, and the name of an existing device element that is cloned as a template
    /// for missing entries.
    /// </summary>
    private Dictionary<Sim_ID, CodemastersDeviceConfig> simAndDeviceConfigPathDict = new Dictionary<Sim_ID, CodemastersDeviceConfig>()
    {
        {Sim_ID.DR2, new CodemastersDeviceConfig(Path.Combine("input", "devices", "device_defines.xml"), "simucube2_pro")},
        {Sim_ID.GRID19, new CodemastersDeviceConfig(Path.Combine("input", "devices", "device_defines.xml"), "simucube2_pro")},
        {Sim_ID.GridL, new CodemastersDeviceConfig(Path.Combine("input", "devices", "device_defines.xml"), "simucube2_pro")},
        {Sim_ID.Dirt4, new CodemastersDeviceConfig(Path.Combine("input", "devices", "device_defines.xml"), "tm_tx")}
    };

    private IEnumerator Start()
    {
        // Waits frame by frame, logging each one, until GlobalData reports ready. Everything below
        // needs GlobalData.
        while (!GlobalData.IsInitialized())
        {
            Debug.Log("Global Data not initialized!!");
            yield return new WaitForEndOfFrame();
        }

        gameHandler.AddGameSavePortButtonActions(SaveGamePorts);
        // Must run before InitAfterGlobalDataIsReady. With an empty id dictionary, the device
        // check would find 0 of 0 devices and report every file as complete, so no patch button
        // would ever appear.
        GenerateCodemastersDeviceIdStrings();
        StartCoroutine(InitAfterGlobalDataIsReady());
    }
    
    /// <summary>
    /// Waiting for GlobalData to be ready before initializing
    /// </summary>
    private IEnumerator InitAfterGlobalDataIsReady()
    {
        // When started from Start, GlobalData is already initialized, so this loop normally exits
        // at once and the rest runs in the same frame as the StartCoroutine call.
        while (!GlobalData.IsInitialized())
        {
            yield return new WaitForEndOfFrame();
        }
        
        // The two loops start only after the first build, so they never see an empty item list
        // from before gameHandler.Init.
        RebuildGameSettingItems();
        StartCoroutine(GetCurrentDetectedSim());
        StartCoroutine(UpdateInformationIconsPeriodically());
    }
    
    /// <summary>
    /// A loop that checks and updates the item handler icons.
    /// </summary>
    /// <returns>Yield statement</returns>
    private IEnumerator UpdateInformationIconsPeriodically()
    {
        while (true)
        {
            if (!updatingInfoState)
            {
                // Only handlers whose enabledStateChanged flag is set are redrawn, so this
                // per-frame call does little work when nothing has changed.
                UpdateItemHandlerInfoState();
            }
            yield return new WaitForEndOfFrame();
        }
    }
    
    /// <summary>
    /// Detects and checks if is contained in current active sim install path list.
    /// </summary>
    private void DetectAndCheckGamePaths()
    {
        foreach (GameSettingGame game in gameHandler.games)
        {
            // The path is refreshed from GlobalData on every rebuild, so a path typed into the
            // item but rejected by GlobalData is replaced by the stored one.
            game.GameSaveInfo.gamePath = GlobalData.GetSimInstallationPath(game.simID);
            
            SetGameState(game, GlobalData.IsInstalled(game.simID));
        }

        // Must follow the state updates, because the active and inactive lists it builds are used
        // later by the icon refresh and by the patch-button setup.
        gameHandler.SortActiveAndInactiveItemHandlers();
    }
    
    /// <summary>
    /// Rebuilds the list of items based on the available games and their states.
    /// </summary>
    private void RebuildGameSettingItems()
    {
        // Recreates the item handlers, so every state and button action set below has to be
        // applied again after each rebuild.
        gameHandler.Init();

        foreach (GameSettingItemHandler itemHandler in gameHandler.GameSettingItemHandlers)
        {
            // Marks the games that have a device-define entry, which gameHandler uses when
            // deciding the add and remove button states.
            itemHandler.isFFBPatchGame = simAndDeviceConfigPathDict.Keys.Contains(itemHandler.game.simID);
        }
        
        DetectAndCheckGamePaths();
        // Runs after path detection because a PortSetup game with no UDP info in GlobalData is
        // switched to GameNotDetected here, overriding the installed state just set.
        GetGamePortsCurrentAll();
        UpdateItemHandlerInfoState(true);
        // Needs the sorted active list, because the patch indicator is shown only for active
        // handlers.
        SetupGameItemMissingDeviceDefineButtons();
        gameHandler.AddGameInstallPluginButtonActions(GamePluginInstall);
        gameHandler.AddGameUninstallPluginButtonActions(GamePluginUninstall);
        gameHandler.AddGamePathUpdateActions(GamePathChange);
        gameHandler.AddGameAddButtonAction(GameAdd);
        gameHandler.AddGameRemoveButtonAction(GameRemove);
        gameHandler.AddGamePatchButtonAction(GamePatch);
        gameHandler.UpdateItemHandlerAddAndRemoveButtonStates(simAndDeviceConfigPathDict);
    }
    
    /// <summary>
    /// Sets the setting type of the game's item handlers depending on whether the game is installed.
    /// </summary>
    /// <param name="game">The input game</param>
    /// <param name="state">The state of the game</param>
    private void SetGameState(GameSettingGame game, bool state)
    {
        // Every handler with the same simID is updated. An installed game shows its own setting
        // type; any other game shows GameNotDetected.
        foreach (GameSettingItemHandler itemHandler in gameHandler.GameSettingItemHandlers)
        {
            if (itemHandler.game.simID == game.simID)
            {
                if (state)
                {
                    itemHandler.SetGameSettingType(game.gameSettingType);
                }
                else
                {
                    itemHandler.SetGameSettingType(GameSettingType.GameNotDetected);
                }
            }
        }
    }
    
    /// <summary>
    /// Attempts to change and set the game save install path.
    /// </summary>
    private void GamePathChange(GameSettingItemHandler itemHandler)
    {
        // Only PluginSetup games count as a player change. That flag goes to GlobalData, and only
        // those games get a success or failure dialog.
        bool playerChange = itemHandler.game.gameSettingType == GameSettingType.PluginSetup;

        var resultPath = GlobalData.SetSimInstallationPath(itemHandler.game.simID, itemHandler.game.GameSaveInfo.gamePath, playerChange);

        if (playerChange)
        {
            // The change counts as failed when GlobalData returns no path, or returns a different
            // path from the one entered (GlobalData returns it with the trailing slash it stores).
            if (string.IsNullOrEmpty(resultPath) || resultPath != Misc.AddDirSlash(itemHandler.game.GameSaveInfo.gamePath))
            {
                DialogBoxHandler.instance.SpawnConfirmationDialog(gameFolderChangeFailTitle.GetLocalizedString(), gameFolderChangeFailText.GetLocalizedString());
            }
            else
            {
                DialogBoxHandler.instance.SpawnConfirmationDialog(gameFolderChangeSuccessTitle.GetLocalizedString(), gameFolderChangeSuccessText.GetLocalizedString());
            }
        }

        // Rebuilds whatever the result, so the item shows the path GlobalData actually kept.
        RebuildGameSettingItems();
    }
    
    /// <summary>
    /// Adds the game to list of games and saves it in a settings file.
    /// </summary>
    private void GameAdd(GameSettingItemHandler itemHandler)
    {
        // The path dialog is opened first, and the rebuild then shows whatever path state
        // GlobalData holds at that moment.
        itemHandler.SetupGamePathDialog();
        RebuildGameSettingItems();
    }

    /// <summary>
    /// Removes the game from the list of games and saves it in a settings file.
    /// </summary>
    private void GameRemove(GameSettingItemHandler itemHandler)
    {
        // Once the stored path is gone, the rebuild reports the game as not installed and moves it
        // to the inactive list.
        GlobalData.RemoveSimInstallationPath(itemHandler.game.simID);
        
        RebuildGameSettingItems();
    }
    
    /// <summary>
    /// Triggers rebuilding of game settings.
    /// </summary>
    private void GamePatch(GameSettingItemHandler itemHandler)
    {
        // Only a rebuild is needed here. The file patching itself is done by the action that
        // SetupGameItemMissingDeviceDefineButtons adds to each handler.
        RebuildGameSettingItems();
    }
    
    /// <summary>
    /// Method for setting up plugin for a game.
    /// </summary>
    private void GamePluginInstall(GameSettingItemHandler itemHandler)
    {
        Debug.Log("Installing plugin for " + itemHandler.game.gameName);
        // Both Enabled and Info count as a successful install below. Any other result counts as a
        // failure and marks the plugin as not installed.
        is_enabled result = GlobalData.SetEnabledState(itemHandler.game.simID, true);
        
        if (itemHandler.game.guideOnPluginInstall && (result == is_enabled.Enabled || result == is_enabled.Info))
        {
            // Guide games always show the Info text, even when the result was Enabled. The OK
            // button opens gameGuidePath; Cancel only closes the dialog.
            DialogBoxHandler.instance.SpawnUserAskDialog(gamePluginInstallSuccessTitle, pluginResultLocalizer.GetLocalizedString(is_enabled.Info), gameGuideOkButtonText, gameGuideCancelButtonText, () => Application.OpenURL(itemHandler.game.gameGuidePath));
            itemHandler.PluginInstalled = true;
        }
        else
        {
            if (result == is_enabled.Enabled || result == is_enabled.Info)
            {
                DialogBoxHandler.instance.SpawnConfirmationDialog(gamePluginInstallSuccessTitle.GetLocalizedString(), pluginResultLocalizer.GetLocalizedStringToString(result));
                itemHandler.PluginInstalled = true;
            }
            else
            {
                DialogBoxHandler.instance.SpawnConfirmationDialog(gamePluginInstallFailTitle.GetLocalizedString(), pluginResultLocalizer.GetLocalizedStringToString(result));
                itemHandler.PluginInstalled = false;
            }
        }

        Debug.Log("Plugin enabling " + itemHandler.game.gameName + " Result: " + result);
    }
    
    /// <summary>
    /// Method for removing the plugin of a game.
    /// </summary>
    private void GamePluginUninstall(GameSettingItemHandler itemHandler)
    {
        Debug.Log("Uninstalling plugin for " + itemHandler.game.gameName);
        is_enabled result = GlobalData.SetEnabledState(itemHandler.game.simID, false);

        // Only Disabled counts as removed. Any other result leaves PluginInstalled true, so the
        // item still shows the plugin as present.
        if (result == is_enabled.Disabled)
        {
            DialogBoxHandler.instance.SpawnConfirmationDialog(gamePluginUninstallSuccessTitle.GetLocalizedString(), pluginUninstallResultLocalizer.GetLocalizedStringToString(result));
            itemHandler.PluginInstalled = false;
        }
        else
        {
            DialogBoxHandler.instance.SpawnConfirmationDialog(gamePluginUninstallFailTitle.GetLocalizedString(), pluginUninstallResultLocalizer.GetLocalizedStringToString(result));
            itemHandler.PluginInstalled = true;
        }
    }
    
    /// <summary>
    /// Sets and validates data given in to item handler in and out port fields.
    /// </summary>
    /// <param name="itemHandler">Input item handler to update</param>
    private void SaveGamePorts(GameSettingItemHandler itemHandler)
    {
        // Both results start as UnknownError. A step that is skipped, such as a sim with no UDP
        // info, therefore shows as an error instead of a silent success.
        PortResult inputPortResult = PortResult.UnknownError;
        PortResult outputPortResult = PortResult.UnknownError;
        
        // Only a value above zero is treated as a usable port below, so an empty or rejected field
        // skips the receive-port change.
        int inputPort = GlobalData.PortInputValidate(itemHandler.inputFieldPortIn.text);

        var forwardings = GlobalData.GetUDPForwardingList(itemHandler.game.simID);

        // All existing forwardings are removed before the new one is added, so a game keeps at
        // most one forwarding from this screen. An empty or invalid output field simply clears
        // them. They go before the in-port is set, so the in and out ports can swap.
        foreach (UDPForwarding forwarding in forwardings)
        {
            GlobalData.RemoveUDPForwarding(itemHandler.game.simID, forwarding);
        }

        if (inputPort > 0 && GlobalData.GetUDPinfo(itemHandler.game.simID) != null)
        {
            // This sim is disabled before its receive port changes and re-enabled afterwards, so
            // it picks up the new port. Other sims are only enabled after the change.
            if (itemHandler.game.simID == Sim_ID.KartK)
            {
                GlobalData.SetEnabledState(itemHandler.game.simID, false);
            }
            
            inputPortResult = GlobalData.SetUDPReceivePort(itemHandler.game.simID, inputPort);
            
            // Runs even when SetUDPReceivePort failed, so saving ports also turns the game's data
            // feed on.
            GlobalData.SetEnabledState(itemHandler.game.simID, true);
        }
        
        int outputPort = GlobalData.PortInputValidate(itemHandler.inputFieldPortOut.text);

        if (outputPort > 0)
        {
            // If the sim has no UDP info, no forwarding is added and the output result stays
            // UnknownError, which produces the output error dialog.
            UDPInfo info = GlobalData.GetUDPinfo(itemHandler.game.simID);
			
            if(info != null)
            {
                UDPForwarding newForwarding = new UDPForwarding();
                newForwarding.port = outputPort;
                // Forwarding always targets the local machine; only the port comes from the field.
                newForwarding.IP_Str = "127.0.0.1";
                newForwarding.active = true;
                // The forwarded data keeps the sim's own receive format, so the receiver on the
                // output port gets the same packets.
                newForwarding.format = info.receiveDataFormat;
				
                outputPortResult = GlobalData.AddUDPForwarding(itemHandler.game.simID, newForwarding).result;
            }
        }
        else
        {
            // An empty output field counts as success, because the loop above has already removed
            // all forwardings. For example, in "20777" and out "" gives one receive port and no
            // forwarding.
            outputPortResult = PortResult.Success;
        }
        
        SpawnResultDialog(inputPortResult, outputPortResult, itemHandler.game);
		
        // Reloads both fields from GlobalData, so the UI shows the ports actually stored rather
        // than the text that was typed.
        GetGamePortsCurrent(itemHandler);
    }

    /// <summary>
    /// Spawns result dialog for either success or failure depending on parameters.
    /// </summary>
    /// <param name="inputResult">The result of input port being set or validated.</param>
    /// <param name="forwardResult">The result of forward port being set or validated</param>
    /// <param name="game">The currently used game</param>
    private void SpawnResultDialog(PortResult inputResult, PortResult forwardResult, GameSettingGame game)
    {
        // AlreadySet counts as success. The input error is checked first, so when both ports fail,
        // only the input error is shown.
        if (inputResult != PortResult.Success && inputResult != PortResult.AlreadySet)
        {
            DialogBoxHandler.instance.SpawnConfirmationDialog(gameErrorTitleInput.GetLocalizedString(), portResultLocalizer.GetLocalizedStringToString(inputResult));
            return;
        }
        
        if (forwardResult != PortResult.Success && forwardResult != PortResult.AlreadySet)
        {
            DialogBoxHandler.instance.SpawnConfirmationDialog(gameErrorTitleOutput.GetLocalizedString(), portResultLocalizer.GetLocalizedStringToString(forwardResult));
            return;
        }
        
        // Guide games get a dialog whose OK button opens gameGuidePath. Other games get a plain
        // confirmation showing the input port result.
        if (game.guideOnPluginInstall)
        {
            DialogBoxHandler.instance.SpawnUserAskDialog(gameSuccessTitleInputOutput, gamePortGuideText, gameGuideOkButtonText, gameGuideCancelButtonText, () => Application.OpenURL(game.gameGuidePath));
        }
        else
        {
            DialogBoxHandler.instance.SpawnConfirmationDialog(gameSuccessTitleInputOutput.GetLocalizedString(), portResultLocalizer.GetLocalizedStringToString(inputResult));
        }
    }
    
    /// <summary>
    /// Gets the current port settings and applies them to the component
    /// </summary>
    /// <param name="itemHandler">The item handler for the current game</param>
    private void GetGamePortsCurrent(GameSettingItemHandler itemHandler)
    {
        UDPInfo info = GlobalData.GetUDPinfo(itemHandler.game.simID);

        if (info == null)
        {
            // Only PortSetup games are switched to GameNotDetected when UDP info is missing; other
            // setting types keep their current state and fields.
            if (itemHandler.game.gameSettingType == GameSettingType.PortSetup)
            {
                Debug.Log("No UDP info found for " + itemHandler.game.gameName);
                itemHandler.SetGameSettingType(GameSettingType.GameNotDetected);
            }

            return;
        }
        
        itemHandler.SetUDPInPortInUI(info.UDP_Port);
        
        List<UDPForwarding> forwardings = GlobalData.GetUDPForwardingList(itemHandler.game.simID);
        
        // Only the first forwarding is shown. -1 is passed to the item as the value meaning no
        // forwarding is set.
        if (forwardings.Count > 0)
        {
            itemHandler.SetUDPOutPortsInUI(forwardings[0].port);
        }
        else
        {
            itemHandler.SetUDPOutPortsInUI(-1);
        }
    }
    
    /// <summary>
    /// Gets the current port settings and applies them to the components
    /// </summary>
    private void GetGamePortsCurrentAll()
    {
        foreach (GameSettingItemHandler itemHandler in gameHandler.GameSettingItemHandlers)
        {
            GetGamePortsCurrent(itemHandler);
        }
    }
    
    /// <summary>
    /// Updates all game setting item handlers to reflect their current info state.
    /// </summary>
    private void UpdateItemHandlerInfoState(bool forceUpdate = false)
    {
        // Guards against re-entry; the flag is cleared again at the end.
        if (updatingInfoState)
        {
            return;
        }

        updatingInfoState = true;

        foreach (GameSettingItemHandler itemHandler in gameHandler.GameSettingItemHandlers)
        {
            if (itemHandler.enabledStateChanged)
            {
                // The flag is cleared before the state is read, so each change is drawn once, and
                // the handler is skipped on later frames until something sets the flag again.
                itemHandler.enabledStateChanged = false;
                
                is_enabled pluginResult = GlobalData.GetEnabledState(itemHandler.game.simID);

                // All four indicators are cleared first, so each case below only turns on what it
                // needs, and inactive items end up with no indicator at all.
                itemHandler.SetCheckGrayState(false);
                itemHandler.SetInfoState(false);
                itemHandler.SetUnknownState(false);
                itemHandler.SetCheckState(false);

                if (!gameHandler.ItemHandlersInactive.Contains(itemHandler))
                {
                    // Enabled gives a check for every type except ManualSetup, which gets a grey
                    // check plus info. Info gives a check for NoSetup, or a grey check plus info
                    // for the other types. PluginSetup games with a guide also show info when
                    // Enabled.
                    switch (itemHandler.game.gameSettingType)
                    {
                        case GameSettingType.NoSetup:
                            if (pluginResult == is_enabled.Enabled || pluginResult == is_enabled.Info)
                            {
                                itemHandler.SetCheckState(true);
                            }

                            break;
                        case GameSettingType.PortSetup:
                            if (pluginResult == is_enabled.Enabled)
                            {
                                itemHandler.SetCheckState(true);
                            }
                            else if (pluginResult == is_enabled.Info)
                            {
                                itemHandler.SetCheckGrayState(true);
                                itemHandler.SetInfoState(true);
                            }

                            break;
                        case GameSettingType.PluginSetup:
                            if (pluginResult == is_enabled.Enabled)
                            {
                                itemHandler.SetCheckState(true);

                                if (itemHandler.game.guideOnPluginInstall)
                                {
                                    itemHandler.SetInfoState(true);
                                }
                            }
                            else if (pluginResult == is_enabled.Info)
                            {
                                itemHandler.SetCheckGrayState(true);
                                itemHandler.SetInfoState(true);
                            }

                            break;
                        case GameSettingType.ManualSetup:
                            if (pluginResult == is_enabled.Enabled || pluginResult == is_enabled.Info)
                            {
                                itemHandler.SetCheckGrayState(true);
                                itemHandler.SetInfoState(true);
                            }

                            break;
                    }

                    // Unknown adds its own indicator on top of the switch result, except for games
                    // shown as not detected; guide games also get the info icon.
                    if (pluginResult == is_enabled.Unknown && (itemHandler.game.gameSettingType != GameSettingType.GameNotDetected))
                    {
                        itemHandler.SetUnknownState(true);

                        if (itemHandler.game.guideOnPluginInstall)
                        {
                            itemHandler.SetInfoState(true);
                        }
                    }
                }
            }
        }

        updatingInfoState = false;
    }
    
    /// <summary>
    /// Gets and updates the currently detected game. For UI feedback.
    /// </summary>
    /// <returns>Standard IEnumerator loop</returns>
    private IEnumerator GetCurrentDetectedSim()
    {
        while (true)
        {
            // Labels are redrawn only when the running sim or the connection state changes, not on
            // every frame.
            if (GlobalData.SimRunning != lastSimRunning || GlobalData.ConnectionInfo != lastConnectionState)
            {
                if (GlobalData.SimRunning != Sim_ID.None)
                {
                    StringBuilder gameBuilder = new StringBuilder();

                    // The display-name lookup uses the running sim as its key, so that sim must
                    // have an entry in GlobalData's display-name dictionary.
                    gameBuilder.Append(GlobalData.GetSimDisplayNamesDictionary()[GlobalData.SimRunning]);
                    gameBuilder.Append(" ");

                    gameBuilder.Append(gameDetectedlocalizedStr.GetLocalizedString());

                    gameBuilder.Append(" | ");
                    gameBuilder.Append(gameDetectedStatuslocalizedStr.GetLocalizedString());

                    gameBuilder.Append(" ");
                    gameBuilder.Append(connectionStateLocalizer.GetLocalizedStringToString(GlobalData.ConnectionInfo));
                    
                    gameDetectedText.text = gameBuilder.ToString();

                    foreach (var detectedWheelInfoText in gameDetectedWheelInfoText)
                    {
                        detectedWheelInfoText.text = gameDetectedWheelInfo.GetLocalizedString();
                    }

                    // Set in both branches, so the static flag always follows the last sim value
                    // seen here.
                    simIsRunning = true;
                }
                else
                {
                    gameDetectedText.text = string.Empty;
                    
                    foreach (var detectedWheelInfoText in gameDetectedWheelInfoText)
                    {
                        detectedWheelInfoText.text = gameNotDetectedWheelInfo.GetLocalizedString();
                    }
                    
                    simIsRunning = false;
                }
                
                // Both values are stored only after a redraw, so the next frame compares against
                // what is currently shown.
                lastSimRunning = GlobalData.SimRunning;
                lastConnectionState = GlobalData.ConnectionInfo;
            }

            yield return new WaitForEndOfFrame();
        }
    }
    
    /// <summary>
    /// Generates the deviceIDString list for device definitions of codemasters titles patch.
    /// </summary>
    private void GenerateCodemastersDeviceIdStrings()
    {
        // Note that it is ok that multiple wheelbases are falsely displayed,
        // since no one will realistically use more than one _wheelbase product with codemaster titles
        var wheelbaseTypes = GlobalDeviceManager.GetImplementationsOf<RenroTorWheelbase>().ToList();
        // Keeps the device-id entries whose key is one of the wheelbase implementation types. Each
        // entry can carry several USB device ids and has one device name.
        var wheelbaseDeviceIds = GlobalDeviceManager.RenroTorDeviceIdsDict.Where(keyValuePair => wheelbaseTypes.Contains(keyValuePair.Key)).Select(keyValuePair => keyValuePair.Value).ToList();
        foreach (var wheelbaseDeviceId in wheelbaseDeviceIds)
        {
            var pidVidHolders = wheelbaseDeviceId.deviceIds.Select(deviceId => PidVidHolder.FromUsbDeviceId(deviceId)).ToList();
        
            foreach (var pidVidHolder in pidVidHolders)
            {
                // Builds a brace-wrapped id from the PID and VID as four upper-case hex digits
                // each, followed by a fixed tail. For example, PID 0x1234 and VID 0xABCD give
                // "{1234ABCD-0000-0000-0000-504944564944}".
                var codemastersDeviceId = $@"{{{pidVidHolder.Pid:X4}{pidVidHolder.Vid:X4}-0000-0000-0000-504944564944}}";
                // Dictionary.Add throws on a repeated key, so the same PID/VID pair must not
                // appear twice. This also means the method can run only once per component.
                codemastersDeviceIdsAndNames.Add(codemastersDeviceId, FormatDeviceNameForDeviceDefines(wheelbaseDeviceId.deviceName));
            }
        }
        
    }
    
    /// <summary>
    /// Checks all codemasters titles - that exists in the dictionary, for missing configuration entries in device_defines.xml
    /// This is used to determine if the Patch device defines button shall be shown, and to trigger its use of course.
    /// </summary>
    private void CheckCodemastersGamesForMissingDeviceDefines(Sim_ID simID)
    {
        foreach (GameSettingGame game in gameHandler.games)
        {
            if (simAndDeviceConfigPathDict.Keys.Contains(simID))
            {
                CheckForMissingDevicesForCodemastersSim(simID, simAndDeviceConfigPathDict[simID], game.GameSaveInfo.gamePath, true, true);
            }
        }
    }
    
    /// <summary>
    /// Resets all game setting item handler patch states, and sets onclick actions on patch buttons to apply and current config.
    /// </summary>
    private void SetupGameItemMissingDeviceDefineButtons()
    {
        foreach (GameSettingItemHandler itemHandler in gameHandler.GameSettingItemHandlers)
        {
            // Every handler's patch indicator is cleared first, so only the sims checked below can
            // show it.
            itemHandler.SetPatchState(false);
            var simID = itemHandler.game.simID;
            
            //Check if a special game - in the device_defines.xml check dictionary
            if (simAndDeviceConfigPathDict.ContainsKey(simID))
            {
                bool isActiveGame = simAndDeviceConfigPathDict.ContainsKey(simID);
                // Runs with addMissingDevices false but name adjustment on. Even this check can
                // rename existing entries, save the file, and create the one-time .bak copy.
                bool deviceDefineIsMissingDevices = CheckForMissingDevicesForCodemastersSim(simID, simAndDeviceConfigPathDict[simID], itemHandler.game.GameSaveInfo.gamePath, false, true);

                if (isActiveGame && deviceDefineIsMissingDevices) 
                {
                    // The indicator is shown only for active items, but the patch action is added
                    // either way.
                    if (gameHandler.ItemHandlersActive.Contains(itemHandler))
                        itemHandler.SetPatchState(true);
                    itemHandler.AddGamePatchAction(delegate
                    {
                        // Runs the check again with patching enabled. A true result means devices
                        // are still missing, so the failure dialog is shown.
                        if (CheckForMissingDevicesForCodemastersSim(simID, simAndDeviceConfigPathDict[simID],
                            itemHandler.game.GameSaveInfo.gamePath, true, true))
                        {
                            DialogBoxHandler.instance.SpawnConfirmationDialog(gamePatchFailTitle.GetLocalizedString(), gamePatchFailText.GetLocalizedString());
                        }
                        else
                        {
                            DialogBoxHandler.instance.SpawnConfirmationDialog(gamePatchSuccessTitle.GetLocalizedString(), gamePatchSuccessText.GetLocalizedString());
                        }
                        // Rebuilds afterwards, so the indicator and actions reflect the patched
                        // file.
                        RebuildGameSettingItems();
                    });
                }
            }
        }
    }

    /// <summary>
    /// Checks codemasters sim device_define.
    /// Optionally adds missing elements, or changes existing devices
    /// </summary>
    /// <param name="addMissingDevices"> Optional: should the devices in the dictionary be added to device_defines.xml </param>
    /// <returns> true if there are missing devices, also returns true if
    /// addMissingDevices is true and they were added successfully </returns>
    private bool CheckForMissingDevicesForCodemastersSim(Sim_ID simID,
        CodemastersDeviceConfig deviceConfig,
        string installPath,
        bool addMissingDevices = false,
        bool adjustNamesIfChanged = false)
    {
        // Joined by plain string concatenation, so installPath must end with a directory
        // separator, for example "C:\Games\Sim\" + "input\devices\device_defines.xml".
        var fullyQualifiedPathToConfigFile = installPath + deviceConfig.pathToDeviceDefines;
        
        if (!File.Exists(fullyQualifiedPathToConfigFile))
        {
            //No config - cannot validate, assuming missing devices;
            return true;
        }

        XDocument deviceDefinesDoc;
        
        // A backup is made only before a call that may write the file, and only when none exists,
        // so the .bak keeps the first version seen and is never overwritten.
        if (!File.Exists(fullyQualifiedPathToConfigFile + ".bak") && (addMissingDevices || adjustNamesIfChanged))
        {
            File.Copy(fullyQualifiedPathToConfigFile, fullyQualifiedPathToConfigFile + ".bak");
        }

        using (TextReader tr = new StreamReader(fullyQualifiedPathToConfigFile))
        {
            try
            {
                // The DOCTYPE is ignored and no resolver is set, so no external DTD or entity is
                // loaded while parsing.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (XmlReader xmlReader = XmlReader.Create(tr, readerSettings))
                {
                    deviceDefinesDoc = XDocument.Load(xmlReader);
                }
            }
            catch (Exception)
            {
                // Cannot read - assuming missing devicess
                return true;
            }

            XElement deviceDefinesRootElement = deviceDefinesDoc.Root;
            XElement exisitingDeviceToCopyFrom = null;
            var identifiedDevices = new Dictionary<string, string>();
            var aDeviceNameChanged = false;

            if (deviceDefinesRootElement is null)
            {
                // Cannot read or empty - assuming missing devices
                return true;
            }

            foreach (XElement deviceElement in deviceDefinesRootElement.Elements())
            {
                //if we find the game handling device to copy from, we save it in deviceToCopyFrom
                bool thisDeviceCountsAsAnCalvelinDevice = false;

                foreach (var deviceAttribute in deviceElement.Attributes())
                {
                    // The template lookup runs once per attribute of the element. When several
                    // elements carry the template name, the last one in the file is used.
                    var nameAttribute = deviceElement.Attribute(@"name");
                    if (nameAttribute != null && nameAttribute.Value.Equals(deviceConfig.existingDeviceToCopyName))
                        exisitingDeviceToCopyFrom = deviceElement;

                    // Only the "id" attribute is matched against the generated ids. After the
                    // first match, the attribute loop stops for this element.
                    if (deviceAttribute.Name.ToString().Equals(@"id"))
                    {
                        foreach (var codemastersDeviceId in codemastersDeviceIdsAndNames)
                        {
                            if (codemastersDeviceId.Key.Equals(deviceAttribute.Value)) //this device is one of our wheelbases
                            {
                                thisDeviceCountsAsAnCalvelinDevice = true;
                                // Keyed by id, so the same id appearing on several elements is
                                // counted once in the completeness check below.
                                identifiedDevices[codemastersDeviceId.Key] = codemastersDeviceId.Value;
                                var newDeviceName = codemastersDeviceId.Value;
                                if (nameAttribute != null && nameAttribute.Value != newDeviceName && adjustNamesIfChanged)
                                {
                                    nameAttribute.Value = newDeviceName;
                                    aDeviceNameChanged = true;
                                }
                                break;
                            }
                        }
                        if (thisDeviceCountsAsAnCalvelinDevice) break;
                    }
                }
            }
            // The reader must be closed before SaveXDocument opens the same file for writing.
            tr.Close();
            
            // All generated ids were found. The file is saved only if names were changed;
            // otherwise it is left untouched.
            if (identifiedDevices.Count == codemastersDeviceIdsAndNames.Count) // has all devices
            {
                if (aDeviceNameChanged)
                {
                    SaveXDocument(fullyQualifiedPathToConfigFile, deviceDefinesDoc);
                }
                return false;
            }

            if (exisitingDeviceToCopyFrom == null || !addMissingDevices)
            {
                // missing devices, but cannot patch (no deviceToCopy or no bool set)
                return true;
            }

            //missing devices, but we can patch it - and is set to do so:
            var missingDeviceIds = codemastersDeviceIdsAndNames.Keys.Where(codemastersDeviceIdString => !identifiedDevices.Keys.Contains(codemastersDeviceIdString)).ToList();

            // Each missing id gets a deep copy of the template element with its id and name
            // replaced. The copies are added at the end of the root element.
            foreach (var missingDeviceId in missingDeviceIds)
            {
                var deviceName = codemastersDeviceIdsAndNames[missingDeviceId];
                
                XElement element = new XElement(exisitingDeviceToCopyFrom);
                
                var idAttribute = element.Attribute(@"id");
                if (idAttribute != null)
                    idAttribute.Value = missingDeviceId;

                var nameAttribute = element.Attribute(@"name");
                if (nameAttribute != null)
                    nameAttribute.Value = deviceName;
                
                deviceDefinesRootElement.Add(element);
            }

            SaveXDocument(fullyQualifiedPathToConfigFile, deviceDefinesDoc);
            
            // After patching, the method reports no missing devices. This is why the patch action
            // treats a true result as a failed patch.
            return false;
        }
    }

    private static void SaveXDocument(string fullPath, XDocument deviceDefinesDoc)
    {
        // StreamWriter overwrites the whole file with the serialized document.
        using (TextWriter tw = new StreamWriter(fullPath))
        {
            deviceDefinesDoc.Save(tw);
            tw.Close();
            tw.Dispose();
        }
    }

    private string FormatDeviceNameForDeviceDefines(string deviceName)
    {
        // Adds a fixed word and a space in front of the device name. Names are compared with
        // exactly this form, so an entry without the prefix is renamed when name adjustment is on.
        return @"Calvelin " + deviceName;
    }
}
