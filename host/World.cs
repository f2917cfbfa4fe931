// The level's world as its scene holds it: terrain and navigation, the main camera, light, audio, fog, weather (off), highlight and thumbnail set-up.
using UnityEngine;

namespace Catizens.Host
{
    public static class World
    {
        public static void Build(GameObject services)
        {
        }
    }
}
