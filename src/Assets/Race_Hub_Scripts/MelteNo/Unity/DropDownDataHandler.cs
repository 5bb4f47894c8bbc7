namespace Assets.Race_Hub_Scripts.MelteNo.Unity
{
    using System;

    /// <summary>
    /// The device-facing side of a drop-down menu: items are added in device order, so an item's
    /// index is the device's index for it.
    /// </summary>
    [Serializable]
    public class DropDownDataHandler
    {
        public DropDownMenuHandler dropDownMenuHandler;

        public void DestroyAllMenuItems()
        {
            dropDownMenuHandler.DestroyAllDropDownMenuItems();
        }

        public void DropDownMenuItemAdd(string itemText)
        {
            dropDownMenuHandler.AddDropDownMenuItem(itemText, false, false);
        }

        public void DropDownMenuItemAdd(string itemText, bool editable, bool edited)
        {
            dropDownMenuHandler.AddDropDownMenuItem(itemText, editable, false, edited);
        }

        public void SelectMenuItem(int index, bool noAction)
        {
            dropDownMenuHandler.SelectDropDownMenuItem(index, noAction);
        }

        public int GetDropDownSelectedIndex()
        {
            return dropDownMenuHandler.GetSelectedIndex();
        }

        /// <summary>
        /// The highest index the menu's item limit allows; no limit allows any.
        /// </summary>
        public int GetMaxIndexAllowedInDropdown()
        {
            return dropDownMenuHandler.maxMenuItems > 0 ? dropDownMenuHandler.maxMenuItems - 1 : int.MaxValue;
        }

        public int GetDropDownMenuItemMaxIndex()
        {
            return dropDownMenuHandler.GetDropDownMenuItemMaxIndex();
        }

        /// <summary>
        /// -1 marks the selected item.
        /// </summary>
        public void SetDropDownItemAsEdited(int index)
        {
            dropDownMenuHandler.SetDropDownMenuItemAsEdited("", index);
        }

        public void SetDropDownAddButtonState(bool state)
        {
            dropDownMenuHandler.SetDropDownAddButtonState(state);
        }

        public void AddDropDownActionsAll(Action<int> selected, Action<int> trashed, Action<int, string> renamed, Action<string> add)
        {
            dropDownMenuHandler.AddDropdownActionsAll(selected, trashed, renamed, add);
        }

        public void SpawnTooManyItemsDialog()
        {
            dropDownMenuHandler.TooManyItemsError();
        }
    }
}
