using System;
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using UnityEngine;

/// <summary>
/// The clickable graphic of one wheel model. Selectors of one type are selected at a time: a
/// click on a selector of another type starts a new selection. After every change the group
/// actions run with the selected type, NONE when nothing is selected.
/// </summary>
public class WheelButtonSelectorHandler : MonoBehaviour
{
    [SerializeField] private List<SelectorButtonHandler> selectorButtons;

    /// <summary>
    /// Holds exactly the selectors whose Selected is true, in selection order; SetSelected keeps
    /// the two in step.
    /// </summary>
    private List<SelectorButtonHandler> selectorButtonsSelected = new List<SelectorButtonHandler>();

    private List<Action<WheelButtonType>> groupSelectionActions = new List<Action<WheelButtonType>>();

    public IEnumerable<SelectorButtonHandler> SelectorButtons
    {
        get
        {
            return selectorButtons;
        }
    }

    /// <summary>
    /// In the order they were selected.
    /// </summary>
    public List<SelectorButtonHandler> SelectorButtonsSelected
    {
        get
        {
            return selectorButtonsSelected;
        }
    }

    private void Awake()
    {
        foreach (var selectorButton in selectorButtons)
        {
            selectorButton.AddSelectorClickAction(OnSelectorClick);
        }
    }

    public void onInputHolderChanged(SteeringWheelInputHolder inputHolder)
    {
        foreach (var selectorButton in selectorButtons)
        {
            selectorButton.UpdateIndicators(inputHolder);
        }
    }

    public void AddGroupSelectionAction(Action<WheelButtonType> action)
    {
        groupSelectionActions.Add(action);
    }

    public void RemoveGroupSelectionAction(Action<WheelButtonType> action)
    {
        groupSelectionActions.Remove(action);
    }

    public void SelectGroupNone()
    {
        SetAllSelectorsToState(false);
    }

    public void SetAllSelectorsToState(bool state)
    {
        selectorButtonsSelected.Clear();
        foreach (var selectorButton in selectorButtons)
        {
            // An inactive selector is never selected, even when state is true.
            SetSelected(selectorButton, state && selectorButton.SelectorActive);
        }

        RunGroupSelectionActions();
    }

    public IEnumerable<int> GetCurrentlySelectedIndexes()
    {
        // The query is deferred, so it shows the selection at the time it is enumerated.
        return selectorButtonsSelected.Select(selectorButton => selectorButton.buttonIndex);
    }

    /// <summary>
    /// index is the selector's buttonIndex within the type. A selector switched off is deselected.
    /// </summary>
    public void SetSelectorOfTypeActive(WheelButtonType type, bool active, int index)
    {
        bool selectionChanged = false;
        foreach (var selectorButton in selectorButtons)
        {
            // Every selector that matches both type and index is switched, not just the first.
            if (selectorButton.selectorType != type || selectorButton.buttonIndex != index)
            {
                continue;
            }

            selectorButton.SetSelectorActive(active);
            // Only a deselection changes the selection; switching a selector on never runs the
            // group actions.
            if (active == false && selectorButton.Selected)
            {
                SetSelected(selectorButton, false);
                selectionChanged = true;
            }
        }

        if (selectionChanged)
        {
            RunGroupSelectionActions();
        }
    }

    public void SetSelectorColor(int index, Color color)
    {
        // Here index is the position in selectorButtons, not buttonIndex; an out-of-range index
        // throws ArgumentOutOfRangeException.
        selectorButtons[index].SetButtonColor(color);
    }

    public void SetSelectorColorOnSelectedIndexes(Color color)
    {
        foreach (var selectorButton in selectorButtonsSelected)
        {
            selectorButton.SetButtonColor(color);
        }
    }

    /// <summary>
    /// Colours are given in the order of the selectors; extra colours are ignored.
    /// </summary>
    public void SetAllSelectorColorWithColorList(List<Color> colors)
    {
        for (int i = 0; i < colors.Count && i < selectorButtons.Count; i++)
        {
            selectorButtons[i].SetButtonColor(colors[i]);
        }
    }

    public void SetAllSelectorsToOneColor(Color color)
    {
        foreach (var selectorButton in selectorButtons)
        {
            selectorButton.SetButtonColor(color);
        }
    }

    public void ClearAllSelectorColors()
    {
        SetAllSelectorsToOneColor(Color.clear);
    }

    private void OnSelectorClick(SelectorButtonHandler selectorButton)
    {
        if (selectorButton.SelectorActive == false)
        {
            return;
        }

        if (selectorButtonsSelected.Count > 0 && selectorButtonsSelected[0].selectorType != selectorButton.selectorType)
        {
            // ToArray takes a copy because SetSelected removes from the list; iterating the list
            // itself would throw InvalidOperationException.
            foreach (var selected in selectorButtonsSelected.ToArray())
            {
                SetSelected(selected, false);
            }
        }

        // A click on a selected selector deselects it.
        SetSelected(selectorButton, !selectorButton.Selected);
        RunGroupSelectionActions();
    }

    private void SetSelected(SelectorButtonHandler selectorButton, bool selected)
    {
        selectorButton.Selected = selected;
        // Remove comes before Add, so a selector is never listed twice and a reselected one moves
        // to the end.
        selectorButtonsSelected.Remove(selectorButton);
        if (selected)
        {
            selectorButtonsSelected.Add(selectorButton);
        }
    }

    private void RunGroupSelectionActions()
    {
        // The first selected selector sets the group's type; a click on another type clears the
        // rest first.
        WheelButtonType type = selectorButtonsSelected.Count > 0 ? selectorButtonsSelected[0].selectorType : WheelButtonType.NONE;
        ActionUtil.RunActionListWithT(groupSelectionActions, type);
    }
}
