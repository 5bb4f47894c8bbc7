// The wheel button selector of the Forte Formula wheel: a prefab with one selector per part of the wheel (its 12 lit
// buttons, 2 rocker switches, 3 rotaries with LED rings, 4 further buttons, 6 thumb encoders, the hat switch and the
// 2 clutch paddles), each with the indicators its live input lights.
using System.Collections.Generic;
using System.Linq;
using RaceHub.Start.Scenes.Shell;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Input = SelectorIndicatorIdentifierInput;

namespace RaceHub.Start.Scenes.SteeringWheel
{
    public static class WheelSelector
    {
        public static GameObject CreateForteFormulaPrefab()
        {
            GameObject g = Host.CreatePrefab("ForteFormula");
            var selectors = new List<SelectorButtonHandler>();
            // For buttons 0 to 11, the index and the LED index are the same.
            for (int i = 0; i < 12; i++)
                selectors.Add(Selector(g, "Button" + i, WheelButtonType.BUTTON, i, i, (Input.BUTTON, "Pressed")));
            // Switch indices step by two (12 and 14), and the next buttons start at 16. The LED
            // index is the switch's own 0 or 1.
            for (int i = 0; i < 2; i++)
                selectors.Add(Selector(g, "Switch" + i, WheelButtonType.ROCKERSWITCH, 12 + 2 * i, i, (Input.UP, "Up"), (Input.DOWN, "Down")));
            for (int i = 0; i < 3; i++)
            {
                // Position p is (Input)p, so the first twelve Input values stand for the twelve
                // ring positions; Plus and Minus follow.
                var indicators = Enumerable.Range(0, 12).Select(p => ((Input)p, "Position" + p)).ToList();
                indicators.Add((Input.TURNRIGHT, "Plus"));
                indicators.Add((Input.TURNLEFT, "Minus"));
                selectors.Add(Selector(g, "Rotary" + i, WheelButtonType.ROTARY, i, i, indicators.ToArray()));
            }
            // Buttons 16 to 19 all share LED index 0.
            for (int i = 16; i < 20; i++)
                selectors.Add(Selector(g, "Button" + i, WheelButtonType.PADDLEBUTTON, i, 0, (Input.BUTTON, "Pressed")));
            for (int i = 0; i < 6; i++)
                selectors.Add(Selector(g, "Encoder" + i, WheelButtonType.THUMBENCODER, i, 0, (Input.TURNRIGHT, "Plus"), (Input.TURNLEFT, "Minus")));
            selectors.Add(Selector(g, "Hat", WheelButtonType.KINKYSWITCH, 1, 0, (Input.UP, "Up"), (Input.DOWN, "Down"),
                (Input.LEFT, "Left"), (Input.RIGHT, "Right"), (Input.BUTTON, "Push"), (Input.TURNRIGHT, "Plus"), (Input.TURNLEFT, "Minus")));
            selectors.Add(Selector(g, "PaddleLeft", WheelButtonType.PADDLE, 0, 0, (Input.ANALOG, "Pulled"), (Input.BUTTON, "Pressed")));
            selectors.Add(Selector(g, "PaddleRight", WheelButtonType.PADDLE, 1, 1, (Input.ANALOG, "Pulled"), (Input.BUTTON, "Pressed")));
            g.AddComponent<WheelButtonSelectorHandler>().Set("selectorButtons", selectors);
            return g;
        }

        // A selector: its image shows the part's LED colour, Selected its selection, each indicator's Lit its input.
        static SelectorButtonHandler Selector(GameObject wheel, string name, WheelButtonType type, int index, int ledIndex,
            params (Input input, string name)[] indicators)
        {
            GameObject g = Ui.Object(name, wheel);
            Image image = g.AddComponent<Image>();
            // The image is transparent until an LED colour is set. An Image with alpha 0 still
            // catches clicks for the Button.
            image.color = Color.clear;
            var button = g.AddComponent<Button>();
            GameObject selected = Ui.Object("Selected", g, false);
            Ui.Image(selected, ColorStyleNames.PRIMARY);
            var group = new WheelButtonSelectorIndicatorGroup<Input>().Set("indicators", indicators.Select(i =>
            {
                GameObject lit = Ui.Object("Lit", Ui.Object(i.name, g), false);
                Ui.Image(lit, ColorStyleNames.PRIMARY);
                // The Indicator sits on the named object, and its graphics are the Lit child.
                var indicator = lit.transform.parent.gameObject.AddComponent<Indicator>().Set("indicatorGraphics", lit);
                return new WheelButtonSelectorIndicator<Input> { inputType = i.input }.Set("indicator", indicator);
            }).ToList());
            var selector = g.AddComponent<SelectorButtonHandler>()
                .Set("button", button)
                .Set("buttonColorImage", image)
                .Set("selectedGraphics", selected)
                .Set("indicatorGroup", group);
            selector.selectorType = type;
            selector.buttonIndex = index;
            selector.buttonLEDIndex = ledIndex;
            return selector;
        }
    }
}
