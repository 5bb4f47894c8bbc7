using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A set of buttons of which one is on. A click turns the clicked button on and the others off,
/// then runs the registered actions with its index; the order of radioButtons gives the indexes.
/// </summary>
public class RadioButtonGroup : MonoBehaviour
{
    public List<RadioButtonHandler> radioButtons;

    private List<Action<int>> radioButtonOnActions = new List<Action<int>>();

    private void Awake()
    {
        for (int i = 0; i < radioButtons.Count; i++)
        {
            int index = i;
            radioButtons[i].button.onClick.AddListener(() => RadioButtonSelectWithIndex(index));
        }
    }

    public void AddRadioButtonOnAction(Action<int> action)
    {
        radioButtonOnActions.Add(action);
    }

    /// <summary>
    /// With runActions false only the graphics change.
    /// </summary>
    public void RadioButtonSelectWithIndex(int index, bool runActions = true)
    {
        for (int i = 0; i < radioButtons.Count; i++)
        {
            radioButtons[i].SetRadioButtonStateWithBool(i == index);
        }

        if (runActions)
        {
            ActionUtil.RunActionListWithT(radioButtonOnActions, index);
        }
    }
}
