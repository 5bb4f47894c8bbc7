/*
 * Drives one game's settings panel. It shows the panel's title and status icons, wires its plugin,
 * folder, guide, add, remove and patch buttons to callback lists or UnityEvents, and checks edited
 * UDP ports against GlobalData. SetGame must come before Start, because Start wires the add button
 * from the game's setting type. Editing a port field rewrites the field, hides and locks the check
 * icons, and enables the save button. SaveButtonStateCheck then compares the fields with the
 * stored ports and either disables the button again or keeps polling each frame until they match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using Race_Hub_Scripts.MelteNo.XML;
using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GameSettingItemHandler : MonoBehaviour
{
    public GameSettingGame game;
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private SubPanelSelector<GameSettingType> subPanelSelector;
    [SerializeField] private ColorStyleNames inactiveTextColor;
    [SerializeField] private ColorStyleNames activeTextColor;
    [SerializeField] private TextMeshProUGUI noSetupText;
    [SerializeField] public Button buttonFindFolder;
    [SerializeField] public Button buttonSaveConfig;
    [SerializeField] public Button buttonOpenGuide;
    [SerializeField] public Button buttonAdd;
    [SerializeField] public Button ButtonRemove;
    [SerializeField] public Button buttonInstallPlugin;
    [SerializeField] public Button buttonUninstallPlugin;
    [SerializeField] public Button buttonPatch;

    private bool pluginInstalled = false;

    /// <summary>
    /// The setter also swaps which of the install and uninstall buttons is visible and raises
    /// enabledStateChanged. It can run before Start, which reapplies the same visibility from the
    /// field.
    /// </summary>
    public bool PluginInstalled
    {
        get => pluginInstalled;
        set
        {
            pluginInstalled = value;
            enabledStateChanged = true;
            buttonInstallPlugin.gameObject.SetActive(!pluginInstalled);
            buttonUninstallPlugin.gameObject.SetActive(pluginInstalled);
        }
    }

    [SerializeField] public Image check;
    [SerializeField] public Image checkGray;
    [SerializeField] public Image unknown;
    [SerializeField] public Image info;

    [SerializeField] public TextMeshProUGUI legacyMode;

    [SerializeField] public TMP_InputField inputFieldPortIn;
    [SerializeField] public TMP_InputField inputFieldPortOut;
    [SerializeField] private ToolTipInstantiator toolTipInput;
    [SerializeField] private ToolTipInstantiator toolTipOutput;

    [SerializeField] public ToolTipInstantiator tooltipPath;

    /// <summary>
    /// The panel's own type, separate from game.gameSettingType; it selects the visible sub-panel
    /// and the title color.
    /// </summary>
    private GameSettingType gameSettingType = GameSettingType.GameNotDetected;

    private List<Action<GameSettingItemHandler>> installButtonActions = new List<Action<GameSettingItemHandler>>();
    private List<Action<GameSettingItemHandler>> uninstallButtonActions = new List<Action<GameSettingItemHandler>>();
    private List<Action<GameSettingItemHandler>> pathUpdatedActions = new List<Action<GameSettingItemHandler>>();
    /// <summary>
    /// Set to true when the plugin state is assigned or when the port fields match the stored
    /// values again.
    /// </summary>
    public bool enabledStateChanged = true;
    /// <summary>
    /// Guards SaveButtonStateCheckPeriodic so that only one polling loop runs at a time.
    /// </summary>
    private bool saveButtonStateCheckRunning = false;

    /// <summary>
    /// True while a port edit is unsaved; it stops SetCheckState and SetCheckGrayState from
    /// changing the check icons.
    /// </summary>
    private bool checkChangeNotAllowed = false;

    /// <summary>
    /// Read once in Start by SetupGamePathDialog; changing it later does not rewire the add button.
    /// </summary>
    public bool isFFBPatchGame;

    public GameSettingType GameSettingType => gameSettingType;

    public string folderUserDefineDefault;

    private void Start()
    {
        SetupPluginInstallButtons();

        SetupGamePathDialog();

        AddOpenGuideConfigAction(OpenGuide);

        buttonSaveConfig.interactable = false;
        checkChangeNotAllowed = false;

        inputFieldPortIn.onEndEdit.AddListener(PortInputChangeIn);
        inputFieldPortIn.onDeselect.AddListener(PortInputChangeIn);

        inputFieldPortOut.onEndEdit.AddListener(PortInputChangeOut);
        inputFieldPortOut.onDeselect.AddListener(PortInputChangeOut);

        // When this panel is made by GameSettingGameHandler.Init, the save-port relay is added
        // before this Start runs. A save click therefore runs the save callbacks first and this
        // check afterwards.
        buttonSaveConfig.onClick.AddListener(SaveButtonStateCheck);

        buttonInstallPlugin.gameObject.SetActive(!pluginInstalled);
        buttonUninstallPlugin.gameObject.SetActive(pluginInstalled);
    }

    private void SaveButtonStateCheck()
    {
        bool inputPortsOut = false;
        // A game without UDP info matches an empty in field, as a game without forwarding matches
        // an empty out field.
        bool inputPortsIn =
            (GlobalData.GetUDPinfo(game.simID)?.UDP_Port ?? -1) ==
            GlobalData.PortInputValidate(inputFieldPortIn.text);

        List<UDPForwarding>
            forwardingList = GlobalData.GetUDPForwardingList(game.simID);
        // With forwarding entries, only the first entry's port is compared. With none, the out
        // side matches only an empty field.
        if (forwardingList.Count > 0)
        {
            inputPortsOut = forwardingList[0].port == GlobalData.PortInputValidate(inputFieldPortOut.text);
        }
        else if ((forwardingList.Count == 0) && inputFieldPortOut.text == string.Empty)
        {
            inputPortsOut = true;
        }


        // A match ends the edit. Disabling the button also ends the polling loop, whose while
        // condition reads interactable.
        if (inputPortsIn && inputPortsOut)
        {
            buttonSaveConfig.interactable = false;
            checkChangeNotAllowed = false;
            saveButtonStateCheckRunning = false;
            enabledStateChanged = true;
        }
        else
        {
            StartCoroutine(SaveButtonStateCheckPeriodic());
        }
    }

    /// <summary>
    /// Polls once per frame while the save button stays enabled. On a mismatch, each pass calls
    /// SaveButtonStateCheck, which starts this coroutine again. That second start returns at once
    /// because saveButtonStateCheckRunning is already set, so only one loop runs.
    /// </summary>
    IEnumerator SaveButtonStateCheckPeriodic()
    {
        if (saveButtonStateCheckRunning)
        {
            yield break;
        }

        saveButtonStateCheckRunning = true;
        while (buttonSaveConfig.interactable)
        {
            yield return new WaitForEndOfFrame();
            if (saveButtonStateCheckRunning)
            {
                SaveButtonStateCheck();
            }
        }

        saveButtonStateCheckRunning = false;
    }

    /// <summary>
    /// Shows the sub-panel registered for the type and uses the inactive title color only for
    /// GameNotDetected.
    /// </summary>
    public void SetGameSettingType(GameSettingType type)
    {
        gameSettingType = type;
        subPanelSelector.SetPanelActive(gameSettingType);
        if (gameSettingType == GameSettingType.GameNotDetected)
        {
            SetTitleColor(inactiveTextColor);
        }
        else
        {
            SetTitleColor(activeTextColor);
        }
    }

    /// <summary>
    /// Has no effect while checkChangeNotAllowed is set; the port handlers hide the icons
    /// themselves in that case.
    /// </summary>
    public void SetCheckState(bool state)
    {
        if (!checkChangeNotAllowed) check.gameObject.SetActive(state);
    }

    public void SetCheckGrayState(bool state)
    {
        if (!checkChangeNotAllowed)
        {
            checkGray.gameObject.SetActive(state);
        }
    }

    /// <summary>
    /// Unlike the check icons, not blocked by checkChangeNotAllowed.
    /// </summary>
    public void SetUnknownState(bool state)
    {
        unknown.gameObject.SetActive(state);
    }

    public void SetInfoState(bool state)
    {
        info.gameObject.SetActive(state);
    }


    public void SetAddButtonState(bool state)
    {
        buttonAdd.gameObject.SetActive(state);
    }

    public void SetRemoveButtonState(bool state)
    {
        ButtonRemove.gameObject.SetActive(state);
    }

    public void SetLegacyModeState(bool state)
    {
        legacyMode.gameObject.SetActive(state);
    }

    public void SetPatchState(bool state)
    {
        buttonPatch.gameObject.SetActive(state);
    }

    public void SetDeviceDefineButtonInteractable(bool interactable)
    {
        Debug.Log("Device define button for: " + name);
    }
    
    private void UpdateGameName()
    {
        title.text = this.game.gameName;
    }
    
    private void UpdateGamePath(string newGamePath)
    {
        game.GameSaveInfo.gamePath = newGamePath;
    }

    /// <summary>
    /// Also sets the title from the game name.
    /// </summary>
    public void SetGame(GameSettingGame newGame)
    {
        game = newGame;
        UpdateGameName();
    }

    public void SetTitleColor(ColorStyleNames colorStyle)
    {
        title.color = ColorStyleUtil.instance.GetColorFromStyle(colorStyle);
    }

    public void AddSavePortConfigAction(UnityAction action)
    {
        this.buttonSaveConfig.onClick.AddListener(action);
    }

    public void AddOpenGuideConfigAction(UnityAction action)
    {
        this.buttonOpenGuide.onClick.AddListener(action);
    }

    public void AddGameAddButtonAction(UnityAction action)
    {
        this.buttonAdd.onClick.AddListener(action);
    }

    public void AddGameRemoveButtonAction(UnityAction action)
    {
        this.ButtonRemove.onClick.AddListener(action);
    }

    public void AddGamePatchAction(UnityAction action)
    {
        this.buttonPatch.onClick.AddListener(action);
    }

    public void AddInstallButtonAction(Action<GameSettingItemHandler> action)
    {
        installButtonActions.Add(action);
    }

    public void AddUninstallButtonAction(Action<GameSettingItemHandler> action)
    {
        uninstallButtonActions.Add(action);
    }


    public void AddPathUpdateAction(Action<GameSettingItemHandler> action)
    {
        pathUpdatedActions.Add(action);
    }

    /// <summary>
    /// A negative port clears the field; the text is set without notifying the field's listeners.
    /// </summary>
    public void SetUDPInPortInUI(int port)
    {
        if (port < 0)
        {
            inputFieldPortIn.SetTextWithoutNotify(string.Empty);
            return;
        }

        inputFieldPortIn.SetTextWithoutNotify(port.ToString());
    }

    public void SetUDPOutPortsInUI(int port)
    {
        if (port < 0)
        {
            inputFieldPortOut.SetTextWithoutNotify(string.Empty);
            return;
        }

        inputFieldPortOut.SetTextWithoutNotify(port.ToString());
    }


    public void SetFolderButtonState(bool state)
    {
        buttonFindFolder.gameObject.SetActive(state);
    }


    /// <summary>
    /// The clicks read the callback lists at click time, so install and uninstall actions added
    /// after Start still run, each receiving this panel.
    /// </summary>
    private void SetupPluginInstallButtons()
    {
        buttonInstallPlugin.onClick.AddListener(() => { 
            ActionUtil.RunActionListWithT(installButtonActions, this);
        });

        buttonUninstallPlugin.onClick.AddListener(() => { 
            ActionUtil.RunActionListWithT(uninstallButtonActions, this);
        });
    }

    /// <summary>
    /// Called from Start. The folder button always opens the folder picker. For plugin or patch
    /// games, the add button does too. For other games, it stores "c:\\" as the path, which
    /// GameSettingGameHandler treats as a user-added entry, and runs the path-updated callbacks.
    /// </summary>
    public void SetupGamePathDialog()
    {
        buttonFindFolder.onClick.AddListener(() =>
        {
            StartFolderUpdate();
        });

        if (game.gameSettingType == GameSettingType.PluginSetup || isFFBPatchGame)
        {
            buttonAdd.onClick.AddListener(() =>
            {
                StartFolderUpdate();
            });
        }
        else
        {
            buttonAdd.onClick.AddListener(() =>
            {
                UpdateGamePath("c:\\");
                ActionUtil.RunActionListWithT(pathUpdatedActions, this);
            });
        }
    }

    /// <summary>
    /// The picker starts at the current path. An empty result leaves the path unchanged; otherwise
    /// only the first returned path is kept, and then the path-updated callbacks run.
    /// </summary>
    private void StartFolderUpdate()
    {
        FileSelectWrapper.OpenFolderPanelWithAction("Please select the " + game.gameName + " root path",
            game.GameSaveInfo.gamePath, false,
            newPath =>
            {
                if (newPath.Length == 0)
                {
                    return;
                }

                UpdateGamePath(newPath[0]);
                ActionUtil.RunActionListWithT(pathUpdatedActions, this);
            });
    }

    /// <summary>
    /// While this game is the running sim, the typed value is ignored. That case, or a negative
    /// result from PortInputValidate, falls back to the stored in port, or clears the field when
    /// GlobalData has no UDP info. The field is rewritten with the result, the check icons are
    /// hidden and locked, and save is enabled. SaveButtonStateCheck may disable save again at once
    /// if the result equals the stored port.
    /// </summary>
    private void PortInputChangeIn(string input)
    {
        int portInt = -1;
        if (game.gameSettingType != GameSettingType.PortSetup)
        {
            SetUDPInPortInUI(portInt);
        }

        if (game.simID != GlobalData.SimRunning)
        {
            portInt = GlobalData.PortInputValidate(input);
        }

        if (portInt < 0)
        {
            var info = GlobalData.GetUDPinfo(game.simID);
            if (info != null)
            {
                portInt = info.UDP_Port;
            }
        }

        SetUDPInPortInUI(portInt);
        check.gameObject.SetActive(false);
        checkGray.gameObject.SetActive(false);
        checkChangeNotAllowed = true;
        buttonSaveConfig.interactable = true;

        SaveButtonStateCheck();
    }

    /// <summary>
    /// Unlike the in port, there is no running-sim guard here. A negative result from
    /// PortInputValidate falls back to the first forwarding port unless the field is empty. An
    /// emptied field therefore stays empty and matches only a game with no forwarding entries.
    /// </summary>
    private void PortInputChangeOut(string input)
    {
        int portInt = -1;
        if (game.gameSettingType != GameSettingType.PortSetup)
        {
            SetUDPOutPortsInUI(portInt);
        }

        portInt = GlobalData.PortInputValidate(input);

        if (portInt < 0)
        {
            List<UDPForwarding>
                forwardingList = GlobalData.GetUDPForwardingList(game.simID);
            if (forwardingList.Count > 0 && input != string.Empty)
            {
                portInt = forwardingList[0].port;
            }
        }

        SetUDPOutPortsInUI(portInt);

        check.gameObject.SetActive(false);
        checkGray.gameObject.SetActive(false);
        checkChangeNotAllowed = true;
        buttonSaveConfig.interactable = true;

        SaveButtonStateCheck();
    }

    private void OpenGuide()
    {
        Application.OpenURL(game.gameGuidePath);
    }

    public void EnableInputToolTip()
    {
        toolTipInput.ShowToolTip();
    }

    public void DisableInputToolTip()
    {
        toolTipInput.HideToolTip();
    }

    public void EnableOutputToolTip()
    {
        toolTipOutput.ShowToolTip();
    }

    public void DisableOutputToolTip()
    {
        toolTipOutput.HideToolTip();
    }
}
