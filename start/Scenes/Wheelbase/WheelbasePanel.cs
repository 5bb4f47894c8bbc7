// The wheelbase panel: WheelbaseDataMediator (on an object of its own, so it polls and finds the wheelbase while the
// panel is closed) and the panel's widgets under the wheelbase content panel: title, profile drop-down and buttons,
// import/export, warnings, and a page per WheelbasePanelMenuType (centre calibration, torque sliders in simple and
// advanced mode, LED, safety sliders, notifications, firmware). WheelbasePanelEventHandler on the panel tells the
// mediator when it opens and closes; the mediator's status text sits on the left panel's Wheelbase button.
using System.Collections.Generic;
using System.Linq;
using Assets.Race_Hub_Scripts.MelteNo;
using Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Assets.Race_Hub_Scripts.MelteNo.Unity;
using RaceHub.Start.Scenes.Shell;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Setting = Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase.WheelbaseProfileSettings;

namespace RaceHub.Start.Scenes.Wheelbase
{
    public static class WheelbasePanel
    {
        /// <summary>
        /// The DEVICEWHEELBASE panel and pages named CenterCalibration, Torque, LED, Safety,
        /// Notifications and Debug must exist, or the dictionary lookup throws
        /// KeyNotFoundException.
        /// </summary>
        public static void Build(Dictionary<ContentPanelType, ContentPanel> panels)
        {
            ContentPanel panel = panels[ContentPanelType.DEVICEWHEELBASE];
            Transform root = panel.Root.transform;
            var m = new GameObject("WheelbaseMediator").AddComponent<WheelbaseDataMediator>();
            panel.Root.AddComponent<WheelbasePanelEventHandler>().Set("mediator", m);
            m.panelMenuHandler = panel.Menu;
            m.contentPanelHandler = Host.FindPath("Canvas/ContentPanel").GetComponent<ContentPanelHandler>();
            GameObject leftButton = Host.FindPath("Canvas/LeftPanel/Wheelbase");
            m.leftPanelStatusText = Ui.Label(leftButton.transform, "Status", "", ColorStyleNames.TEXTSUBTLE);
            m.leftPanelStatusTooltip = m.leftPanelStatusText.gameObject.AddComponent<ToolTipInstantiator>();
            m.leftPanelStatusTooltip.toolTipLocalizedString = new LocalizedString("The wheelbase gives no torque: check its power and emergency stop.");

            m.PanelMenuTitleText = Ui.Text(root, "Title", "", ColorStyleNames.TEXTHIGHLIGHT);
            // The drop-down has one entry per profile slot the wheelbase can hold.
            m.dropDownDataHandler.dropDownMenuHandler = DropDownMenu.Build(root, "Profiles", "Profile", (int)RenroTorWheelbase.MaxNumberOfProfiles);
            BuildProfileButtons(Ui.Object("ProfileButtons", root).transform, m);
            BuildWarnings(root, m);
            // It is made after the title, profile row and warnings, so as a later sibling it draws
            // over them. When shown, its transparent image takes their clicks.
            m.inputLocker = Ui.Object("InputLocker", root, false);
            Ui.Image(m.inputLocker, ColorStyleNames.BSTRANSPARENT);

            Dictionary<string, GameObject> pages = panel.Pages;
            BuildCenterCalibration(pages[nameof(WheelbasePanelMenuType.CenterCalibration)].transform, m);
            BuildTorque(pages[nameof(WheelbasePanelMenuType.Torque)].transform, m);
            BuildLed(pages[nameof(WheelbasePanelMenuType.LED)].transform, m);
            BuildSafety(pages[nameof(WheelbasePanelMenuType.Safety)].transform, m);
            BuildNotifications(pages[nameof(WheelbasePanelMenuType.Notifications)].transform, m);
            // The firmware widgets go on the Debug page.
            BuildFirmware(pages[nameof(WheelbasePanelMenuType.Debug)].transform, m);
            SetTexts(m);
            WheelbaseTestPage.Build(panels);
        }

        static void BuildProfileButtons(Transform parent, WheelbaseDataMediator m)
        {
            // Both Save buttons call SaveButtonPressed, and Save as new and Copy both call
            // SaveAsButtonPressed.
            m.buttonSaveChanges = Ui.Button(parent, "SaveChanges", "Save", ColorStyleNames.PRIMARY, m.SaveButtonPressed, false);
            m.buttonSaveChangesNew = Ui.Button(parent, "Save", "Save", ColorStyleNames.PRIMARY, m.SaveButtonPressed);
            m.buttonSaveAsNew = Ui.Button(parent, "SaveAsNew", "Save as new", ColorStyleNames.SECONDARY, m.SaveAsButtonPressed);
            m.buttonCopy = Ui.Button(parent, "Copy", "Copy", ColorStyleNames.SECONDARY, m.SaveAsButtonPressed);
            m.buttonReset = Ui.Button(parent, "Reset", "Reset to saved", ColorStyleNames.SECONDARY, m.ResetButtonPressed);
            // Revert is not kept on the mediator; it reaches ResetCurrentProfile only through its
            // click.
            Ui.Button(parent, "Revert", "Revert profile", ColorStyleNames.SECONDARY, m.ResetCurrentProfile);

            // A radio group of one button serves as an on/off mark for the default profile, with
            // the On image showing its state.
            GameObject radio = Ui.Object("DefaultPreset", parent);
            Ui.Label(radio.transform, "Label", "Default profile");
            m.buttonDefaultPreset = Ui.Button(radio.transform, "Radio", null, ColorStyleNames.SECONDARYBACKGROUND);
            GameObject on = Ui.Object("On", m.buttonDefaultPreset.gameObject, false);
            Ui.Image(on, ColorStyleNames.PRIMARY);
            var radioButton = radio.AddComponent<RadioButtonHandler>().Set("radioButtonOnGraphics", on);
            radioButton.button = m.buttonDefaultPreset;
            m.radioButtonDefaultPreset = radio.AddComponent<RadioButtonGroup>();
            m.radioButtonDefaultPreset.radioButtons = new List<RadioButtonHandler> { radioButton };

            // The import and export buttons get no listener here.
            m.buttonAddProfileAsNew = Ui.Button(parent, "ImportAsNew", "Import as new profile", ColorStyleNames.SECONDARY);
            m.buttonAddProfileAsOverride = Ui.Button(parent, "ImportOverCurrent", "Import over this profile", ColorStyleNames.SECONDARY);
            m.buttonExportProfile = Ui.Button(parent, "Export", "Export", ColorStyleNames.SECONDARY);
        }

        static void BuildWarnings(Transform root, WheelbaseDataMediator m)
        {
            m.infoBoxWarningArea = Ui.Object("Warnings", root, false);
            m.warningUIHandler = Warning(m.infoBoxWarningArea.transform, "Warning");
            m.warningUIHandlerHighTorque = Warning(root, "HighTorqueWarning");
            // Each list maps a status or fault bit to the title and text shown for it.
            m.warningStatusBits = Warnings(
                (WheelbaseSimucubeStatusBits.SERVO_STANDBY_BIT, "Standby", "The wheelbase is in standby: press its start button."),
                (WheelbaseSimucubeStatusBits.SMP_STATUS_FAULT_BIT, "Power supply fault", "The power supply reports a fault."));
            m.warningStatusBitsHighTorque = Warnings(
                (WheelbaseSimucubeStatusBits.HIGH_TORQUE_MODE_BIT, "High torque mode", "The wheelbase can give its full torque. Keep your hands on the wheel."));
            // The over-temperature text has a {0} slot for the sensor, so it needs an argument
            // when shown.
            m.warningMotorFaults = Warnings(
                (WheelbaseMotorFaultBits.FLT_FOLLOWERROR, "Follow error", "The motor could not follow its position. Restart the wheelbase."),
                (WheelbaseMotorFaultBits.FLT_PSTAGE_FORCED_OFF, "Torque off", "The power stage is off: release the emergency stop."),
                (WheelbaseMotorFaultBits.FLT_OVERTEMP, "Motor too hot", "Temperature sensor {0} tripped. Let the motor cool down."));
            m.warningSMPFaults = Warnings(
                (WheelbaseSMPFaults.SMP_OVERVOLTAGE, "Overvoltage", "The power supply's voltage is too high."),
                (WheelbaseSMPFaults.SMP_UNDERVOLTAGE, "Undervoltage", "The power supply's voltage is too low."),
                (WheelbaseSMPFaults.SMP_OVERTEMPERATURE, "Power supply too hot", "Let the power supply cool down."));
            // There are no system-fault warnings, but the field holds an empty list rather than
            // null.
            m.warningSystemFaults = new List<WarningUIObject<WheelbaseSystemStatus>>();
        }

        static WarningUIHandler Warning(Transform parent, string name)
        {
            GameObject g = Ui.Object(name, parent);
            var handler = g.AddComponent<WarningUIHandler>();
            handler.warningObject = Ui.Object("Box", g, false);
            Ui.Image(handler.warningObject, ColorStyleNames.INFOERRORSEVERE);
            handler.warningTitleText = Ui.Label(handler.warningObject.transform, "Title", "", ColorStyleNames.TEXTHIGHLIGHT);
            handler.warningContentText = Ui.Label(handler.warningObject.transform, "Content", "");
            return handler;
        }

        static List<WarningUIObject<T>> Warnings<T>(params (T bit, string title, string content)[] warnings) where T : System.Enum
        {
            return warnings.Select(w => new WarningUIObject<T> { warningIdentifier = w.bit, warningTitle = new LocalizedString(w.title), warningContent = new LocalizedString(w.content) }).ToList();
        }

        static void BuildCenterCalibration(Transform page, WheelbaseDataMediator m)
        {
            GameObject wheel = Ui.Object("Wheel", page);
            Ui.Image(wheel, ColorStyleNames.SECONDARY);
            m.centerCalibrationHandler.wheelGraphic = wheel.transform;
            Ui.Button(page, "SetCenter", "Set center here", ColorStyleNames.PRIMARY, m.CenterCalibrationButtonPressed);
        }

        static void BuildTorque(Transform page, WheelbaseDataMediator m)
        {
            m.toggleButtonAdvancedTorque = Toggle(page, "Advanced", "Advanced mode");
            m.toggleButtonHighTorque = Toggle(page, "HighTorque", "High torque mode");
            GameObject sliders = Ui.Object("Sliders", page);
            // One lock over Sliders covers both the simple and the advanced panel under it.
            m.torqueCanvasGroups = new List<CanvasGroup> { Lock(sliders) };

            m.slidersNormalPanel = Ui.Object("Simple", sliders);
            Transform simple = m.slidersNormalPanel.transform;
            // Each panel has its own Overall force slider on the same main-gain setting. Both go
            // into sliderDataHandlersOverallForce, advanced first.
            var simpleForce = Holder(Slider(simple, "OverallForce", "Overall force (Nm)"), 0, 0, Handler(Setting.addr_main_gain, 0, 0));
            // Each simple slider drives two settings. Weight, shown 0 to 100, sets damping and
            // inertia each within raw 0 to 50. Smoothness sets friction within 0 to 30 and slew
            // rate within a range given high to low, 9500 to 1000, the reverse of friction's.
            m.sliderDataHandlersMultiProfileSimple = new[]
            {
                Simple(WheelbaseProfile.SimpleUISetting.Weight, Holder(Slider(simple, "Weight", "Weight"), 0, 100, Handler(Setting.addr_damping, 0, 50), Handler(Setting.addr_inertia, 0, 50))),
                Simple(WheelbaseProfile.SimpleUISetting.Smoothness, Holder(Slider(simple, "Smoothness", "Smoothness"), 0, 100, Handler(Setting.addr_friction, 0, 30), Handler(Setting.addr_slew_rate_limit, 9500, 1000))),
            };

            m.slidersAdvancedPanel = Ui.Object("Advanced", sliders, false);
            Transform advanced = m.slidersAdvancedPanel.transform;
            var advancedForce = Holder(Slider(advanced, "OverallForce", "Overall force (Nm)"), 0, 0, Handler(Setting.addr_main_gain, 0, 0));
            m.sliderDataHandlersOverallForce = new[] { advancedForce, simpleForce };
            m.sliderDataHandlersMultiProfile = new[] { Holder(Slider(advanced, "SlewRate", "Slew rate (Nm/ms)"), 0, 0, Handler(Setting.addr_slew_rate_limit, 0, 0)) };
            // Each advanced slider drives one setting through a preset range, with rotation range
            // using 180 to 1440.
            m.sliderDataHandlersProfile = new[]
            {
                Handler(Setting.addr_max_angle, PresetNormalizationRange._180TO1440, Slider(advanced, "RotationRange", "Rotation range (degrees)")),
                Handler(Setting.addr_damping, PresetNormalizationRange._0TO100, Slider(advanced, "Damping", "Damping")),
                Handler(Setting.addr_friction, PresetNormalizationRange._0TO100, Slider(advanced, "Friction", "Friction")),
                Handler(Setting.addr_inertia, PresetNormalizationRange._0TO100, Slider(advanced, "Inertia", "Inertia")),
            };
        }

        static void BuildLed(Transform page, WheelbaseDataMediator m)
        {
            m.toggleButtonLedOn = Toggle(page, "LedOn", "LED on");
            GameObject colour = Ui.Object("Colour", page);
            m.canvasGroupLed = Lock(colour);
            var picker = colour.AddComponent<LEDColorPickerHSV>();
            picker.pickerObj = colour;
            picker.Set("hue", Slider(colour.transform, "Hue", "Hue").GetComponent<Slider>())
                .Set("saturation", Slider(colour.transform, "Saturation", "Saturation").GetComponent<Slider>())
                .Set("value", Slider(colour.transform, "Brightness", "Brightness").GetComponent<Slider>());
            GameObject product = Ui.Object("Product", page);
            m.LEDColorHandler = colour.AddComponent<ProductLEDGraphicsColorHandler>();
            m.LEDColorHandler.colorPicker = picker;
            m.LEDColorHandler.productLEDGraphics = new[] { product.AddComponent<Image>() };
            m.buttonResetColor = Ui.Button(page, "DefaultColour", "Default colour", ColorStyleNames.SECONDARY, m.SetWheelbaseDefaultColor);
        }

        static void BuildSafety(Transform page, WheelbaseDataMediator m)
        {
            // Set names the field by string. Hands-off has four pips for its raw steps 0 to 3, and
            // 0 is the setting the hands-off warning in SetTexts asks about.
            m.Set("sliderDataHandlerSafetySettings", new[]
            {
                Holder(Slider(page, "HandsOff", "Hands-off sensitivity", 4), 0, 3, Handler(SafetySliderSetting.HandsOffSensitivity, 0, 3)),
                Holder(Slider(page, "AutomaticCentering", "Automatic centering strength"), 0, 100, Handler(SafetySliderSetting.AutomaticCenteringStrength, 0, 100)),
            });
        }

        static void BuildNotifications(Transform page, WheelbaseDataMediator m)
        {
            // All notifications starts on; the others start off.
            m.toggleButtonNotificationAll = Toggle(page, "All", "All notifications", true);
            m.toggleButtonNotificationDeviceStart = Toggle(page, "DeviceStart", "Sound at start");
            m.toggleButtonNotificationTorqueClipping = Toggle(page, "TorqueClipping", "Sound at torque clipping");
            m.toggleButtonNotificationResonanceReduction = Toggle(page, "ResonanceReduction", "Resonance reduction");
            m.toggleButtonNotificationLed = Toggle(page, "Led", "LED notifications");
        }

        static void BuildFirmware(Transform page, WheelbaseDataMediator m)
        {
            m.textFirmwareVersionTitle = Ui.Label(page, "FirmwareTitle", "", ColorStyleNames.TEXTHIGHLIGHT);
            m.textFirmwareVersion = Ui.Label(page, "FirmwareVersion", "");
            m.buttonUpdateFirmware = Ui.Button(page, "UpdateFirmware", "Update firmware", ColorStyleNames.PRIMARY);
        }

        static void SetTexts(WheelbaseDataMediator m)
        {
            // The strings with {0} need an argument where they are shown: the firmware dialog and
            // the update and up-to-date lines.
            m.newProfileNameDialogText = new LocalizedString("Enter a name for the new profile");
            m.highTorqueWarningTitle = new LocalizedString("High torque mode");
            m.highTorqueWarningSubTitle = new LocalizedString("Warning");
            m.highTorqueWarningContentTitle = new LocalizedString("The wheelbase can give its full torque");
            m.highTorqueWarningContent = new LocalizedString("Full torque can injure. Keep your hands on the wheel and your arms clear of the spokes.");
            m.advancedToggleWarningTitle = new LocalizedString("Simple mode");
            m.advancedToggleWarningText = new LocalizedString("The simple sliders will replace this profile's advanced settings. Continue?");
            m.advancedToggleYesText = new LocalizedString("Yes");
            m.advancedToggleNoText = new LocalizedString("No");
            m.safetyTorqueWarningTitle = new LocalizedString("Hands-off detection off");
            m.safetyTorqueWarningContent = new LocalizedString("At sensitivity 0 the wheelbase keeps its torque when you let go of the wheel. Continue?");
            m.firmwareUpdateOkButtonText = new LocalizedString("Update");
            m.firmwareUpdateCancelButtonText = new LocalizedString("Cancel");
            m.firmwareUpdateTitle = new LocalizedString("Firmware update");
            m.firmwareUpdateDialogText = new LocalizedString("Update the {0} firmware now?");
            m.updateWithArgs = new LocalizedString("{0} update available");
            m.isUpToDateWithArgs = new LocalizedString("{0} is up to date");
            m.localizedStringWheelbase = new LocalizedString("Wheelbase");
            m.localizedStringVersion = new LocalizedString("Version ");
            m.leftPanelStatusHighTorque = new LocalizedString("High torque");
            m.leftPanelStatusLowTorque = new LocalizedString("Low torque");
            m.leftPanelStatusStandby = new LocalizedString("Standby");
            m.leftPanelStatusTorqueOff = new LocalizedString("Torque off");
        }

        // A switch: ToggleButtonHandler showing On or Off, its ToggleButtonDataHandler and the canvas group that locks it.
        static ToggleButtonDataHandler Toggle(Transform parent, string name, string label, bool state = false)
        {
            GameObject g = Ui.Object(name, parent);
            Ui.Label(g.transform, "Label", label);
            Button button = Ui.Button(g.transform, "Switch", null, ColorStyleNames.SECONDARYBACKGROUND);
            GameObject on = Ui.Object("On", button.gameObject);
            Ui.Image(on, ColorStyleNames.PRIMARY);
            GameObject off = Ui.Object("Off", button.gameObject);
            Ui.Image(off, ColorStyleNames.BACKGROUND);
            var toggle = g.AddComponent<ToggleButtonHandler>().Set("button", button).Set("toggleOnGraphics", on).Set("toggleOffGraphics", off).Set("state", state);
            var data = g.AddComponent<ToggleButtonDataHandler>();
            data.toggleButton = toggle;
            // The lock group covers the whole switch, label included.
            data.lockCanvasGroup = Lock(g);
            return data;
        }

        // A canvas group that, while enabled, blocks the widgets under it.
        static CanvasGroup Lock(GameObject g)
        {
            var group = g.AddComponent<CanvasGroup>();
            // blocksRaycasts is off but the group starts disabled, so the widgets stay clickable
            // until the group is enabled.
            group.blocksRaycasts = false;
            group.enabled = false;
            return group;
        }

        static SliderHandler Slider(Transform parent, string name, string label, int pipCount = 0)
        {
            GameObject g = Ui.Object(name, parent);
            Ui.Label(g.transform, "Label", label);
            var slider = g.AddComponent<Slider>();
            var handler = g.AddComponent<SliderHandler>().Set("slider", slider).Set("sliderValueText", Ui.Label(g.transform, "Value", ""));
            // pipCount stays 0 unless given; only Hands-off passes one.
            handler.pipCount = pipCount;
            return handler;
        }

        /// <summary>
        /// This overload maps a setting through a preset normalization range; the next one uses a
        /// raw range of its own.
        /// </summary>
        static SliderDataHandler<Setting> Handler(Setting setting, PresetNormalizationRange range, SliderHandler slider)
        {
            return new SliderDataHandler<Setting> { backEndEnum = setting, normalizationRange = range, slider = slider };
        }

        static SliderDataHandler<T> Handler<T>(T setting, float rawMin, float rawMax) where T : System.Enum
        {
            return new SliderDataHandler<T> { backEndEnum = setting, rawRangeMinCustom = rawMin, rawRangeMaxCustom = rawMax };
        }

        static SliderDataHandlerMultiHolder<T> Holder<T>(SliderHandler slider, float min, float max, params SliderDataHandler<T>[] handlers) where T : System.Enum
        {
            // Every handler gets the holder's slider, so handlers made by the raw-range overload
            // need no slider of their own.
            foreach (var handler in handlers)
                handler.slider = slider;
            return new SliderDataHandlerMultiHolder<T> { slider = slider, dataHandlers = handlers, normalizedToHumanFriendlyMinVal = min, normalizedToHumanFriendlyMaxVal = max };
        }

        /// <summary>
        /// Simple sliders are normalised over 0 to 100.
        /// </summary>
        static SliderDataHandlerMultiHolderWithIdenfication<Setting, WheelbaseProfile.SimpleUISetting> Simple(WheelbaseProfile.SimpleUISetting setting, SliderDataHandlerMultiHolder<Setting> holder)
        {
            return new SliderDataHandlerMultiHolderWithIdenfication<Setting, WheelbaseProfile.SimpleUISetting>
            {
                identification = setting,
                normalizationRangeMin = 0,
                normalizationRangeMax = 100,
                holder = holder,
            };
        }
    }
}
