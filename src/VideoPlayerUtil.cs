using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// The background video of the home screen.
/// </summary>
public class VideoPlayerUtil : MonoBehaviour
{
    [SerializeField] private VideoPlayer videoPlayer;
    [SerializeField] private GameObject videoObject;

    private static VideoPlayerUtil _instance;
    public static VideoPlayerUtil instance { get { return _instance; } }

    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
    }

    public void VideoPlay()
    {
        videoObject.SetActive(true);
        videoPlayer.Play();
    }

    /// <summary>
    /// hideVideo also hides the video, as when a content panel covers it; losing focus only pauses it.
    /// </summary>
    public void VideoPause(bool hideVideo)
    {
        videoPlayer.Pause();
        if (hideVideo)
        {
            videoObject.SetActive(false);
        }
    }
}
