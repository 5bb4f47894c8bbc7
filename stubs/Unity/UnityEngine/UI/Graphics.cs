// Part of the engine stand-in (stubs/Unity): the UI graphics (Graphic, Image, Text) and the grid layout group.
using System;
using System.Globalization;
using UnityEngine.StandIn;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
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

    public class Image : Graphic, IDescribe
    {
        public Sprite sprite { get; set; } = new Sprite();

        // A turned image (a wheel graphic) shows its angle too.
        public virtual string Describe() => "image " + Hex(color) + (transform.localEulerAngles.z == 0 ? "" : string.Format(CultureInfo.InvariantCulture, " turned {0:0.#}°", transform.localEulerAngles.z));
    }

    public class Text : Graphic, IDescribe
    {
        string textValue = "";

        public virtual string text
        {
            get { return textValue; }
            set { textValue = value ?? ""; }
        }

        public virtual string Describe() => "text \"" + text + "\"";
    }

    public class GridLayoutGroup : Behaviour
    {
        public int constraintCount { get; set; } = 2;
    }
}
