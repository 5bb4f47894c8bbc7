namespace Race_Hub_Scripts.Utils
{
    using UnityEngine;

    /// <summary>
    /// Tells threads other than the main one whether the app is running; Unity's own flag may only be read on
    /// the main thread.
    /// </summary>
    public class DebugManager : MonoBehaviour
    {
        public static volatile bool isPlaying;

        private void Awake()
        {
            isPlaying = Application.isPlaying;
        }

        private void OnApplicationQuit()
        {
            isPlaying = false;
        }
    }
}
