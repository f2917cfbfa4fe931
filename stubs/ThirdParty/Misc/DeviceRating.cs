// Stand-in for eageramoeba.DeviceRating.DeviceRating (Device Rating asset): no hardware is rated here, so its debug info is empty.
using UnityEngine;

namespace eageramoeba.DeviceRating
{
    public class DeviceRating : MonoBehaviour
    {
        public string GetDebugInfo()
        {
            return string.Empty;
        }
    }
}
