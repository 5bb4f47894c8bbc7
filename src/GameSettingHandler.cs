/*
 * Builds one settings panel per sim listed by GlobalData, keeps the list of their item handlers,
 * and passes callers' button callbacks on to every panel. Init must run first: it destroys old
 * panels, creates new ones with their game data, hooks up the save-port relay, and marks every
 * panel as not detected. Most Add...Actions methods reach only the handlers that exist when they
 * are called. Save-port actions are the exception: they are kept here and read at click time.
 * Later calls sort the panels into the active or inactive parent and set each panel's add, remove
 * and folder buttons from its install state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Race_Hub_Scripts.Services.SimData;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class GameSettingGameSaveInfo
{
    [SerializeField] public string gameName;
    [SerializeField] public string gamePath;
}

[Serializable]
public class GameSettingGame
{
    [SerializeField] public string gameName;
    [SerializeField] public Sim_ID simID;
    [SerializeField] public GameSettingType gameSettingType;
    [SerializeField] public string gameGuidePath;
    [SerializeField] public bool guideOnPluginInstall;
    [SerializeField] public bool userSelectableFolder;
    /// <summary>
    /// Initialised inline so InstantiateGameItems can write gameName and gamePath straight into
    /// GameSaveInfo without creating it first.
    /// </summary>
    [SerializeField] private GameSettingGameSaveInfo gameSaveInfo = new GameSettingGameSaveInfo();
    public GameSettingGameSaveInfo GameSaveInfo { get { return gameSaveInfo; } set { gameSaveInfo = value; } }
}

public class GameSettingGameHandler : MonoBehaviour
{
    [SerializeField] private Transform gameSettingItemParent;
    [SerializeField] private Transform gameSettingItemParentInactive;
    [SerializeField] private GameObject gameSettingItemPrefab;
    /// <summary>
    /// Root objects of the panels made by InstantiateGameItems, one entry added per panel.
    /// </summary>
    private List<GameObject> gameSettingItems = new List<GameObject>();

    /// <summary>
    /// Sim IDs whose active panels show the legacy-mode label; read in
    /// SortActiveAndInactiveItemHandlers.
    /// </summary>
    [SerializeField] public List<Sim_ID> LegacyModeGames = new List<Sim_ID>();
    [SerializeField] public List<GameSettingItemHandler> GameSettingItemHandlers = new List<GameSettingItemHandler>();
    /// <summary>
    /// Filled by SortActiveAndInactiveItemHandlers from each handler's own setting type; both lists
    /// are cleared and rebuilt on every sort.
    /// </summary>
    public List<GameSettingItemHandler> ItemHandlersActive = new List<GameSettingItemHandler>();
    public List<GameSettingItemHandler> ItemHandlersInactive = new List<GameSettingItemHandler>();
    /// <summary>
    /// Save-port callbacks collected by AddGameSavePortButtonActions. Each panel's save button runs
    /// them all through SavePortConfigUnityActionWrapper, so actions added before or after Init
    /// reach every panel.
    /// </summary>
    private List<Action<GameSettingItemHandler>> SetupSavePortActions = new List<Action<GameSettingItemHandler>>();

    //With Unity we can add several default values from the inspector, but I want this optional
    [NonSerialized] public GameSettingGame[] games;

    /// <summary>
    /// Path value that marks a user-added entry. UpdateItemHandlerAddAndRemoveButtonStates shows
    /// the remove button only when a game's path equals it, and it is also handed to each panel.
    /// </summary>
    private string folderUserDefineDefault = "c:\\";

    /// <summary>
    /// Static, so it is shared by all instances; it is false while Init rebuilds the panels and
    /// true once every panel is built and reset.
    /// </summary>
    public static bool initialized = false;

    /// <summary>
    /// Order matters. The relay hookup needs the freshly filled GameSettingItemHandlers. The final
    /// loop resets each handler's own type to GameNotDetected, so every panel counts as inactive in
    /// SortActiveAndInactiveItemHandlers until its real type is set.
    /// </summary>
    public void Init()
    {
        initialized = false;
        //Destroy all previously created items
        DestroyChildren();

        InstantiateGameItems();
        SetupSavePortConfigUnityActionWrapper();

        foreach (GameSettingItemHandler handler in GameSettingItemHandlers)
        {
            handler.SetGameSettingType(GameSettingType.GameNotDetected);
        }

        initialized = true;
    }

    private void DestroyChildren()
    {
        foreach (Transform child in gameSettingItemParent)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in gameSettingItemParentInactive)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Registers the action only on the handlers that exist now; a later Init creates new handlers
    /// without it, so it has to be added again after each Init.
    /// </summary>
    public void AddGameInstallPluginButtonActions(Action<GameSettingItemHandler> action)
    {
        foreach (GameSettingItemHandler handler in GameSettingItemHandlers)
        {
            handler.AddInstallButtonAction(action);
        }
    }

    public void AddGameUninstallPluginButtonActions(Action<GameSettingItemHandler> action)
    {
        foreach (GameSettingItemHandler handler in GameSettingItemHandlers)
        {
            handler.AddUninstallButtonAction(action);
        }
    }

    public void AddGamePathUpdateActions(Action<GameSettingItemHandler> action)
    {
        foreach (GameSettingItemHandler handler in GameSettingItemHandlers)
        {
            handler.AddPathUpdateAction(action);
        }
    }


    public void AddGameSavePortButtonActions(Action<GameSettingItemHandler> action)
    {
        SetupSavePortActions.Add(action);
    }

    /// <summary>
    /// Gives each panel one listener that passes the panel itself to the stored list, so the list
    /// can grow later without touching the buttons.
    /// </summary>
    private void SetupSavePortConfigUnityActionWrapper()
    {
        foreach (GameSettingItemHandler handler in GameSettingItemHandlers)
        {
            // Copies the loop variable so each closure passes its own panel.
            GameSettingItemHandler handlerLocal = handler;
            handler.AddSavePortConfigAction(() => { SavePortConfigUnityActionWrapper(handlerLocal); });
        }
    }

    private void SavePortConfigUnityActionWrapper(GameSettingItemHandler itemHandler)
    {
        foreach (Action<GameSettingItemHandler> action in SetupSavePortActions)
        {
            action.Invoke(itemHandler);
        }
    }


    /// <summary>
    /// Wraps the parameterless button event so the callback receives the panel that was clicked.
    /// </summary>
    public void AddGameAddButtonAction(UnityAction<GameSettingItemHandler> action)
    {
        foreach (GameSettingItemHandler handler in GameSettingItemHandlers)
        {
            GameSettingItemHandler handlerLocal = handler;
            handler.AddGameAddButtonAction(() => { action.Invoke(handlerLocal); });
        }
    }

    public void AddGameRemoveButtonAction(UnityAction<GameSettingItemHandler> action)
    {
        foreach (GameSettingItemHandler handler in GameSettingItemHandlers)
        {
            GameSettingItemHandler handlerLocal = handler;
            handler.AddGameRemoveButtonAction(() => { action.Invoke(handlerLocal); });
        }
    }

    public void AddGamePatchButtonAction(UnityAction<GameSettingItemHandler> action)
    {
        foreach (GameSettingItemHandler handler in GameSettingItemHandlers)
        {
            GameSettingItemHandler handlerLocal = handler;
            handler.AddGamePatchAction(() => { action.Invoke(handlerLocal); });
        }
    }

    private void InstantiateGameItems()
    {
        // Each dictionary entry becomes one GameSettingGame. With an empty dictionary, whatever
        // games array is already assigned is used unchanged.
        Dictionary<Sim_ID, string> gameList = GlobalData.GetSimDisplayNamesDictionary();
        if (gameList.Count > 0)
        {
            GameSettingGame[] gameArray = new GameSettingGame[gameList.Count];
            int cnt = 0;
            foreach (Sim_ID id in gameList.Keys)
            {
                GameSettingGame game = new GameSettingGame();
                game.gameName = gameList[id];
                game.simID = id;
                game.gameSettingType = GlobalData.GetGameSettingType(id);
                game.gameGuidePath = GlobalData.GetInfoPath(id);
                // Example: a non-empty guide path sets guideOnPluginInstall to true; null or ""
                // sets it to false.
                if (game.gameGuidePath != null && game.gameGuidePath != string.Empty)
                {
                    game.guideOnPluginInstall = true;
                }
                else
                {
                    game.guideOnPluginInstall = false;
                }

                game.GameSaveInfo.gameName = gameList[id];
                game.GameSaveInfo.gamePath = GlobalData.GetSimInstallationPath(id);
                game.userSelectableFolder = true;

                gameArray[cnt] = game;
                cnt++;
            }

            games = gameArray;
        }

        // Cleared before the new panels are made, so handlers from an earlier Init are no longer
        // reachable through this list.
        GameSettingItemHandlers.Clear();

        //Instantiate a panel for each game
        foreach (GameSettingGame game in games)
        {
            GameObject gameSettingItem = Instantiate(gameSettingItemPrefab, gameSettingItemParent);
            gameSettingItem.name = "GameSettingItem " + game.gameName;
            GameSettingItemHandler settingHandler = gameSettingItem.GetComponent<GameSettingItemHandler>();
            // SetGame runs right after Instantiate and before the panel's Start, which reads game
            // when it wires the add button. The handler holds this same GameSettingGame object, so
            // its path updates are visible here.
            settingHandler.SetGame(game);
            settingHandler.folderUserDefineDefault = folderUserDefineDefault;
            is_enabled enabled = GlobalData.GetEnabledState(settingHandler.game.simID);
            //For plugin games the PluginInstalled state follows the enabled state
            if (game.gameSettingType == GameSettingType.PluginSetup)
            {
                settingHandler.PluginInstalled = enabled == is_enabled.Enabled ? true : false;
            }

            GameSettingItemHandlers.Add(settingHandler);
            gameSettingItems.Add(gameSettingItem);
        }
    }

    public void SortActiveAndInactiveItemHandlers()
    {
        ItemHandlersActive.Clear();
        ItemHandlersInactive.Clear();

        foreach (GameSettingItemHandler itemHandler in GameSettingItemHandlers)
        {
            // Uses the handler's own type set through SetGameSettingType, not game.gameSettingType
            // from GlobalData.
            if (itemHandler.GameSettingType == GameSettingType.GameNotDetected)
            {
                ItemHandlersInactive.Add(itemHandler);
                itemHandler.SetLegacyModeState(false);
            }
            else
            {
                ItemHandlersActive.Add(itemHandler);
                itemHandler.SetLegacyModeState(LegacyModeGames.Contains(itemHandler.game.simID));
            }
        }

        // SetParent moves each panel to the end of its new parent's children, so both groups keep
        // the order of GameSettingItemHandlers.
        foreach (GameSettingItemHandler itemHandler in ItemHandlersActive)
        {
            itemHandler.transform.SetParent(gameSettingItemParent);
        }

        foreach (GameSettingItemHandler itemHandler in ItemHandlersInactive)
        {
            itemHandler.transform.SetParent(gameSettingItemParentInactive);
        }
    }

    /// <summary>
    /// Example: an installed plugin game whose path is "c:\\" shows the folder and remove buttons
    /// and hides the add button. The same game, not installed, shows only the add button. pathDict
    /// is only checked for the sim ID as a key, which counts as a manually added game.
    /// </summary>
    public void UpdateItemHandlerAddAndRemoveButtonStates(
        Dictionary<Sim_ID, CodemastersDeviceConfig> pathDict)
    {
        foreach (GameSettingItemHandler itemHandler in GameSettingItemHandlers)
        {
            bool installedBool = GlobalData.IsInstalled(itemHandler.game.simID);
            // This is the same "c:\\" path that a panel's add button stores for games that are
            // neither plugin nor patch games.
            bool userDefinedPath = itemHandler.game.GameSaveInfo.gamePath == folderUserDefineDefault;
            bool manuallyAdded = pathDict.Keys.Contains(itemHandler.game.simID);
            itemHandler.SetFolderButtonState(installedBool &&
                                             ((itemHandler.game.gameSettingType == GameSettingType.PluginSetup)
                                              || manuallyAdded));

            itemHandler.SetAddButtonState(!installedBool);
            itemHandler.SetRemoveButtonState(installedBool && userDefinedPath);
        }
    }
}
