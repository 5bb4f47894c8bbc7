using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Colours an Image with a colour style.
/// </summary>
[Serializable]
public class ColorImage : ColorResource
{
    public Image image;
    [SerializeField] private ColorStyleNames colorStyleName;

    public override bool ApplyColor()
    {
        if (image == null)
        {
            return false;
        }
        image.color = ColorStyleUtil.instance.GetColorFromStyle(colorStyleName);
        return true;
    }
}
