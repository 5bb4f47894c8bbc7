/*
 * A serializable description of one LED selector look: a variant type with its outline and fill
 * sprites, which UpdateSelectorImageWithSprite copies onto a cell's two images.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class LEDSelectorVariant
{
    [SerializeField] private LEDSelectorVariantType type;
    [SerializeField] private Sprite LEDSelectorVariantSprite;
    [SerializeField] private Sprite LEDSelectorVariantFillSprite;

    public LEDSelectorVariantType GetSelectorType()
    {
        return type;
    }

    /// <summary>
    /// Returns only the outline sprite; the fill sprite has no getter.
    /// </summary>
    public Sprite GetLedSelectorSprite()
    {
        return LEDSelectorVariantSprite;
    }

    public void UpdateSelectorImageWithSprite(Image LEDSelectorImage, Image LEDSelectorFillImage)
    {
        LEDSelectorImage.sprite = LEDSelectorVariantSprite;
        LEDSelectorFillImage.sprite = LEDSelectorVariantFillSprite;
    }
}
