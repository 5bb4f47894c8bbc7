/*
 * Keeps the render-to-texture 3D camera and its effects object active while any subscriber needs
 * them, tracking subscribers by instance ID in a static list, and can briefly switch them on to
 * render a single frame when no one subscribes. The inspector references are copied to static
 * fields in Start, so the static methods need an instance to have started first. Awake keeps the
 * first instance as the singleton and destroys the game object of any later one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RTT3DCameraUtil : MonoBehaviour
{
    public GameObject RTT3DCamera;
    public GameObject RTT3DCameraEffects;
    /// <summary>
    /// Static copies of the inspector references, used by the static methods, which have no
    /// instance to read from.
    /// </summary>
    private static GameObject RTT3DCameraStatic;
    private static GameObject RTT3DCameraEffectsStatic;

    public GameObject[] RTT3DLayers;

    /// <summary>
    /// Singleton instance
    /// </summary>
    private static RTT3DCameraUtil _instance;

    /// <summary>
    /// The singleton instance
    /// </summary>
    public static RTT3DCameraUtil instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Holds each subscriber ID at most once; the cameras stay active while it is not empty.
    /// </summary>
    private static List<int> subscribers = new List<int>();

    /// <summary>
    /// Together with _timeRenderCorotineStarted, stops overlapping Render1Frame runs.
    /// </summary>
    private static bool _alreadyRenderingAFrame = false;
    private static float _timeRenderCorotineStarted;

    private void Start()
    {
        RTT3DCameraStatic = RTT3DCamera;
        RTT3DCameraEffectsStatic = RTT3DCameraEffects;
        EnableRTTRenderLayers();
    }

    private void Awake()
    {
        SingletonInstanceCheck();
    }

    private void SingletonInstanceCheck()
    {
        // Destroys object if instance already is set
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            _instance = this;
        }
    }

    public static void EnableRTT3DCamera(int subscriberInstanceID)
    {
        // A repeated ID is ignored, so a single DisableRTT3DCamera call is enough to undo it.
        if(!subscribers.Contains(subscriberInstanceID))
        {
            if(RTT3DCameraStatic.activeSelf == false)
            {
                RTT3DCameraStatic.SetActive(true);
            }
            if(RTT3DCameraEffectsStatic.activeSelf == false)
            {
                RTT3DCameraEffectsStatic.SetActive(true);
            }
            subscribers.Add(subscriberInstanceID);
        }
    }

    public static void DisableRTT3DCamera(int subscriberInstanceID)
    {
        // Unknown IDs are ignored, and the cameras are switched off only when the last subscriber
        // leaves.
        if(subscribers.Contains(subscriberInstanceID))
        {
            subscribers.Remove(subscriberInstanceID);
            subscribers.TrimExcess();
            if(RTT3DCameraStatic.activeSelf == true && subscribers.Count == 0)
            {
                RTT3DCameraStatic.SetActive(false);
            }
            if(RTT3DCameraEffectsStatic.activeSelf == true && subscribers.Count == 0)
            {
                RTT3DCameraEffectsStatic.SetActive(false);
            }
        }
    }

    public static IEnumerator Render1Frame()
    {
        // Example: a run started at time 5.00 makes a call at 5.05 return at once, while a call at
        // 5.12 proceeds even if the flag is still set, so a run that never cleared it cannot block
        // later ones for good.
        if(_alreadyRenderingAFrame == false || (Time.time - _timeRenderCorotineStarted) > 0.1f)
        {
            _alreadyRenderingAFrame = true;
            _timeRenderCorotineStarted = Time.time;
        }
        else
        {
            yield break;
        }

        // With subscribers present the cameras are already active, so only the flag is reset.
        if (subscribers.Count == 0)
        {
            RTT3DCameraStatic.SetActive(true);
            RTT3DCameraEffectsStatic.SetActive(true);

            // Two end-of-frame waits keep the cameras active for at least one complete rendered
            // frame.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            // Checked again because a subscriber may have enabled the cameras during the wait, and
            // switching them off would cut it off.
            if (subscribers.Count == 0)
            {
                RTT3DCameraStatic.SetActive(false);
                RTT3DCameraEffectsStatic.SetActive(false);
            }
        }

        _alreadyRenderingAFrame = false;
    }

    /// <summary>
    /// Lets a caller that is not a MonoBehaviour run the static coroutine on this instance.
    /// </summary>
    public void HandleRender1Frame()
    {
        StartCoroutine(Render1Frame());
    }

    public void EnableRTTRenderLayers()
    {
        foreach (GameObject g in RTT3DLayers)
        {
            g.SetActive(true);
        }
    }
}
