// The steering wheel panel's pages, each with the sub-mediator that drives it: Buttons (the wheel button selector, the
// settings of the selected group, the LED palettes and the brightness), ShiftLights (pattern, manual setup, rev limits
// and presets, flashing, RPM LED colours and brightness) and FlagLights (one item per flag).
using System.Collections.Generic;
using System.Linq;
using Assets.Race_Hub_Scripts.Services.SimData;
using QuavaVex.MelteNo;
using RaceHub.Start.Scenes.Shell;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using static Race_Hub_Scripts.MelteNo.Devices.Wheel.ClutchPaddle;

namespace RaceHub.Start.Scenes.SteeringWheel
{
    public static class WheelPages
    {
        /// <summary>
        /// These are also used by the flag table below, so changing one changes both the palette
        /// and those flags.
        /// </summary>
        static readonly Color Green = new Color(0f, 1f, 0f), Yellow = new Color(1f, 1f, 0f), Blue = new Color(0f, 0f, 1f);

        /// <summary>
        /// Eight swatches in palette order. The same list is the swatches and the
        /// defaultGroupColors of both mediators, so a colour's index names the same swatch
        /// everywhere.
        /// </summary>
        static readonly List<Color> PaletteColors = new List<Color>
        {
            Color.red, new Color(1f, 0.5f, 0f), Yellow, Green, new Color(0f, 1f, 1f), Blue, new Color(1f, 0f, 1f), Color.white,
        };

        public static MediatorSteeringWheelButtonConfiguration Buttons(MediatorSteeringWheelMaster master, Transform page)
        {
            GameObject wheel = Ui.Object("Wheel", page);
            // Only the Forte / Calvelin / Formula wheel has a variant, matching the one
            // FlagLightColorIndexHandler below. Set names fields by string, so the compiler does
            // not catch a renamed field.
            var instantiator = wheel.AddComponent<WheelButtonSelectorInstantiator>().Set("wheelButtonSelectorVariants", new[]
            {
                new WheelButtonSelectorVariant()
                    .Set("WheelButtonVariant", WheelSelector.CreateForteFormulaPrefab())
                    .Set("wheelClass", SimDeviceClass.Forte)
                    .Set("manufacturer", SimDeviceManufacturer.Calvelin)
                    .Set("wheelType", SimDeviceWheelType.Formula),
            });
            Button deselect = Ui.Button(page, "Deselect", "Deselect", ColorStyleNames.SECONDARY);
            SliderHandler brightness = WheelWidgets.Slider(page, "Brightness", 1);

            GameObject none = Ui.Object("Hint", page);
            Ui.Label(none.transform, "Label", "Select a part of the wheel");
            GameObject buttonSettings = Ui.Object("ButtonSettings", page);
            // Buttons and rocker switches share this sub-panel because both are tagged to it
            // below, so they have the same mode and colour choices.
            RadioButtonGroup buttonModes = WheelWidgets.Radio(buttonSettings.transform, "Mode", "Constant", "WhilePressing");
            LEDSelectorGroup buttonColors = WheelWidgets.Palette(buttonSettings.transform, "Colors", PaletteColors, true);
            GameObject rotarySettings = Ui.Object("RotarySettings", page);
            RadioButtonGroup rotaryModes = WheelWidgets.Radio(rotarySettings.transform, "Mode", "Incremental", "Absolute");
            LEDSelectorGroup rotaryColors = WheelWidgets.Palette(rotarySettings.transform, "Colors", PaletteColors, true);

            GameObject paddleSettings = Ui.Object("PaddleSettings", page);
            GameObject noPaddles = Ui.Object("NoPaddles", paddleSettings);
            Ui.Label(noPaddles.transform, "Label", "No clutch paddle connected");
            // The three mode labels match the three calibration sub-panels tagged below (Combined,
            // Split, Button).
            RadioButtonGroup paddleModes = WheelWidgets.Radio(paddleSettings.transform, "Mode", "Combined", "Split", "Button");
            GameObject calibration = Ui.Object("Calibration", paddleSettings);
            GameObject combined = Ui.Object("Combined", calibration);
            CalibrationBarHandler bitePoint = WheelWidgets.CalibrationBar(combined.transform, "BitePoint");
            GameObject split = Ui.Object("Split", calibration);
            CalibrationBarHandler splitLeft = WheelWidgets.CalibrationBar(split.transform, "Left");
            CalibrationBarHandler splitRight = WheelWidgets.CalibrationBar(split.transform, "Right");
            GameObject buttonMode = Ui.Object("Button", calibration);
            ToggleButtonHandler pressedLeft = WheelWidgets.Toggle(buttonMode.transform, "Left", null);
            ToggleButtonHandler pressedRight = WheelWidgets.Toggle(buttonMode.transform, "Right", null);

            // The bar scale of 100 with " %" shows a calibration as 0 to 100 %. With no paddle,
            // only the hint shows. With both paddles, the mode radio and the calibration show.
            // With only the left or right paddle, only the calibration shows, so choosing a mode
            // needs both paddles.
            return new MediatorSteeringWheelButtonConfiguration()
                .Set("mediatorSteeringWheelMaster", master)
                .Set("wheelButtonSelectorInstantiator", instantiator)
                .Set("calibrationBarHandler", bitePoint)
                .Set("calibrationBarHandlerSplitL", splitLeft)
                .Set("calibrationBarHandlerSplitR", splitRight)
                .Set("calibrationBarValueMaxScale", 100f)
                .Set("calibrationBarValueEndString", " %")
                .Set("calibrationPaddleButtonToggleGraphicsL", pressedLeft)
                .Set("calibrationPaddleButtonToggleGraphicsR", pressedRight)
                .Set("radioButtonButtons", buttonModes)
                .Set("radioButtonRotaries", rotaryModes)
                .Set("radioButtonPaddles", paddleModes)
                .Set("LEDGroupButtons", buttonColors)
                .Set("LEDGroupRotaries", rotaryColors)
                .Set("deselectButton", deselect)
                .Set("sliderBrightness", brightness)
                .Set("defaultGroupColors", PaletteColors)
                .Set("subPanelSelector", new SubPanelSelector<WheelButtonType>().Set("gameObjects", new List<GameObjectWithIdentifier<WheelButtonType>>
                {
                    WheelWidgets.Tagged(WheelButtonType.NONE, none),
                    WheelWidgets.Tagged(WheelButtonType.BUTTON, buttonSettings),
                    WheelWidgets.Tagged(WheelButtonType.ROCKERSWITCH, buttonSettings),
                    WheelWidgets.Tagged(WheelButtonType.ROTARY, rotarySettings),
                    WheelWidgets.Tagged(WheelButtonType.PADDLE, paddleSettings),
                }))
                .Set("subPanelSelectorPaddleCalibration", new SubPanelSelector<WheelPaddleMode>().Set("gameObjects", new List<GameObjectWithIdentifier<WheelPaddleMode>>
                {
                    WheelWidgets.Tagged(WheelPaddleMode.Combined, combined),
                    WheelWidgets.Tagged(WheelPaddleMode.Split, split),
                    WheelWidgets.Tagged(WheelPaddleMode.Button, buttonMode),
                }))
                .Set("paddleCalibrationGameObjectStates", new GenericToggleGameobjectsWithIdentifier<SteeringWheelClutchSetupVariations>().Set("gameObjects",
                    new List<GameObjectWithIdentifier<SteeringWheelClutchSetupVariations>>
                    {
                        WheelWidgets.Tagged(SteeringWheelClutchSetupVariations.None, noPaddles),
                        WheelWidgets.Tagged(SteeringWheelClutchSetupVariations.Both, paddleModes.gameObject),
                        WheelWidgets.Tagged(SteeringWheelClutchSetupVariations.Both, calibration),
                        WheelWidgets.Tagged(SteeringWheelClutchSetupVariations.Left, calibration),
                        WheelWidgets.Tagged(SteeringWheelClutchSetupVariations.Right, calibration),
                    }));
        }

        public static MediatorSteeringWheelShiftLights ShiftLights(MediatorSteeringWheelMaster master, GameObject page)
        {
            Transform t = page.transform;
            // The menu has three items, one per name in dropDownItemNames; keep the count and the
            // names in step.
            DropDownMenuHandler pattern = DropDownMenu.Build(t, "Pattern", "Pattern", 3);
            ToggleButtonHandler manual = WheelWidgets.Toggle(t, "ManualSetup", "Manual setup");

            // Greyed (and not clickable) while the game sets the limits, that is while manual setup is off.
            GameObject limits = Ui.Object("RevLimits", t);
            // There are 15 sliders, one per RPM LED of the 15-LED selector below. They start as an
            // even ramp, with slider i at (i + 1) / 15: 0.067, 0.133 and so on up to 1.0.
            var limitSliders = Enumerable.Range(0, 15).Select(i => WheelWidgets.Slider(limits.transform, "Limit" + i, (i + 1) / 15f)).ToList();
            var sliderGroup = limits.AddComponent<SliderGroupHandler>().Set("sliders", limitSliders);
            GameObject presets = Ui.Object("Presets", t);
            Button linear = Ui.Button(presets.transform, "Linear", "Linear", ColorStyleNames.SECONDARY);
            Button exponential = Ui.Button(presets.transform, "Exponential", "Exponential", ColorStyleNames.SECONDARY);
            Button exponentialInverse = Ui.Button(presets.transform, "ExponentialInverse", "Exponential inverse", ColorStyleNames.SECONDARY);

            ToggleButtonHandler flash = WheelWidgets.Toggle(t, "FlashAllLights", "Flash all lights");
            SliderHandler blinkLimit = WheelWidgets.Slider(t, "BlinkLimit", 1);
            Button deselect = Ui.Button(t, "Deselect", "Deselect", ColorStyleNames.SECONDARY);
            LEDSelectorGroup leds = WheelWidgets.LedSelectorGroup(t, "Leds", 15, true);
            LEDSelectorGroup colors = WheelWidgets.Palette(t, "Colors", PaletteColors, false);
            SliderHandler brightness = WheelWidgets.Slider(t, "Brightness", 1);

            return new MediatorSteeringWheelShiftLights()
                .Set("masterMediator", master)
                .Set("panelGameObject", page)
                .Set("dropdownMenu", pattern)
                .Set("dropDownItemNames", new[] { new LocalizedString("Left to right"), new LocalizedString("Center to side"), new LocalizedString("Side to center") })
                .Set("ledBrightnessSlider", brightness)
                .Set("ledSelectorGroup", colors)
                .Set("ledSelectorGroupRPM", leds)
                .Set("manualRpmSetupToggle", manual)
                .Set("flashAllLightsToggle", flash)
                .Set("revLightSliderGroup", sliderGroup)
                .Set("blinkValueSliderHandler", blinkLimit)
                .Set("deselectAllButton", deselect)
                .Set("linearizeButton", linear)
                .Set("exponentialButton", exponential)
                .Set("exponentialInverseButton", exponentialInverse)
                .Set("canvasGroupSliderHolders", new[] { Greyed(limits), Greyed(presets) })
                .Set("canvasGroupBlinkSlider", Greyed(blinkLimit.gameObject))
                .Set("defaultGroupColors", PaletteColors)
                .Set("runAutoRpm", true);
        }

        /// <summary>
        /// The group stays enabled with blocksRaycasts off, so the widgets under it ignore clicks
        /// from the moment they are built.
        /// </summary>
        static CanvasGroup Greyed(GameObject g)
        {
            var group = g.AddComponent<CanvasGroup>();
            group.blocksRaycasts = false;
            return group;
        }

        // Each flag's lights on the wheel's six flag LEDs (three left, three right).
        static readonly (FIA_Flags flag, string title, Color color, bool[] lit, uint blinkRate)[] Flags =
        {
            (FIA_Flags.GreenFlag, "Green flag", Green, new[] { true, true, true, true, true, true }, 0),
            (FIA_Flags.YellowFlag, "Yellow flag", Yellow, new[] { true, true, true, true, true, true }, 0),
            (FIA_Flags.DoubleYellow, "Double yellow", Yellow, new[] { true, true, true, true, true, true }, 250),
            (FIA_Flags.BlueFlag, "Blue flag", Blue, new[] { true, true, true, true, true, true }, 500),
            (FIA_Flags.WhiteFlag, "White flag", Color.white, new[] { true, true, true, true, true, true }, 0),
            (FIA_Flags.BlackFlag, "Black flag", Color.white, new[] { true, false, false, false, false, true }, 0),
            (FIA_Flags.ChequeredFlag, "Chequered flag", Color.white, new[] { true, false, true, false, true, false }, 250),
            (FIA_Flags.SafetyCar, "Safety car", new Color(1f, 0.5f, 0f), new[] { true, true, true, true, true, true }, 500),
            (FIA_Flags.VSC, "Virtual safety car", new Color(1f, 0.5f, 0f), new[] { false, true, true, true, true, false }, 500),
        };

        public static MediatorSteeringWheelFlagLights FlagLights(MediatorSteeringWheelMaster master, Transform page)
        {
            // There is one item per row of Flags, in table order. Each object is named after its
            // flag, so a flag listed twice gives two objects with the same name.
            var items = Flags.Select(f =>
            {
                GameObject g = Ui.Object(f.flag.ToString(), page);
                GameObject shadow = Ui.Object("Shadow", g);
                Ui.Image(shadow, ColorStyleNames.BACKGROUND);
                // The two three-LED selectors give the six LEDs of a pattern, and unlit LEDs take
                // black. The black flag becomes white, four blacks, white; the chequered flag
                // alternates white and black.
                var item = g.AddComponent<FlagLightSetupItemHandler>()
                    .Set("ledSelectorGroupLeft", WheelWidgets.LedSelectorGroup(g.transform, "Left", 3, false))
                    .Set("ledSelectorGroupRight", WheelWidgets.LedSelectorGroup(g.transform, "Right", 3, false))
                    .Set("toggleButtonHandler", WheelWidgets.Toggle(g.transform, "Enabled", null))
                    .Set("titleText", Ui.Label(g.transform, "Title", ""))
                    .Set("titleLocalized", new LocalizedString(f.title))
                    .Set("blinkRate", f.blinkRate)
                    .Set("defaultFlagLightColors", f.lit.Select(lit => lit ? f.color : Color.black).ToArray())
                    .Set("canvasGroup", g.AddComponent<CanvasGroup>())
                    .Set("shadow", shadow);
                // fiaFlag is a plain field, so it is set directly rather than through Set.
                item.fiaFlag = f.flag;
                return item;
            }).ToList();

            // The index map sends flag light i to LED i (0 to 5), and only for the Forte /
            // Calvelin / Formula wheel.
            return new MediatorSteeringWheelFlagLights()
                .Set("masterMediator", master)
                .Set("flagLightSetupItemHandlers", items)
                .Set("flagLightColorIndexHandlers", new List<FlagLightColorIndexHandler>
                {
                    new FlagLightColorIndexHandler()
                        .Set("simClass", SimDeviceClass.Forte)
                        .Set("simManufacturer", SimDeviceManufacturer.Calvelin)
                        .Set("simWheelType", SimDeviceWheelType.Formula)
                        .Set("FlagLightIndexMap", new[] { 0, 1, 2, 3, 4, 5 }),
                });
        }
    }
}
