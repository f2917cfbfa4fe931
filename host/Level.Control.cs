// The player's controls in the Meadow: the town sign (its ability names the town) and a toy.
using Assets.Scripts.Components.Tuning;
using UnityEngine;

namespace Catizens.Host
{
    public static partial class Level
    {
        static partial void BuildControl(GameObject services, LevelSpecificTuning tuning)
        {
            Place(Content.TownSign, new Vector3(-8f, 0f, -9f));
            Place(Content.Toy, new Vector3(-6f, 0f, -6f));
        }
    }
}
