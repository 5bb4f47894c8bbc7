using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Colours a Text with a colour style.
/// </summary>
[Serializable]
public class ColorText : ColorResource
{
    public Text text;
    [SerializeField] private ColorStyleNames colorStyleName;

    /// <summary>
    /// Only stores the name; it shows at the next ApplyColor.
    /// </summary>
    public void SetColorStyleName(ColorStyleNames colorStyleName)
    {
        this.colorStyleName = colorStyleName;
    }

    /// <summary>
    /// Returns false when there is no Text and leaves the colour unchanged.
    /// </summary>
    public override bool ApplyColor()
    {
        if (text == null)
        {
            return false;
        }
        text.color = ColorStyleUtil.instance.GetColorFromStyle(colorStyleName);
        return true;
    }
}
