using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The sub-menu tabs of a content panel: each button shows the panel at its index and hides the
/// others, and the selected button is coloured with selectedColor.
/// </summary>
public class PanelMenuHandler : MonoBehaviour
{
    public GameObject[] panelMenuButtons;
    public GameObject[] panelMenuPanels;
    [SerializeField] private ColorStyleNames selectedColor = ColorStyleNames.PRIMARY;
    [SerializeField] private ColorStyleNames normalColor = ColorStyleNames.SECONDARYBACKGROUND;

    private void Awake()
    {
        for (int i = 0; i < panelMenuButtons.Length; i++)
        {
            int index = i;
            panelMenuButtons[i].GetComponent<Button>().onClick.AddListener(() => SetPanelMenuButtonActive(index));
        }
    }

    public void SetPanelMenuButtonActive(int index)
    {
        for (int i = 0; i < panelMenuButtons.Length; i++)
        {
            Image image = panelMenuButtons[i].GetComponent<Image>();
            if (image != null)
            {
                image.color = ColorStyleUtil.instance.GetColorFromStyle(i == index ? selectedColor : normalColor);
            }
        }
        for (int i = 0; i < panelMenuPanels.Length; i++)
        {
            panelMenuPanels[i].SetActive(i == index);
        }
    }

    public void SetPanelMenuButtonEnabledState(WheelbasePanelMenuType menuType, bool state)
    {
        panelMenuButtons[(int)menuType].GetComponent<Button>().interactable = state;
    }
}
