namespace Assets.Race_Hub_Scripts.MelteNo.Unity
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// The LED colour picker of a product and the product graphics that show its LED colour.
    /// Colours here are picker colours, not compensated for the LEDs.
    /// </summary>
    public class ProductLEDGraphicsColorHandler : MonoBehaviour
    {
        public LEDColorPickerHSV colorPicker;
        public Image[] productLEDGraphics;

        private bool initialized;

        /// <summary>
        /// Makes the product graphics follow the picker.
        /// </summary>
        public void Init()
        {
            if (initialized)
            {
                return;
            }
            colorPicker.AddColorChangedAction(SetGraphicsColorRGB);
            initialized = true;
        }

        public void SetColorRGB(Color color, bool noUpdate)
        {
            Color.RGBToHSV(color, out float h, out float s, out float v);
            // HSV values are packed into the r, g and b channels.
            colorPicker.SetColorAndPickerPositionFromHSV(new Color(h, s, v), noUpdate);
        }

        public void SetGraphicsColorRGB(Color color)
        {
            foreach (var graphic in productLEDGraphics)
            {
                graphic.color = color;
            }
        }

        public void AddColorChangedAction(Action<Color> action)
        {
            colorPicker.AddColorChangedAction(action);
        }

        public void AddColorChangedDragEndAction(Action<Color> action)
        {
            colorPicker.AddColorChangedDragEndActionCompensated(compensatedColor => action(colorPicker.colorRGB));
        }
    }
}
