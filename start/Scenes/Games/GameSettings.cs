// The games: GameDataManager (starts and stops the telemetry pipeline) and the settings panel's Games page with
// GameSettingMediator, its GameSettingGameHandler and the item prefab it instantiates once per supported game.
using System;
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.Tools;
using RaceHub.Start.Scenes.Shell;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace RaceHub.Start.Scenes.Games
{
    public static class GameSettings
    {
        /// <summary>
        /// Each call adds another GameDataManager object.
        /// </summary>
        public static void Build(Dictionary<ContentPanelType, ContentPanel> panels)
        {
            new GameObject("GameDataManager").AddComponent<GameDataManager>();

            // The indexers throw KeyNotFoundException when the settings panel or its Games page is
            // missing.
            GameObject page = panels[ContentPanelType.SETTINGS].Pages["Games"];
            TextMeshProUGUI detected = Ui.Label(page.transform, "GameDetected", "");
            TextMeshProUGUI wheelInfo = Ui.Label(page.transform, "WheelInfo", "", ColorStyleNames.TEXTSUBTLE);
            // The strings name fields of the target component; the compiler does not catch a
            // renamed field.
            var handler = page.AddComponent<GameSettingGameHandler>()
                .Set("gameSettingItemParent", Ui.Object("Detected", page).transform)
                .Set("gameSettingItemParentInactive", Ui.Object("NotDetected", page).transform)
                .Set("gameSettingItemPrefab", ItemPrefab());
            page.AddComponent<GameSettingMediator>()
                .Set("gameHandler", handler)
                .Set("gameDetectedText", detected)
                .Set("gameDetectedWheelInfoText", new List<TextMeshProUGUI> { wheelInfo })
                .Set("gameDetectedlocalizedStr", new LocalizedString("detected"))
                .Set("gameDetectedStatuslocalizedStr", new LocalizedString("status:"))
                .Set("gameDetectedWheelInfo", new LocalizedString("The wheel's lights follow the game."))
                .Set("gameNotDetectedWheelInfo", new LocalizedString("No game running."))
                .Set("gameErrorTitleInput", new LocalizedString("UDP in-port not saved"))
                .Set("gameErrorTitleOutput", new LocalizedString("Forwarding port not saved"))
                .Set("gameSuccessTitleInputOutput", new LocalizedString("Ports saved"))
                .Set("gamePluginInstallSuccessTitle", new LocalizedString("Plugin installed"))
                .Set("gamePluginInstallFailTitle", new LocalizedString("Plugin not installed"))
                .Set("gamePluginUninstallSuccessTitle", new LocalizedString("Plugin removed"))
                .Set("gamePluginUninstallFailTitle", new LocalizedString("Plugin not removed"))
                .Set("gamePortGuideText", new LocalizedString("Set the same port in the game's telemetry settings; the guide shows how."))
                .Set("gameGuideOkButtonText", new LocalizedString("Open guide"))
                .Set("gameGuideCancelButtonText", new LocalizedString("Close"))
                .Set("gamePatchSuccessTitle", new LocalizedString("Game patched"))
                .Set("gamePatchSuccessText", new LocalizedString("The game now knows the wheelbase."))
                .Set("gamePatchFailTitle", new LocalizedString("Game not patched"))
                .Set("gamePatchFailText", new LocalizedString("The game's device list could not be patched."))
                .Set("gameFolderChangeSuccessTitle", new LocalizedString("Folder saved"))
                .Set("gameFolderChangeSuccessText", new LocalizedString("The game's folder is saved."))
                .Set("gameFolderChangeFailTitle", new LocalizedString("Folder not saved"))
                .Set("gameFolderChangeFailText", new LocalizedString("This folder does not hold the game."))
                .Set("pluginResultLocalizer", Localizer<is_enabled>("Unknown: the game's folder is not known", "The plugin is installed",
                    "The plugin is not installed", "Set the game up as its guide shows"))
                .Set("pluginUninstallResultLocalizer", Localizer<is_enabled>("Unknown: the game's folder is not known", "The plugin is still installed",
                    "The plugin is removed", "Set the game up as its guide shows"))
                .Set("portResultLocalizer", Localizer<PortResult>("Saved", "The port is out of range (1024-65535)", "The game is running: close it first",
                    "The port is already set", "The port is already in use", "The game sends no UDP data", "Access denied", "Unknown error"))
                .Set("connectionStateLocalizer", Localizer<ConnectionState>("off", "waiting for data", "connected", "paused", "lost"));
        }

        // An EnumLocalizer with one text per value of T, in the enum's order.
        static EnumLocalizer<T> Localizer<T>(params string[] texts) where T : Enum
        {
            var items = new List<EnumLocalizerItem<T>>();
            // Enum.GetValues sorts by underlying value. So texts follow the values' numbers, and
            // this differs from declaration order when those numbers are not ascending.
            var values = (T[])Enum.GetValues(typeof(T));
            for (int i = 0; i < values.Length; i++)
            {
                // Fewer texts than values throws IndexOutOfRangeException; extra texts are
                // ignored.
                items.Add(new EnumLocalizerItem<T> { localizerEnum = values[i], localizedString = new LocalizedString(texts[i]) });
            }
            return new EnumLocalizer<T>().Set("localizerItems", items);
        }

        // One game's row: title, status icons, folder/add/remove/patch/guide buttons, and a sub-panel per setting type.
        static GameObject ItemPrefab()
        {
            GameObject g = Host.CreatePrefab("GameSettingItem");
            var item = g.AddComponent<GameSettingItemHandler>();
            item.Set("title", Ui.Label(g.transform, "Title", "", null))
                .Set("inactiveTextColor", ColorStyleNames.TEXTSUBTLE)
                .Set("activeTextColor", ColorStyleNames.TEXTHIGHLIGHT);
            item.legacyMode = Ui.Label(g.transform, "LegacyMode", "Legacy mode", ColorStyleNames.TEXTSUBTLE);
            item.check = Icon(g, "Check", ColorStyleNames.INFOCONFIRMATION);
            item.checkGray = Icon(g, "CheckGray", ColorStyleNames.TEXTSUBTLE);
            item.unknown = Icon(g, "Unknown", ColorStyleNames.INFOERRORMINOR);
            item.info = Icon(g, "Info", ColorStyleNames.INFONORMAL);
            item.buttonFindFolder = Ui.Button(g.transform, "Folder", "Folder", ColorStyleNames.SECONDARY);
            item.tooltipPath = ToolTip(item.buttonFindFolder.gameObject, "Choose the game's folder");
            item.buttonAdd = Ui.Button(g.transform, "Add", "Add", ColorStyleNames.SECONDARY);
            item.ButtonRemove = Ui.Button(g.transform, "Remove", "Remove", ColorStyleNames.SECONDARY);
            item.buttonPatch = Ui.Button(g.transform, "Patch", "Patch", ColorStyleNames.PRIMARY);
            item.buttonOpenGuide = Ui.Button(g.transform, "Guide", "Guide", ColorStyleNames.SECONDARY);

            GameObject noSetup = Ui.Object("NoSetup", g);
            item.Set("noSetupText", Ui.Label(noSetup.transform, "Text", "No setup needed"));
            GameObject ports = Ui.Object("PortSetup", g);
            item.inputFieldPortIn = PortField(ports, "PortIn");
            item.inputFieldPortOut = PortField(ports, "PortOut");
            item.Set("toolTipInput", ToolTip(item.inputFieldPortIn.gameObject, "The UDP port the game sends to"))
                .Set("toolTipOutput", ToolTip(item.inputFieldPortOut.gameObject, "The port on this PC that the data goes on to"));
            item.buttonSaveConfig = Ui.Button(ports.transform, "Save", "Save", ColorStyleNames.PRIMARY);
            GameObject plugin = Ui.Object("PluginSetup", g);
            item.buttonInstallPlugin = Ui.Button(plugin.transform, "Install", "Install plugin", ColorStyleNames.PRIMARY);
            item.buttonUninstallPlugin = Ui.Button(plugin.transform, "Uninstall", "Uninstall plugin", ColorStyleNames.SECONDARY);
            GameObject manual = Ui.Object("ManualSetup", g);
            // This label is not stored on the item. It is fixed text inside the ManualSetup panel.
            Ui.Label(manual.transform, "Text", "Set the game up as its guide shows");

            // The guide button shows with the games set up by hand (the others offer their guide after a plugin install or a port change).
            var panels = new List<GameObjectWithIdentifier<GameSettingType>>
            {
                Panel(GameSettingType.NoSetup, noSetup),
                Panel(GameSettingType.PortSetup, ports),
                Panel(GameSettingType.PluginSetup, plugin),
                Panel(GameSettingType.ManualSetup, manual),
                Panel(GameSettingType.ManualSetup, item.buttonOpenGuide.gameObject),
            };
            // ManualSetup appears twice, once for its text and once for the guide button; keep
            // both when reordering the list.
            item.Set("subPanelSelector", new SubPanelSelector<GameSettingType>().Set("gameObjects", panels));
            return g;
        }

        static Image Icon(GameObject item, string name, ColorStyleNames style) => Ui.Image(Ui.Object(name, item, false), style);

        static TMP_InputField PortField(GameObject parent, string name)
        {
            GameObject g = Ui.Object(name, parent);
            Ui.Image(g, ColorStyleNames.BACKGROUND);
            return g.AddComponent<TMP_InputField>();
        }

        static ToolTipInstantiator ToolTip(GameObject g, string text)
        {
            var toolTip = g.AddComponent<ToolTipInstantiator>();
            toolTip.toolTipLocalizedString = new LocalizedString(text);
            return toolTip;
        }

        static GameObjectWithIdentifier<GameSettingType> Panel(GameSettingType type, GameObject g)
            => new GameObjectWithIdentifier<GameSettingType> { identifier = type, gameObject = g };
    }
}
