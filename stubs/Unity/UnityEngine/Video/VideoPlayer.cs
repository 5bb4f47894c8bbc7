// Part of the engine stand-in (stubs/Unity): VideoPlayer. No video is decoded: the player only keeps whether it plays.
namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour, StandIn.IDescribe
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        public void Pause() => isPlaying = false;

        public string Describe() => isPlaying ? "video playing" : "video paused";
    }
}
