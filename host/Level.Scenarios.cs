// The story scenarios' part of a level scene (J45): the premade the witch becomes when she rises undead.
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using UnityEngine;

namespace Catizens.Host
{
    public static partial class Level
    {
        static partial void BuildScenarios(GameObject services, LevelSpecificTuning tuning)
        {
            Content.SetUpScenarios(services.GetComponent<CharacterManager>());
        }
    }
}
