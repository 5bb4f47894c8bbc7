using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One button of a RadioButtonGroup. Its state only changes its graphics; the group handles the
/// click and decides which button is on.
/// </summary>
public class RadioButtonHandler : MonoBehaviour
{
    public Button button;
    [SerializeField] private GameObject radioButtonOnGraphics;
    [SerializeField] private RadioButtonState state = RadioButtonState.OFF;

    public RadioButtonState State
    {
        get
        {
            return state;
        }
    }

    public void SetRadioButtonState(RadioButtonState newState)
    {
        state = newState;
        radioButtonOnGraphics.SetActive(state == RadioButtonState.ON);
    }

    public void SetRadioButtonStateWithBool(bool on)
    {
        SetRadioButtonState(on ? RadioButtonState.ON : RadioButtonState.OFF);
    }
}
