// Part of the engine stand-in (stubs/Unity): the UI graphics (Graphic, Image, Text) and the layout groups.
using System;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public virtual Material material { get; set; }

        public RectTransform rectTransform => (RectTransform)transform;

        internal static string Hex(Color c)
        {
            int B(float f) => (int)Math.Round(Mathf.Clamp01(f) * 255f);
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", B(c.r), B(c.g), B(c.b), B(c.a));
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic, IDescribe
    {
        public Sprite sprite { get; set; } = new Sprite();

        public float fillAmount { get; set; } = 1f;

        public virtual string Describe() => "image " + Hex(color) + (fillAmount < 1f ? " fill " + fillAmount.ToString("0.##") : "");
    }

    public class Text : MaskableGraphic, IDescribe
    {
        string textValue = "";

        public virtual string text
        {
            get { return textValue; }
            set { textValue = value ?? ""; }
        }

        public virtual string Describe() => "text \"" + text + "\"";
    }

    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public int constraintCount { get; set; } = 2;
    }
}
