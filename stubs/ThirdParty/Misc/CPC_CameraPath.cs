// Stand-in for CPC_CameraPath (Camera Path Creator asset): playing a path is kept as plain state; the camera is not moved.
using UnityEngine;

public class CPC_CameraPath : MonoBehaviour
{
    public float playOnAwakeTime = 10f;

    private bool mPlaying;
    private float mDuration;

    public void PlayPath(float time)
    {
        mPlaying = true;
        mDuration = time;
    }
}
