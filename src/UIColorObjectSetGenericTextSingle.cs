/*
 * Legacy Text counterpart: on enable it looks up the Text if unset, applies the colorToSet style,
 * and retries once in Start when that fails.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIColorObjectSetGenericTextSingle : MonoBehaviour
{
    ColorText colorText;
    public ColorStyleNames colorToSet;

    /// <summary>
    /// Keeps the wrapper across re-enables so it is built once.
    /// </summary>
    bool firstRun = true;
    bool success;

    void OnEnable()
    {
        if (firstRun)
        {
            colorText = new ColorText();
            firstRun = false;
        }

        if (colorText.text == null)
        {
            colorText.text = GetComponent<Text>();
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
