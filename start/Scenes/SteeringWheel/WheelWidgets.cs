// The steering wheel panel's widgets as the scene holds them: toggles, sliders, radio groups, calibration bars, LED
// selector groups with their cell prefab, and the colour picker of the LED test panels.
using System.Collections.Generic;
using System.Linq;
using RaceHub.Start.Scenes.Shell;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace RaceHub.Start.Scenes.SteeringWheel
{
    public static class WheelWidgets
    {
        // The LED selector cell of the scene being built (made by CreateLedSelectorPrefab, once a scene).
        static GameObject ledSelectorPrefab;

        // A switch that is clicked on itself; its On or Off mark shows the state.
        public static ToggleButtonHandler Toggle(Transform parent, string name, string label, bool state = false)
        {
            GameObject g = Ui.Object(name, parent);
            g.AddComponent<Image>();
            var button = g.AddComponent<Button>();
            GameObject on = Ui.Object("On", g);
            Ui.Image(on, ColorStyleNames.PRIMARY);
            GameObject off = Ui.Object("Off", g);
            Ui.Image(off, ColorStyleNames.BACKGROUND);
            if (label != null) Ui.Label(g.transform, "Label", label);
            return g.AddComponent<ToggleButtonHandler>()
                .Set("button", button)
                .Set("toggleOnGraphics", on)
                .Set("toggleOffGraphics", off)
                .Set("state", state);
        }

        // A slider (0 to 1) with its value label; the handler sits on the slider, so `set` ends the drag on it.
        public static SliderHandler Slider(Transform parent, string name, float value = 0, int pipCount = 0)
        {
            GameObject g = Ui.Object(name, parent);
            var slider = g.AddComponent<Slider>();
            slider.SetValueWithoutNotify(value);
            var handler = g.AddComponent<SliderHandler>()
                .Set("slider", slider)
                .Set("sliderValueText", Ui.Label(g.transform, "Value", ""));
            handler.pipCount = pipCount;
            return handler;
        }

        // Buttons of which one is on, in the order of the enum they stand for.
        public static RadioButtonGroup Radio(Transform parent, string name, params string[] labels)
        {
            GameObject g = Ui.Object(name, parent);
            var group = g.AddComponent<RadioButtonGroup>();
            group.radioButtons = labels.Select(label =>
            {
                Button button = Ui.Button(g.transform, label, label, ColorStyleNames.SECONDARYBACKGROUND);
                GameObject on = Ui.Object("On", button.gameObject, false);
                Ui.Image(on, ColorStyleNames.PRIMARY);
                var radio = button.gameObject.AddComponent<RadioButtonHandler>().Set("radioButtonOnGraphics", on);
                radio.button = button;
                return radio;
            }).ToList();
            return group;
        }

        // A bar with a draggable value, its two areas and its value label.
        public static CalibrationBarHandler CalibrationBar(Transform parent, string name)
        {
            GameObject g = Ui.Object(name, parent);
            var slider = g.AddComponent<Slider>();
            GameObject graphics = Ui.Object("Handle", g);
            Ui.Image(graphics, ColorStyleNames.PRIMARY);
            return g.AddComponent<CalibrationBarHandler>()
                .Set("slider", slider)
                .Set("valueText", Ui.Label(g.transform, "Value", ""))
                .Set("valueGraphics", graphics)
                .Set("primaryAreaFill", Fill(g.transform, "PrimaryArea"))
                .Set("secondaryAreaFill", Fill(g.transform, "SecondaryArea"));
        }

        static Slider Fill(Transform parent, string name)
        {
            var slider = Ui.Object(name, parent).AddComponent<Slider>();
            slider.interactable = false;
            return slider;
        }

        // A grid of LED selector cells, built by its owner (never on Start, so the owner's actions stay on the cells).
        public static LEDSelectorGroup LedSelectorGroup(Transform parent, string name, int count, bool selectable, LEDSelectorHandler offSelector = null)
        {
            GameObject g = Ui.Object(name, parent);
            var group = g.AddComponent<LEDSelectorGroup>()
                .Set("selectorHandlerPrefab", ledSelectorPrefab)
                .Set("layoutGroup", g.AddComponent<GridLayoutGroup>())
                .Set("groupSelectable", selectable);
            if (offSelector != null) group.Set("offSelector", offSelector);
            group.numberOfSelectors = count;
            group.numberOfSelectorsPerLine = count;
            group.rebuildOnStart = false;
            return group;
        }

        // A palette: one cell per colour; with an off cell beside it that turns LEDs off.
        public static LEDSelectorGroup Palette(Transform parent, string name, List<Color> colors, bool withOff)
        {
            LEDSelectorHandler off = null;
            if (withOff)
            {
                off = Cell(Ui.Object(name + "Off", parent));
                off.Set("type", LEDSelectorVariantType.OFF);
            }
            return LedSelectorGroup(parent, name, colors.Count, false, off);
        }

        public static void CreateLedSelectorPrefab()
        {
            ledSelectorPrefab = Host.CreatePrefab("LEDSelector");
            Cell(ledSelectorPrefab);
        }

        // A cell: its button's colour shows whether it is selected, its Fill the LED colour.
        static LEDSelectorHandler Cell(GameObject g)
        {
            g.AddComponent<Image>();
            var button = g.AddComponent<Button>();
            GameObject content = Ui.Object("Content", g);
            return g.AddComponent<LEDSelectorHandler>()
                .Set("button", button)
                .Set("LEDSelectorImage", Ui.Object("Outline", content).AddComponent<Image>())
                .Set("LEDSelectorFillImage", Ui.Object("Fill", content).AddComponent<Image>())
                .Set("LEDSelectorContent", content.transform)
                .Set("colorButtonSelected", Ui.ColorButton(button, ColorStyleNames.PRIMARY))
                .Set("colorButtonNormal", Ui.ColorButton(button, ColorStyleNames.SECONDARYBACKGROUND));
        }

        // The LED test panels' picker: hue, saturation and value sliders.
        public static LEDColorPickerHSV ColorPicker(Transform parent, string name)
        {
            GameObject g = Ui.Object(name, parent);
            var picker = g.AddComponent<LEDColorPickerHSV>();
            picker.pickerObj = g;
            return picker
                .Set("hue", Ui.Object("Hue", g).AddComponent<Slider>())
                .Set("saturation", Ui.Object("Saturation", g).AddComponent<Slider>())
                .Set("value", Ui.Object("Value", g).AddComponent<Slider>());
        }

        public static GameObjectWithIdentifier<T> Tagged<T>(T identifier, GameObject g) where T : System.Enum
            => new GameObjectWithIdentifier<T> { identifier = identifier, gameObject = g };
    }
}
