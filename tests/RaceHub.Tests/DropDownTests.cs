using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The drop-down menu as the scene joins it (DropDownMenuHandler, its item prefab and the text and warning dialogs),
// through the developer panel's demo drop-down with the first commit's test items: four fixed and four editable.
public class DropDownTests
{
    const string Demo = "Canvas/ContentPanel/DevPlayground/Pages/Tests/DropDownDemo";

    static DropDownMenuHandler OpenDemo()
    {
        AppStart.StartApp();
        Host.FindPath("Canvas/ContentPanel").GetComponent<ContentPanelHandler>().PanelActivate((int)ContentPanelType.DEVPLAYGROUND);
        Host.RunFrame();
        return Host.FindPath(Demo).GetComponent<DropDownMenuHandler>();
    }

    static List<DropDownMenuItem> Items()
    {
        var items = new List<DropDownMenuItem>();
        // Children without a DropDownMenuItem are skipped, so Items() indexes only the menu items.
        foreach (Transform child in Host.FindPath(Demo + "/Selector").transform)
        {
            var item = child.GetComponent<DropDownMenuItem>();
            if (item != null) items.Add(item);
        }
        return items;
    }

    static string[] Names() => Items().Select(i => i.menuItemText.text).ToArray();

    static string Header() => Host.FindPath(Demo + "/Header/Current").GetComponent<TMPro.TMP_Text>().text;

    static void Answer(string text)
    {
        // One frame lets the text dialog open before it is filled. Return then submits it, and two
        // frames let it close.
        Host.RunFrame();
        Host.Execute("set Canvas/Dialogs/EnterText(Clone)/Box/InputField " + text);
        Host.Execute("key Return");
        Host.RunFrames(2);
    }

    [Fact]
    public void ItemsAreSelectedAddedRenamedMarkedAndTrashedFromTheMenuAndTheKeysWhichNeedASelectionAndStopAtTheLastItem()
    {
        DropDownMenuHandler menu = OpenDemo();
        Assert.Equal("Uneditable 1", Header());

        Host.Execute("click " + Demo + "/Header");
        Assert.True(Host.FindPath(Demo + "/Selector").activeSelf);
        // Index 4 is the first editable item, because the four fixed ones come first.
        Items()[4].button.onClick.Invoke();
        Assert.Equal("Editable 1", Header());
        Assert.False(Host.FindPath(Demo + "/Selector").activeSelf);
        Assert.True(Host.FindPath(Demo + "/Header/EditableIcons").activeSelf);
        Assert.Equal(ColorStyleUtil.instance.GetColorFromStyle(ColorStyleNames.PRIMARY), Items()[4].leftSideLine.color);

        // Shift+N asks for a name and appends the new item at the end.
        Host.Execute("key LeftShift+N");
        Answer("Rain");
        Assert.Equal("Rain", Names().Last());

        // F2 renames the selected item and opens the dialog prefilled with its current name.
        Host.Execute("key F2");
        Host.RunFrame();
        Assert.Equal("Editable 1", Host.FindPath("Canvas/Dialogs/EnterText(Clone)/Box/InputField").GetComponent<TMPro.TMP_InputField>().text);
        Answer("Dry");
        Assert.Equal("Dry", Header());
        Assert.Equal("Dry", Names()[4]);

        menu.SetDropDownMenuItemAsEdited();
        Assert.Equal("Dry (edited)", Header());

        // Shift+Delete trashes the selected "Dry". The others keep their order, and buttonIndex is
        // renumbered 0..7.
        Host.Execute("key LeftShift+Delete");
        Host.RunFrame();
        Assert.Equal(new[] { "Uneditable 1", "Uneditable 2", "Uneditable 3", "Uneditable 4", "Editable 2", "Editable 3", "Editable 4", "Rain" }, Names());
        Assert.Equal(Enumerable.Range(0, 8), Items().Select(i => i.buttonIndex));

        // Without a selection the keys do nothing; Shift+Down stops at the last item, whatever maxMenuItems says.
        menu.maxMenuItems = 0;
        menu.SelectDropDownMenuItem(-1);
        Host.Execute("key F2");
        Host.Execute("key LeftShift+Delete");
        // Shift+Up with no selection leaves the index at -1.
        Host.Execute("key LeftShift+UpArrow");
        Host.RunFrame();
        Assert.Null(Host.FindPath("Canvas/Dialogs/EnterText(Clone)"));
        Assert.Equal(8, Items().Count);
        Assert.Equal(-1, menu.GetSelectedIndex());

        // Shift+Down from no selection picks item 0.
        Host.Execute("key LeftShift+DownArrow");
        Host.RunFrame();
        Assert.Equal(0, menu.GetSelectedIndex());
        menu.SelectDropDownMenuItem(6);
        // From 6, two Shift+Down steps reach 7 and stay there even with maxMenuItems at 0.
        Host.Execute("key LeftShift+DownArrow");
        Host.RunFrame();
        Host.Execute("key LeftShift+DownArrow");
        Host.RunFrame();
        Assert.Equal(7, menu.GetSelectedIndex());

        // Trashing the selected item clears the selection at once, not only once the item is destroyed at the frame's end.
        menu.MenuItemTrash();
        Assert.Equal(-1, menu.GetSelectedIndex());
    }

    [Fact]
    public void FixedItemsStayAboveEditableOnesAndTheListStopsAtItsLimitWithAWarning()
    {
        DropDownMenuHandler menu = OpenDemo();
        Assert.Equal(new[] { "Uneditable 1", "Uneditable 2", "Uneditable 3", "Uneditable 4", "Editable 1", "Editable 2", "Editable 3", "Editable 4" }, Names());

        // A fixed item goes after the last fixed one and an editable item goes to the end, leaving
        // 10 items.
        Assert.True(menu.AddDropDownMenuItem("Fixed 5", false));
        Assert.True(menu.AddDropDownMenuItem("Editable 5", true));
        Assert.Equal(new[] { "Uneditable 4", "Fixed 5", "Editable 1" }, Names().Skip(3).Take(3));
        Assert.Equal("Editable 5", Names().Last());
        Assert.Equal(Enumerable.Range(0, 10), Items().Select(i => i.buttonIndex));

        // An eleventh item is refused here. Shift+N then shows a "Too many items" confirmation
        // instead of the text dialog.
        Assert.False(menu.AddDropDownMenuItem("Editable 6", true));
        Host.Execute("key LeftShift+N");
        Host.RunFrame();
        Assert.Null(Host.FindPath("Canvas/Dialogs/EnterText(Clone)"));
        Assert.Equal("Too many items", Host.FindPath("Canvas/Dialogs/Confirmation(Clone)/Box/Title").GetComponent<UnityEngine.UI.Text>().text);

        // A batch may fill the list up to its limit, as single adds do.
        menu.maxMenuItems = 12;
        // A limit of 12 with 10 present leaves room for exactly these two.
        Assert.True(menu.AddDropDownMenuItems(new List<string> { "Editable 6", "Editable 7" }, new List<bool> { true, true }));
        Assert.Equal(12, Items().Count);
    }
}
