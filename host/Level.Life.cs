// Life's scene objects in the Meadow: a campfire and a hay pile to sleep at.
using Assets.Scripts.Components.Tuning;
using UnityEngine;

namespace Catizens.Host
{
    public static partial class Level
    {
        static partial void BuildLife(GameObject services, LevelSpecificTuning tuning)
        {
            Place(Content.Campfire, new Vector3(-12f, 0f, -6f));
            Place(Content.HayPile, new Vector3(12f, 0f, -6f));
        }
    }
}
