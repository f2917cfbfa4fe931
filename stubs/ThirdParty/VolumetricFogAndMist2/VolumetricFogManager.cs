// Stand-in for VolumetricFogAndMist2.VolumetricFogManager: holds the light the fog is lit by as plain state.
using UnityEngine;

namespace VolumetricFogAndMist2
{
    public class VolumetricFogManager : MonoBehaviour
    {
        public Light sun;
    }
}
