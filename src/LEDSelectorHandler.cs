/*
 * One clickable LED cell. It shows the outline and fill sprites of the variant that matches its
 * type, tints the fill with its current color, and reports that color to registered listeners.
 * Button clicks call the click actions with the current color, or with Color.clear for a cell of
 * type OFF. SetColor calls the color-change actions unless noUpdate is set. The selection state
 * only decides which ColorButton applies its colors.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class LEDSelectorHandler :MonoBehaviour
{
    [SerializeField] private LEDSelectorVariantType type;
    
    [SerializeField] private Image LEDSelectorImage;
    [SerializeField] private Image LEDSelectorFillImage;

    [SerializeField] private Transform LEDSelectorContent;
    
    [SerializeField] private Color currentColor;
        
    public bool testScenario = false;
        
    [SerializeField] private List<LEDSelectorVariant> variants;
    [SerializeField] private Button button;

    [SerializeField] private ColorButton colorButtonSelected;
    [SerializeField] private ColorButton colorButtonNormal;
        
    private bool selected = false;
    public bool Selected
    {
        get
        {
            return selected;
        }
        set
        {
            selected = value;
            if (selected)
            {
                colorButtonSelected.ApplyColor();
            }
            else
            {
                colorButtonNormal.ApplyColor();
            }
        }
    }
    
    /// <summary>
    /// Listeners run in the order they were added, and removal needs the same delegate instance
    /// that was added.
    /// </summary>
    private List<Action<Color>> selectorActions = new List<Action<Color>>();
    private List<Action<Color>> selectorActionsColorChanged = new List<Action<Color>>();

    private void Start()
    {
        UpdateLEDSelectorType();
        button.onClick.AddListener(OnClick);
        // The normal colors are applied at start, whatever the selected value is.
        colorButtonNormal.ApplyColor();
    }

    private void OnEnable()
    {
        if (testScenario)
        {
            TestScenario();
        }
    }

    private void UpdateLEDSelectorType()
    {
        foreach (var variant in variants)
        {
            // Each matching variant is applied in list order, so with duplicates the last one
            // wins; with no match the sprites stay as they are.
            if (variant.GetSelectorType() == type)
            {
                variant.UpdateSelectorImageWithSprite(LEDSelectorImage, LEDSelectorFillImage);
            }
        }
    }

    public void SetColor(Color color, bool noUpdate = false)
    {
        SetColorWithoutNotify(color);
        
        // For an OFF cell the color stays unchanged, but listeners are still called with the
        // existing color unless noUpdate is set.
        if (noUpdate == false)
        {
            OnColorChange();
        }
    }
 
    public void SetColorWithoutNotify(Color color)
    {
        // OFF cells never take a color, so their fill keeps whatever tint it already had.
        if (type == LEDSelectorVariantType.OFF)
        {
            Debug.LogWarning("You tried setting the color on an LED Selector, but this selector was of the type OFF. This is not allowed.");
            return;
        }
        currentColor = color;
        LEDSelectorFillImage.color = color;
    }

    public void SetColorIfSelected(Color color)
    {
        if (selected)
        {
            SetColor(color);
        }
    }
    
    public Color GetCurrentColor()
    {
        return currentColor;
    }

    public void SetSelectorType(LEDSelectorVariantType newType)
    {
        type = newType;
        UpdateLEDSelectorType();
    }

    public void TestScenario()
    {
        if (LEDSelectorFillImage == null)
        {
            return;
        }
            
        // Each channel is random in the range 0 to 1, the three-argument Color constructor gives
        // alpha 1, and SetColor then notifies listeners.
        float red = Random.Range(0, 1f);
        float green = Random.Range(0, 1f);
        float blue = Random.Range(0, 1f);
        SetColor(new Color(red, green, blue));
    }

    public void AddSelectorClickAction(Action <Color> action)
    {
        selectorActions.Add(action);
    }

    public void RemoveSelectorClickAction(Action <Color> action)
    {
        selectorActions.Remove(action);
    }
        
    public void AddSelectorOnColorChangedAction (Action <Color> action)
    {
        selectorActionsColorChanged.Add(action);
    }
        
    public void RemoveSelectorOnColorChangedAction (Action <Color> action)
    {
        selectorActionsColorChanged.Remove(action);
    }

    public void OnClick()
    {
        foreach (var action in selectorActions)
        {
            if (type == LEDSelectorVariantType.OFF)
            {
                action.Invoke(Color.clear);
            }
            else
            {
                action.Invoke(currentColor);
            }
        }
    }

    public void OnColorChange()
    {
        foreach (var action in selectorActionsColorChanged)
        {
            action.Invoke(currentColor);
        }
    }

    public void SetInteractableState(bool state)
    {
        button.interactable = state;
    }

    public void SetLEDSelectorContentOffset(float offsetX, float offsetY)
    {
        // The offset is added to the current world position, so repeated calls add up.
        LEDSelectorContent.position = new Vector3(LEDSelectorContent.position.x + offsetX,
            LEDSelectorContent.position.y + offsetY, LEDSelectorContent.position.z);
    }
}
