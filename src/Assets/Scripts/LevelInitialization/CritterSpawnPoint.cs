/*
 * Spawn marker for critters. It always builds a fresh description from DescriptionCatalog with no
 * profession, no flags and an unknown faction, then instantiates it at the given position. Unlike
 * CharacterSpawnPoint, it never checks for an existing description linked to the premade id.
 */
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;
using Assets.Scripts.Components;
using Assets.Scripts.Components.CharacterDescription;
using static Assets.Scripts.Service.FactionManager;

namespace Assets.Scripts.LevelInitialization
{
    public class CritterSpawnPoint : BaseSpawnPoint, ILevelLoadedListener, IPersistable
    {
        public enum CritterPremadeId
        {
            None = -1,              // no premadeId
            ChooseRandomValid,      // chooses a now unused premade id
            Crow = 1750590349,      // "Cawww"
        }

        public CritterPremadeId PremadeId;

        public override int GetPremadeId()
        {
            if (PremadeId != CritterPremadeId.None)
            {
                return (int)PremadeId;
            }
            else
            {
                // None maps to 0, the same value as ChooseRandomValid.
                return 0;
            }
        }

        public override GameObject Spawn(int premadeId, Vector3 position, Quaternion rotation)
        {
            var gameObject = DescriptionCatalog.CreateNewObject(null, position, rotation, false, true);
            CharacterDescriptionComponent charDesc = gameObject.GetComponent<CharacterDescriptionComponent>();
            charDesc.OnCreate(premadeId, null, SimpleCharacterDescription.CharacterFlags.NONE, FactionType.UNKNOWN);

            return charDesc.InstantiateCharacter(position, rotation);
        }
    }
}
