// Builds the shell's widgets: objects, texts, buttons and the colour scripts that colour them from ColorStyleUtil.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RaceHub.Start.Scenes.Shell
{
    public static class Ui
    {
        public static GameObject Object(string name, Transform parent, bool active = true)
        {
            var g = new GameObject(name);
            // SetParent with false keeps local position, rotation and scale rather than world
            // values. A null parent leaves the object at the scene root.
            if (parent != null) g.transform.SetParent(parent, false);
            // A component added to an inactive object gets Awake only once the object is
            // activated.
            if (!active) g.SetActive(false);
            return g;
        }

        /// <summary>
        /// A null GameObject parent throws here, while the Transform overload accepts null.
        /// </summary>
        public static GameObject Object(string name, GameObject parent, bool active = true) => Object(name, parent.transform, active);

        // An Image coloured with a style on every enable (UIColorObjectSetGeneric).
        public static Image Image(GameObject g, ColorStyleNames style)
        {
            Image image = g.AddComponent<Image>();
            g.AddComponent<UIColorObjectSetGeneric>().colorObject = Colors(new[] { ColorImage(image, style) });
            return image;
        }

        public static ColorObject Colors(ColorImage[] images = null, ColorButton[] buttons = null, ColorTextMesh[] textMeshes = null)
        {
            // Arrays left null become empty ones, and colorTexts is always empty.
            return new ColorObject
            {
                colorButtons = buttons ?? new ColorButton[0],
                colorImages = images ?? new ColorImage[0],
                colorTexts = new ColorText[0],
                colorTextMeshes = textMeshes ?? new ColorTextMesh[0],
            };
        }

        public static ColorImage ColorImage(Image image, ColorStyleNames style) => new ColorImage { image = image }.Set("colorStyleName", style);

        public static ColorButton ColorButton(Button button, ColorStyleNames style)
        {
            var color = new ColorButton();
            color.SetResource(button);
            return color.Set("colorStyleName", style);
        }

        public static ColorTextMesh ColorTextMesh(TextMeshProUGUI text, ColorStyleNames style)
        {
            var color = new ColorTextMesh { text = text };
            color.SetColorStyleName(style);
            return color;
        }

        // A TextMesh Pro text coloured with a style (UIColorObjectSetGenericTextMeshSingle); no style: coloured by its owner.
        public static TextMeshProUGUI Label(Transform parent, string name, string text, ColorStyleNames? style = ColorStyleNames.TEXTNORMAL, bool active = true)
        {
            GameObject g = Object(name, parent, active);
            var label = g.AddComponent<TextMeshProUGUI>();
            label.text = text;
            // With no style, no colour script is added.
            if (style == null) return label;
            var color = g.AddComponent<UIColorObjectSetGenericTextMeshSingle>();
            color.colorToSet = style.Value;
            color.colorText = new ColorTextMesh { text = label };
            return label;
        }

        // A legacy UI text coloured with a style (UIColorObjectSetGenericTextSingle).
        public static Text Text(Transform parent, string name, string text, ColorStyleNames style = ColorStyleNames.TEXTNORMAL, bool active = true)
        {
            GameObject g = Object(name, parent, active);
            var label = g.AddComponent<Text>();
            label.text = text;
            g.AddComponent<UIColorObjectSetGenericTextSingle>().colorToSet = style;
            return label;
        }

        // A button whose Image takes the style (UIColorObjectSetGenericButtonSingle), with a label; onClick as the inspector sets it.
        public static Button Button(Transform parent, string name, string label, ColorStyleNames style, UnityAction onClick = null, bool active = true)
        {
            GameObject g = Object(name, parent, active);
            g.AddComponent<Image>();
            var button = g.AddComponent<Button>();
            g.AddComponent<UIColorObjectSetGenericButtonSingle>().colorButton = ColorButton(button, style);
            // A null label adds no label object.
            if (label != null) Label(g.transform, "Label", label, ColorStyleNames.TEXTHIGHLIGHT);
            // A null onClick adds no listener, so the button does nothing until wired elsewhere.
            if (onClick != null) button.onClick.AddListener(onClick);
            return button;
        }
    }
}
