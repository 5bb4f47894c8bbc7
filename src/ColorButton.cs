using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Colours the Image of a Button with a colour style.
/// </summary>
[Serializable]
public class ColorButton : ColorResource
{
    [SerializeField] private Button _button;
    [SerializeField] private ColorStyleNames colorStyleName;

    public Button button { get { return _button; } }

    public void SetResource(Button button)
    {
        _button = button;
    }

    /// <summary>
    /// Returns false when there is no button or no Image on it, and the colour is then left
    /// unchanged.
    /// </summary>
    public override bool ApplyColor()
    {
        if (_button == null)
        {
            return false;
        }
        // Looks only at the button's own GameObject, not at its children.
        Image image = _button.GetComponent<Image>();
        if (image == null)
        {
            return false;
        }
        image.color = ColorStyleUtil.instance.GetColorFromStyle(colorStyleName);
        return true;
    }
}
