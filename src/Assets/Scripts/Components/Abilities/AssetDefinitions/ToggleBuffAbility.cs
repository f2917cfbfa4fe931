/*
 * Adds a buff to characters that have a BuffComponent; the ability cannot be used unless the user
 * has one.
 */
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
    [CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Sylador/Ability/Toggle Buff", order = 1)]
    public class ToggleBuffAbility : AbilityAssetDefinition
    {
        public BuffAssetDefinition BuffToAdd;
        public override bool CanBeUsed(GameObject user)
        {
            if (user.GetComponent<BuffComponent>() == null)
                return false;
            return true;
        }

        public override bool FinalizeUse(GameObject user)
        {
            // In group mode the buff goes to each character in the interaction queue that has a
            // BuffComponent, and the result is true even if none had one. Otherwise only the user
            // is buffed, and a missing component returns false.
            if(AvailableInGroup)
            {	
                foreach(var character in Services.CharacterManager.GetInteractionQueueCharacters())
                {
                    var buff = character.GetComponent<BuffComponent>();
                    if (buff != null)
                    {
                        buff.AddBuff(BuffToAdd);
                    }
                }
                return true;
            }
            BuffComponent buffComponent = user.GetComponent<BuffComponent>();
            if (buffComponent != null)
            {
                buffComponent.AddBuff(BuffToAdd);
                return true;
            }
            return false;
        }
    }
}
