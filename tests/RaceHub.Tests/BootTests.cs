using RaceHub.Start;
using RaceHub.Start.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

public class BootTests
{
    [Fact]
    public void BootSizesTheWindowAndLoadsTheMainSceneOneFrameAfterItsFirstUpdate()
    {
        // One frame per stage. After the first frame the window is not yet sized. After the second
        // it is 1280×720 and windowed. After the third the main scene has replaced the boot UI.
        Host.Reset();
        Program.RegisterScenes();
        Host.LoadScene(BootScene.Name);

        Host.RunFrame();
        Assert.NotEqual(1280, Screen.width);
        Assert.Equal(BootScene.Name, SceneManager.GetActiveScene().name);

        Host.RunFrame();
        Assert.Equal(1280, Screen.width);
        Assert.Equal(720, Screen.height);
        Assert.False(Screen.fullScreen);

        Host.RunFrame();
        Assert.Equal(MainScene.Name, SceneManager.GetActiveScene().name);
        Assert.Null(Host.FindPath("BootUpUI"));
    }
}
