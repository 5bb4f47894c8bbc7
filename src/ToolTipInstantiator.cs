using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;

/// <summary>
/// Shows its tooltip string while the pointer is over this object, if the tooltip is enabled.
/// </summary>
public class ToolTipInstantiator : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public LocalizedString toolTipLocalizedString;
    public bool toolTipEnabled = true;

    public void OnPointerEnter(PointerEventData eventData)
    {
        ShowToolTip();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        HideToolTip();
    }

    public void ShowToolTip()
    {
        if (toolTipEnabled)
        {
            ToolTipHolder.ShowTooltip(toolTipLocalizedString.GetLocalizedString());
        }
    }

    public void HideToolTip()
    {
        ToolTipHolder.HideTooltip();
    }

    private void OnDisable()
    {
        HideToolTip();
    }
}
