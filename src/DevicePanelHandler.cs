/*
 * Each time the device panel is enabled, hides all its sub-menus and then shows the default one,
 * so the panel reopens on its default view.
 */
using UnityEngine;

public class DevicePanelHandler : MonoBehaviour
{
    public GameObject defaultSubMenu;
    public GameObject[] subMenus;

    private void OnEnable()
    {
        // Hiding first and showing second keeps the default on even if it is also listed in
        // subMenus.
        DeactivateAllSubMenus();
        ActivateDefaultSubMenu();
    }

    public void ActivateDefaultSubMenu()
    {
        defaultSubMenu.SetActive(true);
    }

    public void DeactivateAllSubMenus()
    {
        foreach(GameObject g in subMenus)
        {
            if (g.activeSelf == true)
            {
                g.SetActive(false);
            }
        }
    }
}
