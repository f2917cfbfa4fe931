// Help and tools in the level scene: the cheats the ground offers (Ctrl + right click with cheats on).
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using UnityEngine;

namespace Catizens.Host
{
    public static partial class Level
    {
        static partial void BuildHelp(GameObject services, LevelSpecificTuning tuning)
        {
            services.GetComponent<TerrainService>().TerrainComp.DebugInteractions = Content.TerrainDebugInteractions;
        }
    }
}
