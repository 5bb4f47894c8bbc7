// The pedals' part of the main scene: the pedal holder (PedalDeviceHolder, with PedalDebugHandler), the pedals panel
// (title, product picture with its clutch, firmware state, profile export and import, and the pages Calibration,
// ResponseCurves and LED) and the pedal developer tools on the developer page (PedalDevTools).
// The holder sits on an object of its own that stays in the scene; each panel that shows the pedals switches that
// object off and on when it opens (ContentPanelPedalsHandler), so the holder picks the pedals connected then.
using System.Collections.Generic;
using System.Linq;
using AwesomeCharts;
using MenuHandling;
using QuavaVex.MelteNo;
using QuavaVex.MelteNo.Services;
using RaceHub.Start.Scenes.Shell;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using static RaceHub.Start.Scenes.Pedals.PedalWidgets;

namespace RaceHub.Start.Scenes.Pedals
{
    public static class PedalsPanel
    {
        static readonly string[] Pins = { "Throttle", "Brake", "Clutch" };
        static readonly string[] Presets = { "Linear", "Out", "In" };

        public static void Build(Dictionary<ContentPanelType, ContentPanel> panels)
        {
            var holderObject = new GameObject("PedalDeviceHolder");
            var holder = holderObject.AddComponent<PedalDeviceHolder>();
            holderObject.AddComponent<PedalDebugHandler>();
            // This throws KeyNotFoundException when the DEBUG panel has no Debug page.
            holder.debugText = Ui.Text(panels[ContentPanelType.DEBUG].Pages["Debug"].transform, "PedalCurves", "");
            holder.fileBrowserImportTitleText = new LocalizedString("Import a profile");
            holder.userDialogAskWarningText = new LocalizedString("The imported profile replaces the pedals' current settings.");
            holder.userDialogAskAcceptText = new LocalizedString("Continue");
            holder.userDialogAskCancelText = new LocalizedString("Cancel");

            ContentPanel panel = panels[ContentPanelType.DEVICEPEDAL];
            Transform root = panel.Root.transform;
            holder.panelMenuTitle = Ui.Text(root, "Title", "", ColorStyleNames.TEXTHIGHLIGHT);

            // The product picture, its clutch and LED; ActivateCurrentDevice shows them.
            GameObject product = Ui.Object("Product", root, false);
            GameObject clutch = Ui.Object("Clutch", product);
            MeshRenderer led = Ui.Object("LED", product).AddComponent<MeshRenderer>();
            Image glow = Ui.Object("Glow", product).AddComponent<Image>();
            glow.material = new Material();
            panel.Root.AddComponent<PanelProductGraphicsHandler>().Set("productGraphics", new List<PanelProductGraphics>
            {
                new PanelProductGraphics
                {
                    deviceType = SimDeviceType.Pedal, deviceClass = SimDeviceClass.Invicta, deviceManufacturer = SimDeviceManufacturer.Calvelin,
                    productGraphics = product, clutchGraphics = clutch,
                },
            });
            // Index 2 must be the LED settings' menu button, so the menu needs at least three
            // buttons and a reorder here picks another one.
            panel.Root.AddComponent<PedalLedSettingsHandler>().ledSettingsButton = panel.Menu.panelMenuButtons[2].GetComponent<Button>();
            var content = panel.Root.AddComponent<ContentPanelPedalsHandler>();
            content.isPedals = true;
            content.modelHandlerPedals = product.AddComponent<ModelHandlerPedals>();
            // Both fields share one array, so changing an element changes both lists.
            content.objectsToDisableOnEnable = content.objectsToEnableOnEnable = new[] { holderObject };
            content.panels = panel.Menu.panelMenuPanels;

            GameObject firmware = Ui.Object("Firmware", root);
            var firmwareScript = firmware.AddComponent<FirmWareUpdateScript>();
            firmwareScript.firmwareVersionLabelPro = Ui.Label(firmware.transform, "Version", "");
            firmwareScript.Set("panelMenuFirmwareVersionTitleText", Ui.Label(firmware.transform, "State", ""));
            firmwareScript.updateFirmwareButton = Ui.Button(firmware.transform, "Update", "Update firmware", ColorStyleNames.PRIMARY, firmwareScript.OnButtonYesClick);
            firmwareScript.Set("updateWithArgs", new LocalizedString("A firmware update is available for your {0}"))
                .Set("isUpToDateWithArgs", new LocalizedString("Your {0} are up to date"))
                .Set("localizedStringPedal", new LocalizedString("pedals"))
                .Set("localizedStringVersion", new LocalizedString("Version "))
                .Set("firmwareUpdateTitle", new LocalizedString("Firmware update"))
                .Set("firmwareUpdateDialogText", new LocalizedString("Update the {0} firmware now? Keep them plugged in until the update has completed."))
                .Set("firmwareUpdateOkButtonText", new LocalizedString("Update"))
                .Set("firmwareUpdateCancelButtonText", new LocalizedString("Cancel"));
            Ui.Button(root, "Export", "Export profile", ColorStyleNames.SECONDARY, PedalDeviceHolder.ExportCurrentPedalProfile);
            Ui.Button(root, "Import", "Import profile", ColorStyleNames.SECONDARY, PedalDeviceHolder.ImportProfileToCurrentPedals);

            holder.inputService = BuildCalibrationPage(panel.Pages["Calibration"], led);
            BuildResponseCurvesPage(panel.Pages["ResponseCurves"], holder);
            // led and glow are shared: the calibration page's GetAxis also drives the same LED
            // renderer's material.
            holder.LED = BuildLedPage(panel.Pages["LED"], holder, led, glow);

            PedalDevTools.Build(panels[ContentPanelType.DEVPLAYGROUND].Pages["Tests"].transform, holderObject);
        }

        // The pedal bars (GetAxis, from the Input System's Throttle, Brake and Clutch) and the calibration bars (the
        // pedals' analog inputs, PedalInputService).
        static PedalInputService BuildCalibrationPage(GameObject page, MeshRenderer led)
        {
            GameObject bars = Ui.Object("Bars", page);
            bars.AddComponent<Animation>();
            var axis = bars.AddComponent<GetAxis>();
            bars.AddComponent<InputPremiumPedal>();
            axis.speederS = Slider(bars.transform, "Throttle");
            axis.brakeS = Slider(bars.transform, "Brake");
            axis.clutchS = Slider(bars.transform, "Clutch");
            // Renderer.material gives this renderer its own material instance. GetAxis and the LED
            // controller then act on that one instance.
            axis.LEDMaterial = led.material;

            GameObject calibration = Ui.Object("Calibration", page);
            var inputService = calibration.AddComponent<PedalInputService>();
            // This makes one calibration bar per pin, in Pins order: Throttle, Brake, Clutch.
            inputService.calibrationBars = Pins.Select(pin =>
            {
                var bar = Ui.Object(pin, calibration).AddComponent<BarCalibrationVertical>();
                bar.SliderMain = Slider(bar.transform, "Input");
                bar.SliderTransparent = Slider(bar.transform, "Raw");
                bar.SliderInteractableMin = Slider(bar.transform, "Min");
                // Max starts at 1, the top of the default 0-1 range, while Min starts at 0.
                bar.SliderInteractableMax = Slider(bar.transform, "Max", 1f);
                bar.SliderInteractableMinMaxValue = bar.SliderInteractableMaxMaxValue = 1;
                return bar;
            }).ToArray();
            return inputService;
        }

        // Each pin's preset buttons (PedalMapPresetController) and the curve chart with its six point fields
        // (EditLinePointYaxis), its sliders (FillupLineChartMap) and the pin it shows (ResponseCurveSliderController).
        static void BuildResponseCurvesPage(GameObject page, PedalDeviceHolder holder)
        {
            var presets = page.AddComponent<PedalMapPresetController>();
            presets.deviceHolder = holder;
            GameObject presetButtons = Ui.Object("Presets", page);
            // pin and preset are lambda parameters, so each button's listeners capture their own
            // index rather than a shared loop variable.
            presets.pedalMapsPresetButtonHolders = Enumerable.Range(0, Pins.Length).Select(pin =>
            {
                var buttons = Ui.Object(Pins[pin], presetButtons).AddComponent<PedalMapsPresetButtonHolder>();
                buttons.pedalMapsPresetButtons = Enumerable.Range(0, Presets.Length).Select(preset =>
                {
                    // Coloured by the holder alone: selected or normal.
                    GameObject presetButton = Ui.Object(Presets[preset], buttons.gameObject);
                    Image image = presetButton.AddComponent<Image>();
                    Button button = presetButton.AddComponent<Button>();
                    Ui.Label(presetButton.transform, "Label", Presets[preset], ColorStyleNames.TEXTHIGHLIGHT);
                    // Listeners run in the order they are added, so SetPresetPin runs before
                    // SetPreset.
                    button.onClick.AddListener(() => presets.SetPresetPin(pin));
                    button.onClick.AddListener(() => presets.SetPreset(preset));
                    return image;
                }).ToArray();
                return buttons;
            }).ToArray();

            GameObject chartObject = Ui.Object("ResponseCurveChart", page);
            var chart = chartObject.AddComponent<LineChart>();
            var line = new LineDataSet();
            // There are six points at 0, 20, …, 100 on both axes, the straight line from (0,0) to
            // (100,100).
            line.Entries.AddRange(Enumerable.Range(0, 6).Select(i => new LineEntry { Position = 20 * i, Value = 20 * i }));
            chart.GetChartData().DataSets.Add(line);
            var controller = chartObject.AddComponent<ResponseCurveSliderController>();
            controller.chart = chart;
            controller.deviceHolder = holder;
            Dropdown(page.transform, "ChartPin", Pins, controller.SetPin);

            GameObject points = Ui.Object("Points", page);
            // Field i starts at 20·i, matching chart point i.
            InputField[] fields = Enumerable.Range(0, 6).Select(i => InputField(points.transform, "P" + i, (20 * i).ToString())).ToArray();
            controller.pointFields = fields;
            for (int i = 0; i < fields.Length; i++)
            {
                var edit = fields[i].gameObject.AddComponent<EditLinePointYaxis>();
                (edit.a, edit.b, edit.c, edit.d, edit.e, edit.f) = (fields[0], fields[1], fields[2], fields[3], fields[4], fields[5]);
                edit.LineChartObject = chartObject;
                edit.LineChartObjectName = chartObject.name;
                edit.xAxis = i;
            }

            GameObject sliders = Ui.Object("Sliders", page);
            // These sliders are reachable only through slidersParent, in the order S0 to S5.
            for (int i = 0; i < 6; i++) Slider(sliders.transform, "S" + i);
            var fill = chartObject.AddComponent<FillupLineChartMap>();
            fill.slidersParent = sliders;
            fill.LineChartObject = chart;
            fill.curveController = controller;
            (fill.a, fill.b, fill.c, fill.d, fill.e, fill.f) = (0, 20, 40, 60, 80, 100);
            Ui.Button(page.transform, "LinearPoints", "Linear points", ColorStyleNames.SECONDARY, fill.SetPresetOnUI);
        }

        // The on/off switch (LEDToggleSwitch before PedalLEDController, which reads its state), the colour picker with
        // its hue, saturation and value, and the default colour.
        static PedalLEDController BuildLedPage(GameObject page, PedalDeviceHolder holder, MeshRenderer led, Image glow)
        {
            var toggleSwitch = page.AddComponent<LEDToggleSwitch>();
            var settingSwitch = page.AddComponent<PedalLEDSettingToggleSwitch>();
            var controller = page.AddComponent<PedalLEDController>();

            Button onOff = Ui.Button(page.transform, "OnOff", "LED on/off", ColorStyleNames.SECONDARY);
            var toggle = onOff.gameObject.AddComponent<ToggleButtonHandler>()
                .Set("button", onOff)
                .Set("toggleOnGraphics", Ui.Object("On", onOff.gameObject))
                .Set("toggleOffGraphics", Ui.Object("Off", onOff.gameObject));

            GameObject settings = Ui.Object("Colour", page);
            GameObject pickerObject = Ui.Object("Picker", settings);
            var picker = pickerObject.AddComponent<LEDColorPickerHSV>();
            picker.pickerObj = Ui.Object("Handles", pickerObject);
            picker.Set("hue", Slider(picker.pickerObj.transform, "Hue"))
                .Set("saturation", Slider(picker.pickerObj.transform, "Saturation"))
                .Set("value", Slider(picker.pickerObj.transform, "Value"));
            // The button is bound to the controller created above, before its fields are set.
            Ui.Button(settings.transform, "DefaultColor", "Default colour", ColorStyleNames.SECONDARY, controller.SetDefaultColor);

            toggleSwitch.toggleButton = toggle;
            toggleSwitch.canvasGroup = settings.AddComponent<CanvasGroup>();
            toggleSwitch.pedalLedSettingToggleSwitch = settingSwitch;
            settingSwitch.pedalLEDController = controller;
            settingSwitch.colorPickerHSV = picker;
            controller.colorPickerHSV = picker;
            controller.LEDToggle = toggle;
            controller.deviceHolder = holder;
            // This is the renderer also used by the calibration page's GetAxis.
            controller.pedalLEDrenderer = new[] { led };
            controller.pedalLEDGlowImages = new[] { glow };
            return controller;
        }
    }
}
