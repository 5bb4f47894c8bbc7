/*
 * Lowers the application's load while the window lacks focus by capping the frame rate through
 * FPSTarget, hiding the listed objects, pausing the video and showing a fade overlay; regaining
 * focus reverses each of these steps. On start it also drops this component's subscription to the
 * render-to-texture 3D camera once the first frame has ended.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Video;

public class GraphicsOptimization : MonoBehaviour
{
    public FPSTarget fpsTargetScript;
    public GameObject[] objectsToDisable;
    public VideoPlayer videoPlayer;

    public bool enableInEditor = true;

    public GameObject inactiveFade;

    public Canvas mainCanvas;

    private void Start()
    {
        StartCoroutine(Initial3DCameraDisableCheckThread());
        inactiveFade.SetActive(false);
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        // Disabled in the editor unless enableInEditor is set, and FPSTarget applies its own
        // editor check on top of this one.
        if (!Application.isEditor || enableInEditor)
        {
            if (hasFocus)
            {
                fpsTargetScript.UpdateGraphicsMode(GraphicsMode.normal);
                EnableObjects();
                VideoPlayerUtil.instance.VideoPlay();
                inactiveFade.SetActive(false);
            }
            else
            {
                fpsTargetScript.UpdateGraphicsMode(GraphicsMode.lowImpact);
                DisableObjects();
                VideoPlayerUtil.instance.VideoPause(false);
                inactiveFade.SetActive(true);
            }
        }
    }

    void EnableObjects()
    {
        foreach (GameObject g in objectsToDisable)
        {
            g.SetActive(true);
        }
    }
    void DisableObjects()
    {
        foreach (GameObject g in objectsToDisable)
        {
            g.SetActive(false);
        }
    }
    private IEnumerator Initial3DCameraDisableCheckThread()
    {
        // Waiting to the end of the frame lets every Start of that frame run first, including
        // RTT3DCameraUtil.Start, which fills the static camera references.
        yield return new WaitForEndOfFrame();

        // Uses this component's instance ID as the subscriber key; the cameras are turned off only
        // if that ID was subscribed and was the last one, otherwise nothing changes.
        RTT3DCameraUtil.DisableRTT3DCamera(GetInstanceID());
    }

    private IEnumerator SetCanvasRenderingState(bool state)
    {
        yield return new WaitForEndOfFrame();
        mainCanvas.enabled = state;
    }
}
