/*
 * Variant of the parented-object entry interaction whose only change is the posture it creates: a
 * LyingInCoffinPosture built from the same definition, actor, target, containment slot and reserve
 * flag, with routing, mirroring and animation handling inherited.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Postures;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class GetInCoffin : GetInParentedObject
    {
        protected override Interaction CreateInteractionInstance()
        {
            return new GetInCoffinInteraction();
        }

        private class GetInCoffinInteraction : GetInParentedObjectInteraction
        {
            protected override ParentedToObjectPosture CreatePosture(ObjectLinkedPostureAssetDefinition postureAssetDefinition, SlotComponent.SlotName containmentSlot)
            {
                return new LyingInCoffinPosture(mPostureDef, Actor, Target, containmentSlot, Definition.UseReserve);
            }

        }
    }

}
