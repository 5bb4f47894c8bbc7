using TMPro;
using UnityEngine;

/// <summary>
/// Holds the one tooltip of the UI; ToolTipInstantiator shows its string here while hovered.
/// </summary>
public class ToolTipHolder : MonoBehaviour
{
    [SerializeField] private GameObject toolTip;
    [SerializeField] private TextMeshProUGUI toolTipText;

    private static ToolTipHolder _instance;

    private void Awake()
    {
        // A second holder destroys its whole GameObject, so the first one stays the target of the
        // static calls.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        toolTip.SetActive(false);
    }

    public static void ShowTooltip(string text)
    {
        // Before any holder has woken, or after it is destroyed, this is a silent no-op.
        if (_instance == null)
        {
            return;
        }
        _instance.toolTipText.text = text;
        _instance.toolTip.SetActive(true);
    }

    public static void HideTooltip()
    {
        if (_instance == null)
        {
            return;
        }
        _instance.toolTip.SetActive(false);
    }
}
