/*
 * One row of the dropdown list. Setup shows either the edit and trash icons or a logo, depending
 * on editability, and stores a display text separately from a pure name. Rename and trash calls go
 * back through the owning handler using this row's buttonIndex, which the handler assigns. Hover
 * and selection colour the left-side line from a colour style, and currentState keeps the line
 * active after the pointer leaves while the row is selected.
 */
using UnityEngine;
using UnityEngine.Events;

public class DropDownMenuItem : MonoBehaviour
{
    /// <summary>
    /// Set only in Setup, so rename and trash calls depend on Setup having run first.
    /// </summary>
    private DropDownMenuHandler dropDownMenuHandler;
    public TMPro.TextMeshProUGUI menuItemText;
    /// <summary>
    /// The name without any edited suffix; the handler prefills the rename dialog with it.
    /// </summary>
    public string menuItemTextString;
    public GameObject menuItemTrash;
    public GameObject menuItemEdit;
    public GameObject menuItemLogo;
    public GameObject background;
    public UnityEngine.UI.Button button;
    /// <summary>
    /// Position in the handler's list, assigned by the handler on add and on sort.
    /// </summary>
    public int buttonIndex = 0;
    public bool canEdit = false;
    public bool edited = false;
    private bool currentState = false;
    public ToolTipInstantiator EditToolTip;
    public ToolTipInstantiator trashToolTip;

    public UnityEngine.UI.Image leftSideLine;
    public ColorStyleNames leftSideLineInactive;
    public ColorStyleNames leftSideLineActive;

    public void Setup(string text, string textPure, bool editable, DropDownMenuHandler menuHandler)
    {
        menuItemEdit.SetActive(editable);
        menuItemTrash.SetActive(editable);
        menuItemLogo.SetActive(!editable);
        dropDownMenuHandler = menuHandler;
        UpdateButtonText(text, textPure);
        canEdit = editable;
    }

    private void OnDisable()
    {
        // Hides the background whenever the row is disabled, for example when its container is
        // deactivated.
        background.SetActive(false);
    }

    private void UpdateButtonText(string textUI, string pureText)
    {
        menuItemText.text = textUI;
        menuItemTextString = pureText;
    }

    public void MenuItemRenameStart()
    {
        // Passes this row's index, so the handler's own checks for a current selection and for
        // canEdit still apply.
        dropDownMenuHandler.MenuItemRenameStart(buttonIndex);
    }

    public void MenuItemRename(string newName, string newNamePure)
    {
        // A null name is rejected; an empty string is accepted.
        if (newName == null)
        {
            Debug.LogError("Attempted to rename Dropdown Menu item with a string set to null. This is not allowed.");
            return;
        }
        UpdateButtonText(newName, newNamePure);
    }

    public void MenuItemTrash()
    {
        if (canEdit)
        {
            // The trashed callbacks run while the row is still in the list, so the index still
            // refers to it. Removal and the sort then renumber the rest: trashing index 2 of 4
            // leaves the others at 0 to 2.
            dropDownMenuHandler.DropDownActions.RunTrashedActions(buttonIndex);
            dropDownMenuHandler.TrashDropDownMenuItem(this);
            dropDownMenuHandler.SortDropDownMenuItems();
        }
        else
        {
            Debug.Log("User attempted to delete an uneditable dropdown menu item. This should not be possible");
        }
    }

    public void PointerExit()
    {
        // A selected row keeps its active colour when the pointer leaves.
        if (!currentState)
        {
            leftSideLine.color = ColorStyleUtil.instance.GetColorFromStyle(leftSideLineInactive);
        }
    }
    public void PointerEnter()
    {
        leftSideLine.color = ColorStyleUtil.instance.GetColorFromStyle(leftSideLineActive);
    }

    public void MenuItemSelectState(bool state)
    {
        currentState = state;
        if (state)
        {
            leftSideLine.color = ColorStyleUtil.instance.GetColorFromStyle(leftSideLineActive);
        }
        else
        {
            leftSideLine.color = ColorStyleUtil.instance.GetColorFromStyle(leftSideLineInactive);
        }
    }

    public void EnableEditToolTip(UnityEngine.Localization.LocalizedString toolTipString)
    {
        EditToolTip.toolTipLocalizedString = toolTipString;
        EditToolTip.gameObject.SetActive(true);
    }

    public void EnableTrashToolTip(UnityEngine.Localization.LocalizedString toolTipString)
    {
        trashToolTip.toolTipLocalizedString = toolTipString;
        trashToolTip.gameObject.SetActive(true);
    }
}
