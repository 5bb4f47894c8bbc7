/*
 * Colors a TextMeshPro text on enable using the chosen style name, creating its color wrapper on
 * the first enable only and retrying in Start if applying failed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIColorObjectSetGenericTextMeshSingle : MonoBehaviour
{
    public ColorTextMesh colorText;
    public ColorStyleNames colorToSet;

    bool firstRun = true;
    bool success;

    void OnEnable()
    {
        if (firstRun)
        {
            // Replaces any inspector-assigned wrapper, so only colorToSet matters.
            colorText = new ColorTextMesh();
            firstRun = false;
        }

        if (colorText.text == null)
        {
            colorText.text = GetComponent<TextMeshProUGUI>();
        }

        AdaptColor();


        success = colorText.ApplyColor();
    }

    void Start()
    {
        if (!success) colorText.ApplyColor();
    }

    private void AdaptColor()
    {
        colorText.SetColorStyleName(colorToSet);
    }
}
