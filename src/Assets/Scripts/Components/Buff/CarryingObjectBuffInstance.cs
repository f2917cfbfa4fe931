/*
 * Shows the buff only while the actor carries a stacked gatherable that WillBeOverburdened reports
 * as overburdening it.
 */
using UnityEngine;
using Assets.Scripts.Components.Character;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.Components.Postures;

namespace Assets.Scripts.Components.Buff
{
[PersistedClass]
public class CarryingObjectBuffInstance : VariablyVisibleBuffInstance
{
	override protected bool ShouldBeVisible(PeriodicUpdateData updateData)
	{
        GameObject actor = mActorRef.Get();
        if (actor == null)
        {
            return false;
        }

        // A buff with no carried object is logged as a warning and hidden.
        GameObject carryingObject = CarryPosture.GetCarriedObject(actor);
        if (carryingObject == null)
        {
            Debug.LogWarning("Character " + actor + " has carrying object buff but no carried object?");
            return false;
        }

        // Carried objects without a StackedGatherableComponent never show the buff.
        StackedGatherableComponent gatherable = carryingObject.GetComponent<StackedGatherableComponent>();
        if (gatherable == null)
        {
            return false;
        }

        return gatherable.WillBeOverburdened(actor, 0);
    }
}

}
