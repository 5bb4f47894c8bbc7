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

    public void SetRadioButtonStateWithBool(bool on)
    {
        radioButtonOnGraphics.SetActive(on);
    }
}
