// The left panel: a LeftPanelButton per content panel, each opening its panel (ContentPanelHandler.PanelActivate),
// and IsDeviceConnected, which lights the device buttons while such a device is connected.
using System.Collections.Generic;
using QuavaVex.MelteNo;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace RaceHub.Start.Scenes.Shell
{
    public static class LeftPanel
    {
        // Object name, label, device type, panel type, whether LeftPanelHandler switches it (the device buttons, and the
        // developer and debug buttons it lights in development builds). Settings is always lit: outside the handler's list.
        static readonly (string name, string label, SimDeviceType device, ContentPanelType panel, bool handled)[] Layout =
        {
            ("Pedals", "Pedals", SimDeviceType.Pedal, ContentPanelType.DEVICEPEDAL, true),
            ("Wheelbase", "Wheelbase", SimDeviceType.Wheelbase, ContentPanelType.DEVICEWHEELBASE, true),
            ("SteeringWheel", "Steering wheel", SimDeviceType.SteeringWheel, ContentPanelType.DEVICESTEERINGWHEEL, true),
            ("Settings", "Settings", SimDeviceType.None, ContentPanelType.SETTINGS, false),
            ("DevPlayground", "Developer", SimDeviceType.None, ContentPanelType.DEVPLAYGROUND, true),
            ("Debug", "Debug", SimDeviceType.None, ContentPanelType.DEBUG, true),
        };

        public static LeftPanelHandler Build(Transform canvas)
        {
            GameObject g = Ui.Object("LeftPanel", canvas);
            Ui.Image(g, ColorStyleNames.BACKGROUNDSECONDARY);
            // The panel is empty until Wire adds its buttons.
            return g.AddComponent<LeftPanelHandler>();
        }

        /// <summary>
        /// Must run after Build, and after the content handler exists. It links both handlers, and
        /// the buttons are created here in Layout order.
        /// </summary>
        public static void Wire(LeftPanelHandler handler, ContentPanelHandler content, GameObject notificationParent)
        {
            content.leftPanelHandler = handler;
            var handled = new List<LeftPanelButton>();
            foreach (var (name, label, device, panel, inList) in Layout)
            {
                LeftPanelButton button = Button(handler.transform, name, label, device, panel);
                // Settings is outside the handler's list, so it starts activated because nothing
                // else would switch it on.
                button.activated = !inList;
                // Each loop pass has its own panel variable, so every listener opens its own row's
                // panel.
                button.button.onClick.AddListener(() => content.PanelActivate((int)panel));
                if (inList) handled.Add(button);
            }
            handler.leftPanelButtons = handled.ToArray();

            var connection = handler.gameObject.AddComponent<IsDeviceConnected>();
            connection.leftPanelHandler = handler;
            connection.contentPanelHandler = content;
            connection.devicePopup = notificationParent;
            // The singular and plural messages are built from the same text.
            connection.connectedMessage = new LocalizedString("connected");
            connection.connectedMessagePlural = new LocalizedString("connected");
        }

        static LeftPanelButton Button(Transform parent, string name, string label, SimDeviceType device, ContentPanelType panel)
        {
            GameObject g = Ui.Object(name, parent);
            g.AddComponent<Image>();
            var button = g.AddComponent<Button>();
            // A null style adds no colour script, so the text takes its colours from the Look
            // objects below.
            TextMeshProUGUI text = Ui.Label(g.transform, "Label", label, null);
            var left = g.AddComponent<LeftPanelButton>();
            left.deviceType = device;
            left.panelType = panel;
            left.button = button;
            left.toggleButton = true;
            // All five looks colour the same button and label and differ only in the style pair.
            // For example, the deactivated look is BACKGROUNDSECONDARY on TEXTSUBTLE.
            left.colorActiveObj = Look(button, text, ColorStyleNames.SECONDARYBACKGROUND, ColorStyleNames.TEXTNORMAL);
            left.colorActiveHoverObj = Look(button, text, ColorStyleNames.SECONDARY, ColorStyleNames.TEXTHIGHLIGHT);
            left.colorActiveSelectObj = Look(button, text, ColorStyleNames.PRIMARY, ColorStyleNames.TEXTHIGHLIGHT);
            left.colorActiveHoverSelectObj = Look(button, text, ColorStyleNames.ACCENT, ColorStyleNames.TEXTHIGHLIGHT);
            left.colorDeactivatedObj = Look(button, text, ColorStyleNames.BACKGROUNDSECONDARY, ColorStyleNames.TEXTSUBTLE);
            return left;
        }

        static ColorObject Look(Button button, TextMeshProUGUI text, ColorStyleNames buttonStyle, ColorStyleNames textStyle)
            => Ui.Colors(buttons: new[] { Ui.ColorButton(button, buttonStyle) }, textMeshes: new[] { Ui.ColorTextMesh(text, textStyle) });
    }
}
