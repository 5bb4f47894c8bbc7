using System.Linq;
using System.Threading;
using Hardware.Hid;
using QuavaVex.MelteNo;
using QuavaVex.MelteNo.Manager;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

// The shell of the main scene as a user meets it: the left panel's buttons, the content panels they open, the home
// video, the version label and the colours.
public class ShellTests
{
    /// <summary>
    /// Buttons that stay unlit with no device plugged in, outside a development build.
    /// </summary>
    static readonly string[] DarkAtStart = { "Pedals", "Wheelbase", "SteeringWheel", "DevPlayground", "Debug" };

    static T Find<T>(string path) => Host.FindPath(path).GetComponent<T>();

    static Color Style(ColorStyleNames name) => ColorStyleUtil.instance.GetColorFromStyle(name);

    [Fact]
    public void WithNoDeviceOnlySettingsIsLitAndItOpensItsPanelOnItsFirstSubMenuPausingTheHomeVideo()
    {
        AppStart.StartApp();
        foreach (string name in DarkAtStart)
            Assert.False(Find<Button>("Canvas/LeftPanel/" + name).interactable, name);
        Assert.True(Find<Button>("Canvas/LeftPanel/Settings").interactable);
        // An unselected but lit button shows SECONDARYBACKGROUND.
        Assert.Equal(Style(ColorStyleNames.SECONDARYBACKGROUND), Find<Image>("Canvas/LeftPanel/Settings").color);
        Assert.Equal("V" + Application.version, Find<Text>("Canvas/LeftPanel/Version").text);
        Assert.True(Find<VideoPlayer>("Canvas/HomeVideo").isPlaying);

        Assert.Equal("", Host.Execute("click Canvas/LeftPanel/Settings"));
        // Lets the panel's opening and its first page take effect before they are checked.
        Host.RunFrame();

        Assert.True(Host.FindPath("Canvas/ContentPanel/Settings").activeInHierarchy);
        Assert.True(Host.FindPath("Canvas/ContentPanel/Settings/Pages/Games").activeInHierarchy);
        // The first sub menu, Games, is the one opened and highlighted.
        Assert.Equal(Style(ColorStyleNames.PRIMARY), Find<Image>("Canvas/ContentPanel/Settings/Menu/Games").color);
        foreach (string name in DarkAtStart)
            Assert.False(Host.FindPath("Canvas/ContentPanel/" + name).activeSelf, name);
        Assert.False(Find<VideoPlayer>("Canvas/HomeVideo").isPlaying);
        // The video's screen is hidden as well as paused.
        Assert.False(Host.FindPath("Canvas/HomeVideo/Screen").activeSelf);
        Assert.Contains("Settings  [image #", Host.Execute("tree Canvas/LeftPanel"));
    }

    [Fact]
    public void APanelOpensWithoutClickingItsFirstSubMenuWhenItsEntryOptsOutOfItOrHasNoMenuHandler()
    {
        AppStart.StartApp();
        var content = Find<ContentPanelHandler>("Canvas/ContentPanel");
        ContentPanelActivatableObjectArray settings = content.activateableObjects.First(e => e.panelType == ContentPanelType.SETTINGS);
        int clicks = 0;
        Find<Button>("Canvas/ContentPanel/Settings/Menu/Games").onClick.AddListener(() => clicks++);
        // With the flag off the panel shows its first page without clicking its menu button, so
        // the listener counts nothing.
        settings.usePanelMenuHandlerForInitialMenuHandling = false;
        Host.Execute("click Canvas/LeftPanel/Settings");
        Assert.Equal(0, clicks);
        Assert.True(Host.FindPath("Canvas/ContentPanel/Settings/Pages/Games").activeInHierarchy);

        // Closes Settings so the second click opens it afresh.
        content.PanelDeactivateAll();
        settings.usePanelMenuHandlerForInitialMenuHandling = true;
        // With no menu handler at all the panel still becomes current and the home video still
        // pauses.
        settings.disableMenuHandler = true;
        settings.panelMenuHandler = null;
        Host.Execute("click Canvas/LeftPanel/Settings");
        Assert.Equal((int)ContentPanelType.SETTINGS, content.CurrentPanel);
        Assert.False(Find<VideoPlayer>("Canvas/HomeVideo").isPlaying);
    }

    [Fact]
    public void ADeviceLightsOnlyItsButtonWhosePanelIsSelectedAndReopensOnItsFirstSubMenu()
    {
        AppStart.StartApp();
        var leftPanel = Find<LeftPanelHandler>("Canvas/LeftPanel");

        // Activating one device lights only its own button.
        leftPanel.DeviceActivate(SimDeviceType.Wheelbase);
        Assert.True(Find<Button>("Canvas/LeftPanel/Wheelbase").interactable);
        foreach (string name in new[] { "Pedals", "SteeringWheel", "DevPlayground", "Debug" })
            Assert.False(Find<Button>("Canvas/LeftPanel/" + name).interactable, name);

        Host.Execute("click Canvas/LeftPanel/Wheelbase");
        Assert.Equal(Style(ColorStyleNames.PRIMARY), Find<Image>("Canvas/LeftPanel/Wheelbase").color);
        // Picks a sub menu other than the first, to check it is not remembered.
        Host.Execute("click Canvas/ContentPanel/Wheelbase/Menu/Torque");
        Assert.True(Host.FindPath("Canvas/ContentPanel/Wheelbase/Pages/Torque").activeSelf);
        Assert.False(Host.FindPath("Canvas/ContentPanel/Wheelbase/Pages/CenterCalibration").activeSelf);

        Host.Execute("click Canvas/LeftPanel/Settings");
        Assert.False(Host.FindPath("Canvas/ContentPanel/Wheelbase").activeSelf);
        Assert.Equal(Style(ColorStyleNames.SECONDARYBACKGROUND), Find<Image>("Canvas/LeftPanel/Wheelbase").color);

        // Reopening starts on the first sub menu, CenterCalibration, not on the Torque page picked
        // before.
        Host.Execute("click Canvas/LeftPanel/Wheelbase");
        Assert.True(Host.FindPath("Canvas/ContentPanel/Wheelbase/Pages/CenterCalibration").activeSelf);
        Assert.False(Host.FindPath("Canvas/ContentPanel/Wheelbase/Pages/Torque").activeSelf);
        Assert.False(Host.FindPath("Canvas/ContentPanel/Settings").activeSelf);

        leftPanel.DeviceDeactivate(SimDeviceType.Wheelbase);
        Assert.False(Find<Button>("Canvas/LeftPanel/Wheelbase").interactable);
        // A deactivated button takes BACKGROUNDSECONDARY, a different style from the
        // SECONDARYBACKGROUND of a lit but unselected one.
        Assert.Equal(Style(ColorStyleNames.BACKGROUNDSECONDARY), Find<Image>("Canvas/LeftPanel/Wheelbase").color);
        Assert.True(Find<Button>("Canvas/LeftPanel/Settings").interactable);
    }

    [Fact]
    public void AWheelPluggedInAfterStartLightsItsButtonWithOneNotificationAfterTheLeftPanelWasHiddenAndUnpluggingItClosesItsPanel()
    {
        // A wheel another test unplugged is gone from the device lists first.
        Assert.True(SpinWait.SpinUntil(() => GlobalDeviceManager.GetAllDevicesOfType(SimDeviceType.SteeringWheel).Count == 0, 5000));
        AppStart.StartApp();
        // Hiding and showing the panel before the plug: the wheel must still raise exactly one
        // notification afterwards.
        Host.FindPath("Canvas/LeftPanel").SetActive(false);
        Host.FindPath("Canvas/LeftPanel").SetActive(true);
        var button = Find<Button>("Canvas/LeftPanel/SteeringWheel");
        HidStack.Plug("wheel");
        try
        {
            Assert.True(Host.RunUntil(() => button.interactable, 5f));
            Host.RunFrame();
            Assert.Equal("Forte Formula Wheel connected", Find<Text>("Canvas/Dialogs/Notification(Clone)/Box/Text").text);
            // After the first notification is removed, two frames must bring no second one.
            Object.Destroy(Host.FindPath("Canvas/Dialogs/Notification(Clone)"));
            Host.RunFrames(2);
            Assert.Null(Host.FindPath("Canvas/Dialogs/Notification(Clone)"));

            Host.Execute("click Canvas/LeftPanel/SteeringWheel");
            Assert.True(Host.FindPath("Canvas/ContentPanel/SteeringWheel").activeSelf);

            HidStack.Unplug("wheel");
            Assert.True(Host.RunUntil(() => !button.interactable, 5f));
            Assert.False(Host.FindPath("Canvas/ContentPanel/SteeringWheel").activeSelf);
            // Closing the wheel's panel brings the home video back.
            Assert.True(Find<VideoPlayer>("Canvas/HomeVideo").isPlaying);
        }
        finally
        {
            // Also runs after the unplug above, so the call must be harmless on a wheel already
            // gone.
            HidStack.Unplug("wheel");
        }
    }

    [Fact]
    public void ADevelopmentBuildLightsTheDeveloperAndDebugButtonsWhichOpenTheirPanels()
    {
        // A static flag read at start; it is reset in finally so later tests start outside a
        // development build.
        Host.DevelopmentBuild = true;
        try
        {
            AppStart.StartApp();
            foreach (string name in new[] { "DevPlayground", "Debug" })
            {
                Assert.True(Find<Button>("Canvas/LeftPanel/" + name).interactable, name);
                Host.Execute("click Canvas/LeftPanel/" + name);
                Assert.True(Host.FindPath("Canvas/ContentPanel/" + name).activeSelf, name);
            }
            Assert.True(Host.FindPath("Canvas/ContentPanel/Debug/Pages/Debug/ShowHide").activeInHierarchy);
            foreach (string name in new[] { "Pedals", "Wheelbase", "SteeringWheel" })
                Assert.False(Find<Button>("Canvas/LeftPanel/" + name).interactable, name);
        }
        finally
        {
            Host.DevelopmentBuild = false;
        }
    }
}
