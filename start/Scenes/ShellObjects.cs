// The main scene's shell: left panel, content panels, dialogs, drop-downs, colours, overlay, focus and 3D camera.
// The parts are built in start/Scenes/Shell/.
using System.Collections.Generic;
using RaceHub.Start.Scenes.Shell;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace RaceHub.Start.Scenes
{
    public static class ShellObjects
    {
        // Returns the content panels by type, for the areas' builders to fill their pages.
        public static Dictionary<ContentPanelType, ContentPanel> Build()
        {
            DropDownMenu.CreateItemPrefab();

            var canvasObject = new GameObject("Canvas");
            Canvas canvas = canvasObject.AddComponent<Canvas>();
            Transform root = canvasObject.transform;

            GameObject background = Ui.Object("Background", root);
            Image backgroundImage = background.AddComponent<Image>();
            background.AddComponent<BackgroundWithBorders>().colorObject = Ui.Colors(new[] { Ui.ColorImage(backgroundImage, ColorStyleNames.BACKGROUND) });

            // Before the content panels: ContentPanelHandler's Awake starts the video.
            GameObject home = Ui.Object("HomeVideo", root);
            VideoPlayer video = home.AddComponent<VideoPlayer>();
            GameObject screen = Ui.Object("Screen", home);
            Ui.Image(screen, ColorStyleNames.BACKGROUNDSECONDARY);
            home.AddComponent<VideoPlayerUtil>().Set("videoPlayer", video).Set("videoObject", screen);

            LeftPanelHandler leftPanel = LeftPanel.Build(root);
            // The content panels by type: root, sub-menu tabs and pages.
            var panels = new Dictionary<ContentPanelType, ContentPanel>();
            ContentPanelHandler contentPanelHandler = ContentPanels.Build(root, panels);
            Overlay.ToolTip(root);
            GameObject dialogs = Dialogs.Build(root).gameObject;
            LeftPanel.Wire(leftPanel, contentPanelHandler, dialogs);

            Text version = Ui.Text(leftPanel.transform, "Version", "", ColorStyleNames.TEXTSUBTLE);
            var swVersion = version.gameObject.AddComponent<GetSWVersion>();
            swVersion.versionLabel = version;
            swVersion.versionType = SWVersionType.RELEASE;

            BuildDebugPage(panels[ContentPanelType.DEBUG].Pages["Debug"]);
            DropDownMenu.Build(panels[ContentPanelType.DEVPLAYGROUND].Pages["Tests"].transform, "DropDownDemo", "Drop-down demo", 10)
                .testDropDown = true;

            Overlay.InputLocker(root);
            GameObject fade = Overlay.InactiveFade(root);

            // The 3D product view: cameras off until a subscriber or Render1Frame turns them on; layers on at Start.
            var rtt = new GameObject("RTT3D").AddComponent<RTT3DCameraUtil>();
            rtt.RTT3DCamera = Ui.Object("Camera", rtt.gameObject, false);
            rtt.RTT3DCameraEffects = Ui.Object("CameraEffects", rtt.gameObject, false);
            GameObject layers = Ui.Object("Layers", rtt.gameObject, false);
            rtt.RTT3DLayers = new[] { layers };

            var graphics = new GameObject("Graphics");
            var optimization = graphics.AddComponent<GraphicsOptimization>();
            optimization.fpsTargetScript = graphics.AddComponent<FPSTarget>();
            optimization.objectsToDisable = new[] { layers };
            optimization.videoPlayer = video;
            optimization.inactiveFade = fade;
            optimization.mainCanvas = canvas;
            return panels;
        }

        static void BuildDebugPage(GameObject page)
        {
            var debug = page.AddComponent<DebugHandler>();
            debug.debugPanel = Ui.Object("Texts", page);
            debug.debugText = new[]
            {
                Ui.Text(debug.debugPanel.transform, "Column1", ""),
                Ui.Text(debug.debugPanel.transform, "Column2", ""),
            };
            Ui.Button(page.transform, "ShowHide", "Show/hide", ColorStyleNames.SECONDARY, debug.ToggleDebugPanel);
        }
    }
}
