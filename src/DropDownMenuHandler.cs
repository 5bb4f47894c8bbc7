/*
 * Drives a dropdown list of selectable items. It instantiates item prefabs under a selector
 * container and keeps them in a list whose order is meant to match each item's buttonIndex. It
 * also tracks one current selection, whose text is shown in a header. Callers register callbacks
 * through DropDownActions; these run when an item is selected, trashed or renamed, or when a name
 * is entered in the add dialog, and adding that name to the list is left to the add callbacks.
 * Sorting puts uneditable items first and renumbers every index. Inspector flags hide buttons and
 * attach tooltip strings in Start, and Update polls keyboard shortcuts each frame.
 */
using MenuHandling.DialogBoxes;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

public class DropDownMenuHandler : MonoBehaviour
{
    public GameObject dropDownItemSelector;
    /// <summary>
    /// The selected item, or null. Only this item gets the highlight, and renaming, trashing by
    /// button and marking as edited all return early while it is null.
    /// </summary>
    private DropDownMenuItem dropDownMenuItemCurrent;
    /// <summary>
    /// Position in this list is the index that click listeners and the action callbacks pass on, so
    /// each item's buttonIndex should equal its position here.
    /// </summary>
    private List<DropDownMenuItem> dropDownMenuItems = new List<DropDownMenuItem>();

    public DropDownActionCollection DropDownActions = new DropDownActionCollection();

    public GameObject dropDownMenuItemPrefab;

    public bool testDropDown;

    public GameObject dropDownMenuEditableIcons;

    public TMPro.TextMeshProUGUI currentMenuItemText;

    public TMPro.TextMeshProUGUI title;

    public GameObject miniLogo;

    /// <summary>
    /// True only while AddDropDownMenuItems runs, so each single add skips the highlight refresh
    /// and the batch refreshes once at the end.
    /// </summary>
    private bool addingMultipleItems = false;

    [SerializeField]
    public int maxMenuItems = 0;

    public LocalizedString editedString;

    public LocalizedString renameMessage;

    public LocalizedString addMessage;

    public LocalizedString tooManyItemsWarningTitle;

    public LocalizedString tooManyItemsWarningMessage;

    /// <summary>
    /// These objects are shown and hidden together with the selector container in
    /// DropDownSelectorStateSet.
    /// </summary>
    public GameObject[] clickOutsideAreaObjects;

    #region UI BUTTONS
    public UnityEngine.UI.Button dropDownAddButton;
    public UnityEngine.UI.Button dropDownEditButton;
    public UnityEngine.UI.Button dropDownTrashButton;

    public GameObject toolTipClickArea;
    public GameObject toolTipIconTrash;
    public GameObject toolTipIconEdit;
    public GameObject toolTipButtonAdd;

    public LocalizedString stringToolTipClickArea;
    public LocalizedString stringToolTipIconTrash;
    public LocalizedString stringToolTipIconEdit;
    public LocalizedString stringToolTipButtonAdd;

    [Header("Enabling and Disabling UI Buttons")]
    public bool disableAddButton;
    public bool disableEditButton;
    public bool disableTrashButton;
    public bool disableTitle;

    [Header("Tooltips for UI Buttons")]
    public bool useToolTipClickArea;
    public bool useToolTipIconTrash;
    public bool useToolTipIconEdit;
    public bool useToolTipButtonAdd;
    #endregion

    private void OnEnable()
    {
        // Runs on every enable and closes the selector. The header text and mini logo are cleared
        // only when the list is empty, so a populated menu keeps its header.
        ResetDropDownMenu();
    }

    private void Start()
    {
        // The test items are added before the button and tooltip flags are applied.
        if (testDropDown)
        {
            TestScenario();
        }
        UpdateButtonStates();
        UpdateToolTipStates();
    }

    private void Update()
    {
        CheckShortcutKeys();
    }

    /// <summary>
    /// Only hides objects: a false flag leaves the object in whatever active state it already has
    /// instead of showing it.
    /// </summary>
    private void UpdateButtonStates()
    {
        if (disableAddButton)
        {
            dropDownAddButton.gameObject.SetActive(false);
        }
        if (disableEditButton)
        {
            dropDownEditButton.gameObject.SetActive(false);
        }
        if (disableTrashButton)
        {
            dropDownTrashButton.gameObject.SetActive(false);
        }
        if (disableTitle)
        {
            title.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each button tooltip is shown only when its button is not disabled and its use flag is set,
    /// and it then receives its localized string. The click-area tooltip depends on its flag alone.
    /// All four objects are touched in either branch, so each must be assigned.
    /// </summary>
    private void UpdateToolTipStates()
    {
        if (!disableAddButton && useToolTipButtonAdd)
        {
            toolTipButtonAdd.SetActive(true);
            toolTipButtonAdd.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = stringToolTipButtonAdd;
        }
        else
        {
            toolTipButtonAdd.SetActive(false);
        }
        if (!disableEditButton && useToolTipIconEdit)
        {
            toolTipIconEdit.SetActive(true);
            toolTipIconEdit.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = stringToolTipIconEdit;
        }
        else
        {
            toolTipIconEdit.SetActive(false);
        }
        if (!disableTrashButton && useToolTipIconTrash)
        {
            toolTipIconTrash.SetActive(true);
            toolTipIconTrash.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = stringToolTipIconTrash;
        }
        else
        {
            toolTipIconTrash.SetActive(false);
        }
        if (useToolTipClickArea)
        {
            toolTipClickArea.SetActive(true);
            toolTipClickArea.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = stringToolTipClickArea;
        }
        else
        {
            toolTipClickArea.SetActive(false);
        }
    }

    // ========== Dropdown Actions ==========

    public void AddDropdownActionsAll(Action<int> selected, Action<int> trashed, Action<int, string> renamed, Action<string> add)
    {
        // Forwards all four callbacks at once. The other Add and Remove methods below each forward
        // one callback to the same collection.
        DropDownActions.AddActionCollection(selected, trashed, renamed, add);
    }

    public void AddDropdownActionSelected(Action<int> selected)
    {
        DropDownActions.AddSelectedAction(selected);
    }

    public void AddDropdownActionTrashed(Action<int> trashed)
    {
        DropDownActions.AddTrashedAction(trashed);
    }

    public void AddDropdownActionRenamed(Action<int, string> renamed)
    {
        DropDownActions.AddRenamedAction(renamed);
    }

    public void AddDropdownActionAdded(Action<string> add)
    {
        DropDownActions.AddAddedAction(add);
    }
    public void RemoveDropdownActionsAll(Action<int> selected, Action<int> trashed, Action<int, string> renamed, Action<string> add)
    {
        DropDownActions.RemoveActionCollection(selected, trashed, renamed, add);
    }

    public void RemoveDropdownActionSelected(Action<int> selected)
    {
        DropDownActions.RemoveSelectedAction(selected);
    }

    public void RemoveDropdownActionTrashed(Action<int> trashed)
    {
        DropDownActions.RemoveTrashedAction(trashed);
    }

    public void RemoveDropdownActionRenamed(Action<int, string> renamed)
    {
        DropDownActions.RemoveRenamedAction(renamed);
    }

    public void RemoveDropdownActionAdded(Action<string> add)
    {
        DropDownActions.RemoveAddedAction(add);
    }

    // ==================================

    public bool AddDropDownMenuItems(List<string> itemText, List<bool> editable, bool sortItems = true)
    {
        // With max 5 and 2 existing items, adding 3 is allowed because 2 + 3 only reaches the limit;
        // adding 4 is refused.
        if (dropDownMenuItems.Count + itemText.Count > maxMenuItems && maxMenuItems > 0)
        {
            Debug.LogWarning("Attempted to add DropDownMenuItems, but total amount of items exceeded maxMenuItems. This is not allowed.");
            return false;
        }
        // Text and flag lists are paired by position, so their lengths must match. On either
        // refusal nothing is added and false is returned.
        if (itemText.Count != editable.Count)
        {
            Debug.LogWarning("DropDownMenuItem String and bool arrays are not of equal length. This is not allowed.");
            return false;
        }

        // Each item is added unsorted and without a highlight refresh; sorting and the refresh run
        // once after the loop. With 2 items already present, adding 3 gives them indices 2, 3 and
        // 4 until the sort renumbers all five.
        addingMultipleItems = true ;
        for (int i = 0; i < itemText.Count; i++ )
        {
            AddDropDownMenuItem(itemText[i],editable[i],false, false);
        }
        if (sortItems)
        {
            SortDropDownMenuItems();
        }
        MenuItemGraphicalStateCheck();
        addingMultipleItems = false ;
        return true;
    }

    /// <summary>
    /// Refuses once the list holds maxMenuItems under a positive cap: with a cap of 5 and 5 items
    /// it returns false before instantiating anything.
    /// </summary>
    public bool AddDropDownMenuItem(string itemText, bool editable, bool sortItems = true, bool edited = false)
    {
        // max amount of items can not be exceeded.
        if (dropDownMenuItems.Count >= maxMenuItems && maxMenuItems > 0)
        {
            Debug.LogWarning("Dropdown menu items more than max allowed. Item was not added.");
            return false;
        }

        // The new item is parented to the selector container and keeps its world position.
        GameObject newItem = Instantiate(dropDownMenuItemPrefab, dropDownItemSelector.transform, true);

        string itemTextUI;
        // When edited, only the visible text gets the localized edited suffix. Setup also receives
        // the bare text as the pure name, so rename dialogs keep using the name without the
        // suffix.
        if (edited)
        {
            itemTextUI = itemText + editedString.GetLocalizedString();
        }
        else
        {
            itemTextUI = itemText;
        }
        
        DropDownMenuItem menuItem = newItem.GetComponent<DropDownMenuItem>();
        menuItem.Setup(itemTextUI, itemText, editable, this);
        // Starts as the position the item takes at the end of the list; a later sort may change
        // it.
        menuItem.buttonIndex = dropDownMenuItems.Count;
        menuItem.edited = edited;
        if (useToolTipIconEdit)
        {
            menuItem.EnableEditToolTip(stringToolTipIconEdit);
        }
        if (useToolTipIconTrash)
        {
            menuItem.EnableTrashToolTip(stringToolTipIconTrash);
        }
        // The listener reads menuItem.buttonIndex at click time, not at add time, so clicks follow
        // any renumbering done by a sort.
        menuItem.button.onClick.AddListener(delegate { SelectDropDownMenuItem(menuItem.buttonIndex); });
        dropDownMenuItems.Add(menuItem);

        if (sortItems)
        {
            SortDropDownMenuItems();
        }
        if (!addingMultipleItems)
        {
            MenuItemGraphicalStateCheck();
        } 
        // Keeps the add button after every item in the container's child order.
        dropDownAddButton.transform.SetAsLastSibling();

        return true;
    }

    public void AddDropDownMenuItemEditableQuick(string itemName)
    {
        // Adds an editable item without sorting, so it stays last until the next sort. The
        // uneditable variant below sorts at once, so its item moves above all editable ones.
        AddDropDownMenuItem(itemName, true, false, false);
    }

    public void AddDropDownMenuItemUneditableQuick(string itemName)
    {
        AddDropDownMenuItem(itemName, false, true, false);
    }

    /// <summary>
    /// With no text given, marks the item at index (or the current item when index is -1) as edited
    /// and copies its label to the header. With text given, only the header is set. Nothing happens
    /// while no item is selected, even when an explicit index is passed.
    /// </summary>
    public void SetDropDownMenuItemAsEdited(string TopMenuItemText = "", int index = -1)
    {
        // early out if no items exist.
        if (dropDownMenuItemCurrent == null)
        {
            return;
        }

        int menuItem = 0;
        if (index == -1)
        {
            menuItem = dropDownMenuItemCurrent.buttonIndex;
        }
        else
        {
            menuItem = index;
        }

        DropDownMenuItem menuItemCurrent = dropDownMenuItems[menuItem];

        if (TopMenuItemText == "" && dropDownMenuItems.Count > 0)
        {
            // The += appends the suffix to the label and passes the result on as the display name,
            // while the pure name stays as it was. Because edited is then set, a second call does
            // not append the suffix again.
            if (!dropDownMenuItems[menuItem].edited)
            {
                // this means there is something that the player has changed.
                dropDownMenuItems[menuItem].MenuItemRename(dropDownMenuItems[menuItem].menuItemText.text += editedString.GetLocalizedString(), dropDownMenuItems[menuItem].menuItemTextString);
                dropDownMenuItems[menuItem].edited = true;
            }
            currentMenuItemText.text = dropDownMenuItems[menuItem].menuItemText.text;
        }
        else
        {
            currentMenuItemText.text = TopMenuItemText;
        }
    }

    // default action is for this to run any dropdown menu action delegates after execution. Turning off selected action will not run any of those actions.
    public void SelectDropDownMenuItem(int index, bool noAction = false)
    {
        // An index past the end logs an error and changes nothing; values below -1 are not checked
        // here.
        if (index > dropDownMenuItems.Count - 1)
        {
            Debug.LogError("Dropdown menu item selection index is out of range.");
            return;
        }

        // -1 means deselect
        if (index == -1)
        {
            // Deselecting clears the highlight but leaves the header text, the editable icons and
            // the selector state as they were, and runs no callbacks.
            dropDownMenuItemCurrent = null;
            MenuItemGraphicalStateCheck();
            return;
        }

        // set new currently selected
        dropDownMenuItemCurrent = dropDownMenuItems[index];
        
        // update editable buttons state
        MenuItemEditableButtonStateSet(dropDownMenuItemCurrent.canEdit);

        // update top item text
        currentMenuItemText.text = dropDownMenuItemCurrent.menuItemText.text;

        // With noAction set, the selection changes without the selected callbacks. Otherwise the
        // callbacks run before the highlight refresh and before the selector closes.
        if (!noAction)
        {
            DropDownActions.RunSelectedActions(index);
        }
        MenuItemGraphicalStateCheck();
        // Every successful selection closes the selector and the click-outside areas.
        DropDownSelectorStateSet(false);
    }

    /// <summary>
    /// Clears the highlight on every item, then sets it on the current one, so at most one item
    /// shows as selected.
    /// </summary>
    private void MenuItemGraphicalStateCheck()
    {
        foreach (DropDownMenuItem item in dropDownMenuItems)
        {
            item.MenuItemSelectState(false);
        }
        if (dropDownMenuItemCurrent != null)
        {
            dropDownMenuItemCurrent.MenuItemSelectState(true);
        }

    }

    /// <summary>
    /// Stable partition: uneditable items come first in their existing order, then editable ones.
    /// Every item is reparented in the new order and given its new position as buttonIndex. For
    /// example, [E1, U1, E2] becomes [U1, E1, E2] with indices 0, 1 and 2.
    /// </summary>
    public void SortDropDownMenuItems()
    {
        // sort editable / deleatable items below non editable items.
        List<DropDownMenuItem> nonEditable = new List<DropDownMenuItem>();
        List<DropDownMenuItem> editable = new List<DropDownMenuItem>();
        foreach (DropDownMenuItem item in dropDownMenuItems)
        {
            if (!item.canEdit)
            {
                nonEditable.Add(item);
            }
            else
            {
                editable.Add(item);
            }
        }
        // After the clear, the two temporary lists hold the items until AddSortedDropDownMenuItem
        // re-adds them in the new order.
        dropDownMenuItems.Clear();

        int index = 0;
        foreach (DropDownMenuItem item in nonEditable)
        {
            AddSortedDropDownMenuItem(item, index);
            index++;
        }
        foreach (DropDownMenuItem item in editable)
        {
            AddSortedDropDownMenuItem(item, index);
            index++;
        }
        // Reparenting moved every item to the end of the children, so the add button is moved back
        // behind them.
        dropDownAddButton.transform.SetAsLastSibling();
    }
    private void AddSortedDropDownMenuItem(DropDownMenuItem menuItem, int index)
    {
        // Detaching and reattaching places the item last among the container's children, so the
        // visual order follows the order of these calls.
        menuItem.gameObject.transform.SetParent(null);
        menuItem.gameObject.transform.SetParent(dropDownItemSelector.transform);
        menuItem.buttonIndex = index;
        dropDownMenuItems.Add(menuItem);
    }

    /// <summary>
    /// Destroys every item object and empties the list; the current selection and the header text
    /// are not touched here.
    /// </summary>
    public void DestroyAllDropDownMenuItems()
    {
        foreach (DropDownMenuItem item in dropDownMenuItems)
        {
            Destroy(item.gameObject);
        }
        dropDownMenuItems.Clear();
    }
    /// <summary>
    /// Removes and destroys the item and clears the selection if it was selected; indices of later
    /// items stay stale until SortDropDownMenuItems renumbers them.
    /// </summary>
    public void TrashDropDownMenuItem(DropDownMenuItem item)
    {
        // An item that is not in the list is ignored.
        if (dropDownMenuItems.Contains(item))
        {
            if (dropDownMenuItemCurrent == item)
            {
                dropDownMenuItemCurrent = null;
            }
            dropDownMenuItems.Remove(item);
            Destroy(item.gameObject);
        }
    }

    private void ResetDropDownMenu()
    {
        DropDownSelectorStateSet(false);
        if (dropDownMenuItems.Count == 0)
        {
            currentMenuItemText.text = "";
            miniLogo.SetActive(false);
        }
    }


    // =========== Dropdown Graphichal States ============

    public void DropDownSelectorStateSet(bool state)
    {
        // The selector and every click-outside object always share one active state.
        dropDownItemSelector.SetActive(state);
        foreach(GameObject clickOutsideAreaObject in clickOutsideAreaObjects)
        {
            clickOutsideAreaObject.SetActive(state);
        }
    }

    public void DropDownSelectorStateToggle()
    {
        // The new state is the opposite of the selector container's own activeSelf.
        DropDownSelectorStateSet(!dropDownItemSelector.activeSelf);
    }

    // state false means uneditable menu state.
    private void MenuItemEditableButtonStateSet(bool state)
    {
        // Editable items show the edit and trash icons in the header, and uneditable ones show the
        // mini logo; the two are always opposite.
        dropDownMenuEditableIcons.SetActive(state);
        miniLogo.SetActive(!state);
    }

    // ================= Dropdown Actions ==========================

    public void MenuItemAddStart()
    {
        // Uses the same cap as AddDropDownMenuItem: with a cap of 5 and 5 items, a warning dialog
        // opens instead of the text dialog.
        if (maxMenuItems > 0 && maxMenuItems <= dropDownMenuItems.Count)
        {
            TooManyItemsError();
            return;
        }
        // The entered name goes only to the add callbacks and no item is created here, so an item
        // appears only if a registered add callback adds one.
        DialogBoxHandler.instance.SpawnTextEnterDialog(addMessage.GetLocalizedString(), delegate (string newItemName) { DropDownActions.RunAddActions(newItemName); }, "");
    }

    public void TooManyItemsError()
    {
        DialogBoxHandler.instance.SpawnConfirmationDialog(tooManyItemsWarningTitle.GetLocalizedString(), tooManyItemsWarningMessage.GetLocalizedString());
        Debug.LogWarning("Attempted to add an item, but this would result in dropdown exceeding max items. Returning.");
    }

    /// <summary>
    /// An index of -1 means the current item. Nothing happens while no item is selected, even for
    /// an explicit index.
    /// </summary>
    public void MenuItemRenameStart(int index)
    {
        if (dropDownMenuItemCurrent == null)
        {
            return;
        }
        if (index == -1)
        {
            index = dropDownMenuItemCurrent.buttonIndex;
        }
        // As with a trash, only an editable item is renamed (F2 reaches the others too).
        if (!dropDownMenuItems[index].canEdit)
        {
            Debug.Log("User attempted to rename an uneditable dropdown menu item. This should not be possible");
            return;
        }
        // The index is captured when the dialog opens and used when it is confirmed. The dialog is
        // prefilled with the item's pure name, without any edited suffix.
        DialogBoxHandler.instance.SpawnTextEnterDialog(renameMessage.GetLocalizedString(), delegate (string newItemName) { MenuItemRename(index, newItemName); }, dropDownMenuItems[index].menuItemTextString);
    }

    /// <summary>
    /// Sets both the display name and the pure name to the new name, so any edited suffix is
    /// dropped. The header changes only when the index is the current item, and then the renamed
    /// callbacks receive the index and name.
    /// </summary>
    public void MenuItemRename(int index, string newItemName)
    {
        if (dropDownMenuItemCurrent != null && index == dropDownMenuItemCurrent.buttonIndex)
        {
            currentMenuItemText.text = newItemName;
        }
        dropDownMenuItems[index].MenuItemRename(newItemName, newItemName);
        DropDownActions.RunRenamedActions(index, newItemName);
    }

    public void MenuItemTrash()
    {
        // The item itself checks canEdit, runs the trashed callbacks, removes itself and triggers
        // the re-sort.
        if (dropDownMenuItemCurrent != null)
        {
            dropDownMenuItemCurrent.MenuItemTrash();
        }
    }

    // ================= Dropdown operations =========================

    /// <summary>
    /// -1 when no item is selected.
    /// </summary>
    public int GetSelectedIndex()
    {
        // This is the item's buttonIndex, which matches its list position as of the latest sort.
        return dropDownMenuItemCurrent != null ? dropDownMenuItemCurrent.buttonIndex : -1;
    }

    public int GetDropDownMenuItemMaxIndex()
    {
        // Returns -1 for an empty list.
        return dropDownMenuItems.Count - 1;
    }

    public void SetDropDownAddButtonState(bool state)
    {
        // Only changes whether the add button can be pressed, not whether it is visible.
        dropDownAddButton.interactable = state;
    }


    // =================== DEBUG / TEST / DEMO =====================
    private void TestScenario()
    {
        // setup strings and state booleans
        List<string> strings = new List<string>();
        List<bool> states = new List<bool>();
        strings.Add("Editable 1");
        states.Add(true);
        strings.Add("Uneditable 1");
        states.Add(false);
        strings.Add("Editable 2");
        states.Add(true);
        strings.Add("Uneditable 2");
        states.Add(false);
        strings.Add("Editable 3");
        states.Add(true);
        strings.Add("Uneditable 3");
        states.Add(false);
        strings.Add("Editable 4");
        states.Add(true);
        strings.Add("Uneditable 4");
        states.Add(false);

        // add all actions first, then populate the dropdown with items, and then select an item.
        AddDropdownActionsAll(delegate (int index) { Debug.Log("Dropdown selected: " + dropDownMenuItems[index].menuItemTextString); },
            delegate (int index) { Debug.Log("Dropdown trashed: " + dropDownMenuItems[index].menuItemTextString); },
            delegate (int index, string str) { Debug.Log("Dropdown renamed: " + dropDownMenuItems[index].menuItemTextString + " New name is: " + str); },
            delegate (string str) { Debug.Log("Dropdown added: " + dropDownMenuItems[dropDownMenuItems.Count - 1].menuItemTextString + " Name is: " + str); });
        // The batch is sorted on add, so the four uneditable entries take indices 0 to 3 and the
        // editable ones 4 to 7.
        AddDropDownMenuItems(strings, states, true);

        // This second set is registered after the items exist. Its add callback is the one that
        // calls AddDropDownMenuItem with the entered name.
        AddDropdownActionsAll(delegate (int item) { Debug.Log("Dropdown test: Item selected: " + item); },
                delegate (int item) { Debug.Log("Dropdown test: Item trashed: " + item); },
                delegate (int item, string str) { Debug.Log("Dropdown test: Item renamed: " + item + " " + str); },
                delegate (string str) { Debug.Log("Dropdown test: Item with name added: " + str); AddDropDownMenuItem(str, true); });
        // Selecting index 0 runs the registered selected callbacks for the first uneditable entry.
        SelectDropDownMenuItem(0);
    }

    private void CheckShortcutKeys()
    {
        // change name of selected menu item
        if (Input.GetKeyDown(UnityEngine.KeyCode.F2))
        {
            // With no selection, GetSelectedIndex gives -1 and MenuItemRenameStart returns early.
            MenuItemRenameStart(GetSelectedIndex());
        }
        // delete selected menu item
        if (Input.GetKey(UnityEngine.KeyCode.LeftShift) && Input.GetKeyDown(UnityEngine.KeyCode.Delete))
        {
            MenuItemTrash();
        }

        // select previous index.
        if (Input.GetKey(UnityEngine.KeyCode.LeftShift) && Input.GetKeyDown(UnityEngine.KeyCode.UpArrow) && GetSelectedIndex() > 0)
        {
            // Requires an index above 0, so with item 0 selected or nothing selected (-1) the key
            // does nothing.
            SelectDropDownMenuItem(GetSelectedIndex() -1);
        }

        // select next index.
        if (Input.GetKey(UnityEngine.KeyCode.LeftShift) && Input.GetKeyDown(UnityEngine.KeyCode.DownArrow) && GetSelectedIndex() < dropDownMenuItems.Count - 1)
        {
            // With nothing selected, -1 is below Count - 1 for any non-empty list, so Shift+Down
            // selects index 0.
            SelectDropDownMenuItem(GetSelectedIndex() + 1);
        }

        // start add process.
        if (Input.GetKey(UnityEngine.KeyCode.LeftShift) && Input.GetKeyDown(UnityEngine.KeyCode.N))
        {
            MenuItemAddStart();
        }
    }
    //====================================================
}
