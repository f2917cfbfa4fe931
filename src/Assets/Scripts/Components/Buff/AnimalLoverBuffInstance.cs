/*
 * Shows the buff only while at least one nearby friendly character carries the ANIMAL flag; the
 * search stops at the first match.
 */
using UnityEngine;
using Assets.Scripts.Components.Character;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.Components.Interactions;

namespace Assets.Scripts.Components.Buff
{
    [PersistedClass]
    public class AnimalLoverBuffInstance : VariablyVisibleBuffInstance
    {
        override protected bool ShouldBeVisible(PeriodicUpdateData updateData)
        {
            GameObject actor = Actor;
            bool hasAnimalFriend = false;
            foreach(var friend in updateData.GetFriendlyCharactersNearby())
            {
                // Null entries in the friend list are skipped.
                if (friend != null && friend.HasFlag(SimpleCharacterDescription.CharacterFlags.ANIMAL) == true)
                {
                    hasAnimalFriend = true;
                    break;
                }
            }
            if (hasAnimalFriend == false)
            {
                return false;
            }

            return true;
        }
    }
}
