/*
 * Colors a button on enable, falling back to this object's Button when none is set, and retries
 * once in Start if the first attempt failed.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIColorObjectSetGenericButtonSingle : MonoBehaviour
{
    public ColorButton colorButton;
    bool success;

    private void OnEnable()
    {
        if (colorButton.button == null)
        {
            colorButton.SetResource(GetComponent<Button>());
        }

        if (colorButton.button == null)
            Debug.LogWarning("Color button can't find a button. Did you forget to set it?");
        success = colorButton.ApplyColor();
    }

    private void Start()
    {
        if (!success) colorButton.ApplyColor();
    }
}
