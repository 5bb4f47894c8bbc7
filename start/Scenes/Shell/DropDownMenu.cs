// Drop-down menus: DropDownMenuHandler with its header, item selector, add/rename/trash buttons and tooltips, and the
// item prefab (DropDownMenuItem) it instantiates. A panel's builder calls Build for each of its drop-downs.
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace RaceHub.Start.Scenes.Shell
{
    public static class DropDownMenu
    {
        // The item prefab of the scene being built (made by CreateItemPrefab, once a scene).
        static GameObject itemPrefab;

        /// <summary>
        /// Reads itemPrefab at call time, so CreateItemPrefab must have run in this scene first.
        /// Otherwise the handler gets a null prefab, or the one left over from the last scene
        /// built.
        /// </summary>
        public static DropDownMenuHandler Build(Transform parent, string name, string title, int maxMenuItems)
        {
            GameObject g = Ui.Object(name, parent);
            var handler = g.AddComponent<DropDownMenuHandler>();
            handler.dropDownMenuItemPrefab = itemPrefab;
            handler.maxMenuItems = maxMenuItems;
            handler.title = Ui.Label(g.transform, "Title", title, ColorStyleNames.TEXTSUBTLE);

            Button header = Ui.Button(g.transform, "Header", null, ColorStyleNames.SECONDARYBACKGROUND, handler.DropDownSelectorStateToggle);
            handler.currentMenuItemText = Ui.Label(header.transform, "Current", "", ColorStyleNames.TEXTHIGHLIGHT);
            handler.miniLogo = Ui.Object("Logo", header.gameObject);
            Ui.Image(handler.miniLogo, ColorStyleNames.PRIMARY);
            handler.toolTipClickArea = ToolTip(header.transform);
            // The edit icons and the item selector both start inactive. The header's click opens
            // the selector through DropDownSelectorStateToggle.
            handler.dropDownMenuEditableIcons = Ui.Object("EditableIcons", header.gameObject, false);
            Transform icons = handler.dropDownMenuEditableIcons.transform;
            handler.dropDownEditButton = Ui.Button(icons, "Rename", null, ColorStyleNames.SECONDARY, () => handler.MenuItemRenameStart(-1));
            handler.toolTipIconEdit = ToolTip(handler.dropDownEditButton.transform);
            handler.dropDownTrashButton = Ui.Button(icons, "Trash", null, ColorStyleNames.SECONDARY, handler.MenuItemTrash);
            handler.toolTipIconTrash = ToolTip(handler.dropDownTrashButton.transform);

            handler.dropDownItemSelector = Ui.Object("Selector", g, false);
            Ui.Image(handler.dropDownItemSelector, ColorStyleNames.BACKGROUNDSECONDARY);
            handler.dropDownAddButton = Ui.Button(handler.dropDownItemSelector.transform, "Add", "+", ColorStyleNames.SECONDARYBACKGROUND, handler.MenuItemAddStart);
            handler.toolTipButtonAdd = ToolTip(handler.dropDownAddButton.transform);

            // This transparent button starts inactive. Clicking it closes the selector.
            Button outside = Ui.Button(g.transform, "ClickOutside", null, ColorStyleNames.FULLTRANSPARENT, () => handler.DropDownSelectorStateSet(false), false);
            handler.clickOutsideAreaObjects = new[] { outside.gameObject };

            // Each LocalizedString is made from its English text. Changing the text changes what
            // is passed in.
            handler.editedString = new LocalizedString(" (edited)");
            handler.renameMessage = new LocalizedString("Enter a new name");
            handler.addMessage = new LocalizedString("Enter a name for the new item");
            handler.tooManyItemsWarningTitle = new LocalizedString("Too many items");
            handler.tooManyItemsWarningMessage = new LocalizedString("The list is full. Delete an item before you add a new one.");
            handler.stringToolTipClickArea = new LocalizedString("Click to choose");
            handler.stringToolTipIconTrash = new LocalizedString("Delete");
            handler.stringToolTipIconEdit = new LocalizedString("Rename");
            handler.stringToolTipButtonAdd = new LocalizedString("Add a new item");
            handler.useToolTipIconTrash = true;
            handler.useToolTipIconEdit = true;
            handler.useToolTipButtonAdd = true;
            return handler;
        }

        static GameObject ToolTip(Transform parent)
        {
            GameObject g = Ui.Object("ToolTip", parent);
            g.AddComponent<ToolTipInstantiator>();
            return g;
        }

        /// <summary>
        /// Each call replaces itemPrefab. Handlers built earlier keep the prefab they were given.
        /// </summary>
        public static void CreateItemPrefab()
        {
            GameObject g = Host.CreatePrefab("DropDownMenuItem");
            var item = g.AddComponent<DropDownMenuItem>();
            g.AddComponent<Image>();
            item.button = g.AddComponent<Button>();
            g.AddComponent<UIColorObjectSetGenericButtonSingle>().colorButton = Ui.ColorButton(item.button, ColorStyleNames.SECONDARYBACKGROUND);
            // The background starts inactive. The left line's look is given as two style names,
            // one for active and one for inactive.
            item.background = Ui.Object("Background", g, false);
            Ui.Image(item.background, ColorStyleNames.SECONDARY);
            item.leftSideLine = Ui.Object("LeftLine", g).AddComponent<Image>();
            item.leftSideLineActive = ColorStyleNames.PRIMARY;
            item.leftSideLineInactive = ColorStyleNames.BORDERSUBTLE;
            item.menuItemText = Ui.Label(g.transform, "Text", "");
            item.menuItemLogo = Ui.Object("Logo", g);
            Ui.Image(item.menuItemLogo, ColorStyleNames.PRIMARY);
            Button edit = Ui.Button(g.transform, "Rename", null, ColorStyleNames.SECONDARY, item.MenuItemRenameStart);
            item.menuItemEdit = edit.gameObject;
            // The item's tooltips start inactive, unlike the header's tooltips made by ToolTip.
            item.EditToolTip = Ui.Object("ToolTip", edit.gameObject, false).AddComponent<ToolTipInstantiator>();
            Button trash = Ui.Button(g.transform, "Trash", null, ColorStyleNames.SECONDARY, item.MenuItemTrash);
            item.menuItemTrash = trash.gameObject;
            item.trashToolTip = Ui.Object("ToolTip", trash.gameObject, false).AddComponent<ToolTipInstantiator>();
            itemPrefab = g;
        }
    }
}
