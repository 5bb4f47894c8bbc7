/*
 * Builds a grid of LED selector cells from a prefab under this object and passes group-wide
 * actions, colors, selection and interactivity down to them. RebuildSelectors destroys the
 * existing children, drops the off-selector actions added through the group and calls
 * CreateSelectors. That method picks each cell's left, center or right variant from its column,
 * can stair-step it, and records the counts it was built with. Click and color-change actions
 * added through the group reach only the cells that exist at that moment, and they report each
 * cell's index in ledSelectors, or -1 for the separate off selector.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LEDSelectorGroup : MonoBehaviour
{
    public int numberOfSelectors = 3;
    public int numberOfSelectorsPerLine = 100;
    /// <summary>
    /// The values used by the last build; CheckNumberOfSelectorsChanged compares the public counts
    /// above against them to detect inspector edits.
    /// </summary>
    private int numberOfSelectorsCurrent = 0;
    private int numberOfSelectorsPerLineCurrent = 100;
    private List<LEDSelectorHandler> ledSelectors = new List<LEDSelectorHandler>();
    /// <summary>
    /// The delegates this group added to offSelector, kept so that RebuildSelectors can remove
    /// exactly those and leave any others in place.
    /// </summary>
    private List<Action<Color>> offSelectorActions = new List<Action<Color>>();

    [SerializeField] private LEDSelectorHandler offSelector;
    [SerializeField] private GameObject selectorHandlerPrefab;
    [SerializeField] private GridLayoutGroup layoutGroup;

    public bool useOnlyOneLEDSelectorType = false;
    public LEDSelectorVariantType singleType;
    
    public bool useStairSteppingOnRow = false;
    public int stairSteppingPixelsPerStep = 1;

    public bool deselectOnEnable = false;
    
    /// <summary>
    /// Turns on click-to-toggle selection for each cell and allows the Select methods; when false
    /// those methods only log a warning.
    /// </summary>
    [SerializeField] private bool groupSelectable = false;
    public bool rebuildOnStart = true;
    
    [SerializeField] private bool testScenario = false;
    [SerializeField] private Image testImage;
    [SerializeField] private TextMeshProUGUI testText;
    [SerializeField] private LEDSelectorGroup selectableGroupTest;

    private void Start()
    {
        if (rebuildOnStart)
        {
            RebuildSelectors();
        }
    }

    private void OnEnable()
    {
        // On the first activation OnEnable runs before Start, so the list is still empty then and
        // nothing gets deselected.
        if (deselectOnEnable)
        {
            DeselectAllSelectors();
        }
    }

    /// <summary>
    /// Count changes are picked up automatically only in test mode; otherwise they apply on the
    /// next RebuildSelectors call.
    /// </summary>
    private void Update()
    {
        if (testScenario)
        {
            CheckNumberOfSelectorsChanged();
        }
    }

    private void DestroyChildren()
    {
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
    }

    public void RebuildSelectors()
    {
        DestroyChildren();
        // Every action registered through the group belonged to the destroyed selectors or was
        // taken off the off selector here, and has to be added again after a rebuild.
        ledSelectors.Clear();
        offSelectorActions.ForEach(action => offSelector.RemoveSelectorClickAction(action));
        offSelectorActions.Clear();
        CreateSelectors();
    }
    
    private void CreateSelectors()
    {
        layoutGroup.enabled = true;
        
        for (int i = 0; i < numberOfSelectors; i++)
        {
            // With worldPositionStays set to true, Unity keeps the prefab's world transform, which
            // can leave a local scale other than one under a scaled parent; the next line resets
            // it.
            GameObject cellObj = Instantiate(selectorHandlerPrefab, transform, true);
            cellObj.GetComponent<RectTransform>().localScale = Vector3.one;
            LEDSelectorHandler selectorHandler = cellObj.GetComponent<LEDSelectorHandler>();
            // The column i % numberOfSelectorsPerLine is compared with half the row width in
            // integer division: lower columns are LEFT, higher ones RIGHT, the equal one CENTER.
            // With 4 per line, half is 2, so columns 0 and 1 are LEFT, 2 is CENTER and 3 is RIGHT.
            // With 3 per line, the columns are LEFT, CENTER and RIGHT. numberOfSelectorsPerLine
            // must not be zero when this branch runs.
            if (useOnlyOneLEDSelectorType)
            {
                SetSelectorTypeOnSelector(selectorHandler, singleType);
            } else if (numberOfSelectorsPerLine / 2 < i % numberOfSelectorsPerLine)
            {
                SetSelectorTypeOnSelector(selectorHandler, LEDSelectorVariantType.RIGHT);
            }
            else if (numberOfSelectorsPerLine / 2 > i % numberOfSelectorsPerLine)
            {
                SetSelectorTypeOnSelector(selectorHandler, LEDSelectorVariantType.LEFT);
            }
            else
            {
                SetSelectorTypeOnSelector(selectorHandler, LEDSelectorVariantType.CENTER);
            }

            if (useStairSteppingOnRow)
            {
                // The offset grows with the overall index i, not the column, so it keeps stepping
                // across rows: with a step of 2, cell 0 moves by 0 and cell 3 by -6 on y.
                selectorHandler.SetLEDSelectorContentOffset(0f, (stairSteppingPixelsPerStep * -i));
            }
            
            ledSelectors.Add(selectorHandler);
        }
        
        layoutGroup.constraintCount = numberOfSelectorsPerLine;

        numberOfSelectorsCurrent = numberOfSelectors;
        numberOfSelectorsPerLineCurrent = numberOfSelectorsPerLine;
        
        // Toggling is attached only at build time, so turning groupSelectable on later adds no
        // toggle actions until the next rebuild.
        if (groupSelectable)
        {
            AddDummyActionsToSelectors();
        }

        if (testScenario)
        {
            TestScenario();
        }
    }

    private void AddDummyActionsToSelectors()
    {
        foreach (var selector in ledSelectors)
        {
            selector.AddSelectorClickAction(delegate (Color color)
            {
                // The index is looked up at click time, and the new state is the inverse of the
                // current one, so each click toggles the cell.
                SelectLEDSelectorWithIndex(ledSelectors.IndexOf(selector), !selector.Selected);
            });
        }
    }

    private void SetSelectorTypeOnSelector(LEDSelectorHandler handler, LEDSelectorVariantType selectorType)
    {
        handler.SetSelectorType(selectorType);
    }
    
    private void CheckNumberOfSelectorsChanged()
    {
        if (numberOfSelectorsCurrent != numberOfSelectors)
        {
            RebuildSelectors();
        }
        else if (numberOfSelectorsPerLine != numberOfSelectorsPerLineCurrent)
        {
            RebuildSelectors();
        }
    }

    /// <summary>
    /// Each cell gets its own wrapper that passes that cell's index. The off selector's wrapper
    /// passes -1, and a cell of type OFF sends Color.clear instead of its color.
    /// </summary>
    public void AddSelectorActionToGroup(Action<Color, int> action)
    {
        foreach (var selector in ledSelectors)
        {
            Action<Color> clickAction = delegate(Color color)
            {
                int index = ledSelectors.IndexOf(selector);
                action.Invoke(color, index);
            };
            selector.AddSelectorClickAction(clickAction);
        }

        if (offSelector != null)
        {
            Action<Color> offAction = delegate(Color color)
            {
                action.Invoke(color, -1);
            };
            offSelectorActions.Add(offAction);
            offSelector.AddSelectorClickAction(offAction);
        }
    }

    /// <summary>
    /// Unlike click actions, color-change actions are not attached to the off selector.
    /// </summary>
    public void AddColorChangedActionToGroup(Action<Color, int> action)
    {
        foreach (var selector in ledSelectors)
        {
            Action<Color> colorChangedAction = delegate(Color color)
            {
                int index = ledSelectors.IndexOf(selector);
                action.Invoke(color, index);
            };
            selector.AddSelectorOnColorChangedAction(colorChangedAction);
        }
    }

    public void SelectLEDSelectorWithIndex(int index, bool selected)
    {
        if (groupSelectable == false)
        {
            Debug.LogWarning(
                "You are trying to select an LEDSelector in a group that is not selectable. Did you forget to set the group as selectable in the editor?");
            return;
        }
        // index must lie within ledSelectors; the list indexer throws otherwise.
        ledSelectors[index].Selected = selected;
    }
    
    public void SelectLEDSelectorWithInstance(LEDSelectorHandler selector, bool selected)
    {
        if (groupSelectable == false)
        {
            Debug.LogWarning(
                "You are trying to select an LEDSelector in a group that is not selectable. Did you forget to set the group as selectable in the editor?");
            return;
        }
        selector.Selected = selected;
    }

    public void SetColorOnSelectedLEDSelectors(Color color)
    {
        foreach (var selector in ledSelectors)
        {
            selector.SetColorIfSelected(color);
        }
    }

    public void SetColorOnAllLEDSelectors(Color color)
    {
        foreach (var selector in ledSelectors)
        {
            // SetColor notifies each cell's color-change listeners, so group color-change actions
            // fire once per cell.
            selector.SetColor(color);
        }
    }

    public void SetLEDSelectorColor (Color color, LEDSelectorHandler ledSelectorHandler, bool noUpdate = false)
    {
        ledSelectorHandler.SetColor(color, noUpdate);
    }
    
    public void SetLEDSelectorColorWithIndex (Color color, int index, bool noUpdate = false)
    {
        SetLEDSelectorColor(color, ledSelectors[index], noUpdate);
    }
    
    /// <summary>
    /// Colors go to the cells in list order from index 0, and each one notifies listeners. With 5
    /// colors and 3 cells, cells 0 to 2 are set and one warning is logged for the dropped rest;
    /// with fewer colors, the remaining cells keep their color.
    /// </summary>
    public void SetMultipleLEDSelectorColorsWithColorList(List<Color> colors)
    {
        int index = 0;
        foreach (var color in colors)
        {
            if (index >= ledSelectors.Count)
            {
                Debug.LogWarning("Attempted to add a list of colors bigger than the amount of LED Selectors: " + ledSelectors.Count + ", the amount of colors is: " + colors.Count + " returning. " +
                                 "Only colors within the range have been added.");
                return;
            }
            SetLEDSelectorColor(color, ledSelectors[index]);
            index++;
        }
    }

    public void SetGroupInteractableState(bool state)
    {
        foreach (var selector in ledSelectors)
        {
            selector.SetInteractableState(state);
        }
    }

    public List<LEDSelectorHandler> GetLEDSelectorHandlers()
    {
        // Returns the live list, not a copy, so a caller's changes alter what the group iterates.
        return ledSelectors;
    }

    public void DeselectAllSelectors()
    {
        foreach (var selector in ledSelectors)
        {
            // This goes through the Selected setter, so each cell also reapplies its normal button
            // colors.
            selector.Selected = false;
        }
    }

    private void TestScenario()
    {
        // Cells get random colors before the test actions below are registered, so this first
        // coloring does not reach those actions.
        foreach (var selector in ledSelectors)
        {
            selector.TestScenario();
        }

        if (groupSelectable == false)
        {
            // Test groups that are not selectable report clicks: the color goes to testImage and
            // to the selected cells of selectableGroupTest, and the index goes to testText.
            AddSelectorActionToGroup(delegate(Color color, int index)
            {
                if (testImage != null)
                {
                    testImage.color = color;
                }

                if (testText != null)
                {
                    testText.text = index.ToString();
                }
                
                if (groupSelectable == false)
                {
                    selectableGroupTest.SetColorOnSelectedLEDSelectors(color);
                }
            });
        }
        else
        {
            // Selectable test groups report color changes instead and append each changed cell's
            // index to testText.
            AddColorChangedActionToGroup(delegate (Color color, int index)
            {
                if (testImage != null)
                {
                    testImage.color = color;
                }

                if (testText != null)
                {
                    testText.text += " " + index.ToString();
                }
            });
        }
    }
    
}
