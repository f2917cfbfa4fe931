// Part of the UnityEngine stand-in: what a host program uses to drive the presentation stand-ins that never act by themselves (video events).
using UnityEngine.Video;

namespace UnityEngine.Headless
{
    public static class Media
    {
        // The video's length, as its clip would give it.
        public static void SetVideoClip(VideoPlayer player, ulong frameCount, float frameRate)
        {
            player?.SetClip(frameCount, frameRate);
        }

        public static void VideoStarted(VideoPlayer player)
        {
            player?.RaiseStarted();
        }

        public static void VideoPrepared(VideoPlayer player)
        {
            player?.RaisePrepareCompleted();
        }

        // A decoded frame (frameReady fires only where sendFrameReadyEvents is on, as in Unity).
        public static void VideoFrame(VideoPlayer player, long frameIdx)
        {
            player?.RaiseFrameReady(frameIdx);
        }

        // The end of the video: raises loopPointReached.
        public static void VideoFinished(VideoPlayer player)
        {
            player?.RaiseLoopPointReached();
        }

        public static void VideoError(VideoPlayer player, string message)
        {
            player?.RaiseError(message);
        }

        // A text asset made from raw file bytes (new TextAsset(string) covers text files).
        public static TextAsset BinaryTextAsset(byte[] bytes)
        {
            return new TextAsset(bytes);
        }
    }
}
