// The steering wheel panel: MediatorSteeringWheelMaster (on an object of its own, awake from the start, so it tracks
// the wheel before the panel is first opened) with its header, and its three sub-mediators on the panel's pages
// (start/Scenes/SteeringWheel/WheelPages.cs); the developer page gets the wheel's LED test panels.
using System.Collections.Generic;
using RaceHub.Start.Scenes.Shell;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace RaceHub.Start.Scenes.SteeringWheel
{
    public static class SteeringWheelPanel
    {
        /// <summary>
        /// Needs panels already filled by ContentPanels.Build with these tab names. A missing type
        /// or page name throws KeyNotFoundException.
        /// </summary>
        public static void Build(Dictionary<ContentPanelType, ContentPanel> panels)
        {
            // Made before any wheel page or LED test panel is built.
            WheelWidgets.CreateLedSelectorPrefab();
            ContentPanel panel = panels[ContentPanelType.DEVICESTEERINGWHEEL];
            // The mediator has no parent, so it stays active whichever panel is open.
            var master = new GameObject("SteeringWheelMediator").AddComponent<MediatorSteeringWheelMaster>();
            var panelHandler = panel.Root.AddComponent<ContentPanelPedalsHandler>();
            panelHandler.masterMediatorObject = master.gameObject;

            Transform header = Ui.Object("Header", panel.Root).transform;
            // panelMenuButtons[2] is the third tab, "FlagLights" in ContentPanels' Layout.
            // Reordering those tabs changes which button this gets.
            master.Set("panelMenuText", Ui.Text(header, "Name", ""))
                .Set("panelMenuFirmwareVersionTitleText", Ui.Label(header, "FirmwareTitle", ""))
                .Set("panelMenuFirmwareVersionText", Ui.Label(header, "FirmwareVersion", ""))
                .Set("panelMenuFirmwareVersionButton", Ui.Button(header, "Update", "Update", ColorStyleNames.PRIMARY))
                .Set("wheelButtonModeToggle", WheelWidgets.Toggle(header, "ThreeGamepads", "Three gamepads"))
                .Set("FlagLightsMenuButton", panel.Menu.panelMenuButtons[2])
                .Set("updateWithArgs", new LocalizedString("{0} firmware: update available"))
                .Set("isUpToDateWithArgs", new LocalizedString("{0} firmware is up to date"))
                .Set("localizedStringSteeringWheel", new LocalizedString("Steering wheel"))
                .Set("localizedStringVersion", new LocalizedString("Version "))
                .Set("firmwareUpdateTitle", new LocalizedString("Firmware update"))
                .Set("firmwareUpdateDialogText", new LocalizedString("Update the {0} firmware now?"))
                .Set("firmwareUpdateOkButtonText", new LocalizedString("Update"))
                .Set("firmwareUpdateCancelButtonText", new LocalizedString("Cancel"))
                .Set("UserDialogWheelLegacyTitle", new LocalizedString("Gamepad mode"))
                .Set("UserDialogWheelLegacyText", new LocalizedString("The wheel restarts to change how many gamepads it shows to games. Continue?"))
                .Set("fileBrowserImportTitleText", new LocalizedString("Import a profile"))
                .Set("userDialogAskWarningText", new LocalizedString("The imported profile replaces the wheel's current settings."))
                .Set("userDialogAskAcceptText", new LocalizedString("Continue"))
                .Set("userDialogAskCancelText", new LocalizedString("Cancel"));
            // Import and Export as the inspector wires them.
            Ui.Button(header, "Import", "Import", ColorStyleNames.SECONDARY, master.ImportSettings);
            Ui.Button(header, "Export", "Export", ColorStyleNames.SECONDARY, master.ExportCurrentSettings);

            // The sub-mediators are built after the master's header fields are set. Each page is
            // found by its tab name.
            master.Set("mediatorButtonConfiguration", WheelPages.Buttons(master, panel.Pages["Buttons"].transform))
                .Set("mediatorShiftLights", WheelPages.ShiftLights(master, panel.Pages["ShiftLights"]))
                .Set("mediatorFlagLights", WheelPages.FlagLights(master, panel.Pages["FlagLights"].transform));

            // The LED test panels go on the developer panel's "Tests" page, not on a steering
            // wheel page.
            WheelLedTests.Build(panels[ContentPanelType.DEVPLAYGROUND].Pages["Tests"].transform);
        }
    }
}
