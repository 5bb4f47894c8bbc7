// The content panels that ContentPanelHandler switches: one root per ContentPanelType, each with its sub-menu tabs
// (PanelMenuHandler) and a page per tab. The pages stay empty here: each panel's own issue fills them.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RaceHub.Start.Scenes.Shell
{
    /// <summary>
    /// One built panel: its root, its tab menu and its pages keyed by tab name. Other builders look
    /// pages up by these names, for example "Buttons" or "Tests".
    /// </summary>
    public sealed class ContentPanel
    {
        public GameObject Root;
        public PanelMenuHandler Menu;
        public readonly Dictionary<string, GameObject> Pages = new Dictionary<string, GameObject>();
    }

    public static class ContentPanels
    {
        // Object name, panel type, whether a device's panel (DevicePanelHandler), sub-menu tabs.
        static readonly (string name, ContentPanelType type, bool device, string[] pages)[] Layout =
        {
            ("Pedals", ContentPanelType.DEVICEPEDAL, true, new[] { "Calibration", "ResponseCurves", "LED" }),
            ("Wheelbase", ContentPanelType.DEVICEWHEELBASE, true, Enum.GetNames(typeof(WheelbasePanelMenuType))),
            ("SteeringWheel", ContentPanelType.DEVICESTEERINGWHEEL, true, new[] { "Buttons", "ShiftLights", "FlagLights" }),
            ("Settings", ContentPanelType.SETTINGS, false, new[] { "Games" }),
            ("DevPlayground", ContentPanelType.DEVPLAYGROUND, false, new[] { "Tests" }),
            ("Debug", ContentPanelType.DEBUG, false, new[] { "Debug" }),
        };

        /// <summary>
        /// Fills panels with one entry per Layout row and replaces any entry already there for a
        /// type. The handler's entries follow Layout order.
        /// </summary>
        public static ContentPanelHandler Build(Transform canvas, Dictionary<ContentPanelType, ContentPanel> panels)
        {
            GameObject g = Ui.Object("ContentPanel", canvas);
            var handler = g.AddComponent<ContentPanelHandler>();
            var entries = new List<ContentPanelActivatableObjectArray>();
            foreach (var (name, type, device, pages) in Layout)
            {
                ContentPanel panel = Panel(g.transform, name, device, pages);
                panels[type] = panel;
                entries.Add(new ContentPanelActivatableObjectArray
                {
                    usePanelMenuHandlerForInitialMenuHandling = true,
                    panelMenuHandler = panel.Menu,
                    panelType = type,
                    ObjectsToActivate = new[] { panel.Root },
                });
            }
            handler.activateableObjects = entries.ToArray();
            return handler;
        }

        static ContentPanel Panel(Transform parent, string name, bool device, string[] pages)
        {
            // The root starts inactive because ContentPanelHandler switches it through
            // ObjectsToActivate.
            var panel = new ContentPanel { Root = Ui.Object(name, parent, false) };
            Ui.Image(panel.Root, ColorStyleNames.BACKGROUNDSECONDARY);

            GameObject menu = Ui.Object("Menu", panel.Root);
            panel.Menu = menu.AddComponent<PanelMenuHandler>();
            GameObject pageRoot = Ui.Object("Pages", panel.Root);
            var buttons = new List<GameObject>();
            var pageObjects = new List<GameObject>();
            // Tab buttons and pages are added in step, so button i and page i of the two arrays
            // belong together.
            foreach (string page in pages)
            {
                GameObject tab = Ui.Object(page, menu);
                tab.AddComponent<Image>();
                tab.AddComponent<Button>();
                Ui.Label(tab.transform, "Label", page, ColorStyleNames.TEXTHIGHLIGHT);
                buttons.Add(tab);
                GameObject pageObject = Ui.Object(page, pageRoot, false);
                pageObjects.Add(pageObject);
                // If a panel had two tabs of the same name, the indexer would keep only the last
                // page under that name.
                panel.Pages[page] = pageObject;
            }
            panel.Menu.panelMenuButtons = buttons.ToArray();
            panel.Menu.panelMenuPanels = pageObjects.ToArray();

            if (device)
            {
                var devicePanel = panel.Root.AddComponent<DevicePanelHandler>();
                // A device panel needs at least one tab, or pageObjects[0] throws. The wheelbase's
                // tabs come from WheelbasePanelMenuType's names, so that enum must keep a member.
                devicePanel.defaultSubMenu = pageObjects[0];
                devicePanel.subMenus = pageObjects.ToArray();
            }
            return panel;
        }
    }
}
