using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An on/off switch. A click flips the state and runs the registered actions with the new state;
/// SetButtonState with noUpdate only changes the state and its graphics.
/// </summary>
public class ToggleButtonHandler : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private GameObject toggleOnGraphics;
    [SerializeField] private GameObject toggleOffGraphics;
    [SerializeField] private bool state = false;

    private List<Action<bool>> toggleButtonActions = new List<Action<bool>>();

    private void Awake()
    {
        button.onClick.AddListener(OnToggleButtonClick);
        UpdateGraphics();
    }

    private void OnToggleButtonClick()
    {
        SetButtonState(!state);
    }

    public void SetButtonState(bool state, bool noUpdate = false)
    {
        this.state = state;
        UpdateGraphics();

        if (noUpdate == false)
        {
            ActionUtil.RunActionListWithT(toggleButtonActions, state);
        }
    }

    public bool GetButtonState()
    {
        return state;
    }

    public void AddToToggleButtonDelegate(Action<bool> action)
    {
        toggleButtonActions.Add(action);
    }

    private void UpdateGraphics()
    {
        toggleOnGraphics.SetActive(state);
        toggleOffGraphics.SetActive(!state);
    }
}
