using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.Video;
using Xunit;

// What covers the panels and what the window does in the background: the input locker driven from worker threads,
// the low-impact mode while the window has no focus, and the shared 3D camera.
public class OverlayTests
{
    [Fact]
    public void AWorkerThreadShowsUpdatesAndHidesTheInputLockerThroughTheAsyncCalls()
    {
        AppStart.StartApp();
        GameObject overlay = Host.FindPath("Canvas/InputLocker/Overlay");
        // The Async calls are made off the main thread; they are only queued and show after the
        // next frame.
        Task.Run(() =>
        {
            InputLockerManager.EnableInputLockerAsync();
            InputLockerManager.SetLoadingBarEnableAsync(true);
            InputLockerManager.SetLoadingBarValueNormalizedAsync(0.25f);
            InputLockerManager.SetMessageTextStringAsync("Updating pedals");
        }).Wait();
        Host.RunFrame();

        Assert.True(overlay.activeSelf);
        Assert.True(Host.FindPath("Canvas/InputLocker/Overlay/LoadingBar").activeSelf);
        Assert.Equal(0.25f, Host.FindPath("Canvas/InputLocker/Overlay/LoadingBar/Fill").transform.localScale.x);
        Assert.Contains("text \"Updating pedals\"", Host.Execute("tree Canvas/InputLocker/Overlay/Message"));

        // The non-async call from a worker is refused with a logged error and leaves the spinner
        // as it was.
        string log = AppStart.Logged(() => Task.Run(() => InputLockerManager.SetSpinnerEnable(false)).Wait());
        Assert.Contains("only be called from the main thread", log);
        Assert.Contains("SetSpinnerEnable", log);
        Assert.True(Host.FindPath("Canvas/InputLocker/Overlay/Spinner").activeSelf);

        Task.Run(() => InputLockerManager.DisableInputLockerAsync()).Wait();
        Host.RunFrame();
        Assert.False(overlay.activeSelf);
        Assert.False(Host.FindPath("Canvas/InputLocker/Overlay/LoadingBar").activeSelf);
    }

    [Fact]
    public void LosingFocusDropsToFiveFramesHidesTheThreeDLayersAndShowsTheFadeUntilFocusReturns()
    {
        AppStart.StartApp();
        // 60 fps with focus, 5 without.
        Assert.Equal(60, Application.targetFrameRate);

        Host.Execute("focus false");
        Assert.Equal(5, Application.targetFrameRate);
        Assert.True(Host.FindPath("Canvas/InactiveFade").activeSelf);
        Assert.False(Host.FindPath("RTT3D/Layers").activeSelf);
        Assert.False(Host.FindPath("Canvas/HomeVideo").GetComponent<VideoPlayer>().isPlaying);

        Host.Execute("focus true");
        Assert.Equal(60, Application.targetFrameRate);
        Assert.False(Host.FindPath("Canvas/InactiveFade").activeSelf);
        Assert.True(Host.FindPath("RTT3D/Layers").activeSelf);
        Assert.True(Host.FindPath("Canvas/HomeVideo").GetComponent<VideoPlayer>().isPlaying);
    }

    [Fact]
    public void TheThreeDCameraStaysOnWhileItHasSubscribersAndRendersOneFrameOnRequest()
    {
        AppStart.StartApp();
        GameObject camera = Host.FindPath("RTT3D/Camera");
        Assert.False(camera.activeSelf);

        // Ids act as subscribers: the camera stays on until the last id is released.
        RTT3DCameraUtil.EnableRTT3DCamera(1);
        RTT3DCameraUtil.EnableRTT3DCamera(2);
        RTT3DCameraUtil.DisableRTT3DCamera(1);
        Assert.True(camera.activeSelf);
        RTT3DCameraUtil.DisableRTT3DCamera(2);
        Assert.False(camera.activeSelf);

        // A one-frame render turns the camera on. It goes off again on the second frame after.
        RTT3DCameraUtil.instance.HandleRender1Frame();
        Assert.True(camera.activeSelf);
        Assert.True(Host.FindPath("RTT3D/CameraEffects").activeSelf);
        Host.RunFrame();
        Assert.True(camera.activeSelf);
        Host.RunFrame();
        Assert.False(camera.activeSelf);
    }
}
