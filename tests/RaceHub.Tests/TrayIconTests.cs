using System;
using System.IO;
using System.Reflection;
using Xunit;

// The tray icon through NotifyIconWrapper and the Windows Forms NotifyIcon (needs a display: the
// tests run under xvfb-run). The shipped icon is a blank placeholder.
public class TrayIconTests
{
    static object Field(Type type, object target, string name)
        => type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).GetValue(target);

    static object Property(object target, string name) => target.GetType().GetProperty(name).GetValue(target);

    [Fact]
    public void TheTrayIconShowsTheShippedIconAndTooltipAndRunsEachClickActionOnce()
    {
        NotifyIconWrapper.SetNotifyIconIcon(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TrayIcon.ico"));
        int clicks = 0;
        Action onClick = () => clicks++;
        NotifyIconWrapper.AddNotifyClickEventAction(onClick);
        NotifyIconWrapper.AddNotifyClickEventAction(onClick);
        NotifyIconWrapper.SetNotifyIconTooltip("Race Hub");
        NotifyIconWrapper.SetNotifyIconVisible(true);

        // The Windows Forms tray icon under the wrapper.
        object forms = Field(typeof(NotifyIconWrapper), null, "notifyIcon");
        Assert.Equal(1, ((System.Drawing.Icon)Property(forms, "Icon")).Width);
        Assert.Equal("Race Hub", Property(forms, "Text"));
        Assert.True((bool)Property(forms, "Visible"));

        // What a click on the tray icon raises.
        forms.GetType().GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(forms, new object[] { EventArgs.Empty });
        Assert.Equal(1, clicks);

        NotifyIconWrapper.SetNotifyIconVisible(false);
        Assert.False((bool)Property(forms, "Visible"));
        NotifyIconWrapper.DisposeNotifyIcon();
    }
}
