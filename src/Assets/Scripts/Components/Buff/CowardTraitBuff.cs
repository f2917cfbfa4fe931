/*
 * On each periodic update, a character that can't perform the Fight activity gets the definition's
 * interaction queued against the first nearby hostile.
 */
using UnityEngine;
using Assets.Scripts.Components.Character;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Service.Persistence;

namespace Assets.Scripts.Components.Buff
{
[PersistedClass]
public class CowardTraitBuffInstance : BuffInstance, IPeriodicallyUpdatedBuff
{
    public void PeriodicUpdate(PeriodicUpdateData updateData)
    {
        GameObject actor = Actor;

        // Characters able to fight are left alone.
        if (Utils.CanPerformActivity(actor, ProfessionActivity.Fight) == false)
        {
            var hostiles = updateData.GetHostilesNearby();
            if (hostiles.Count > 0)
            {
                GameObject hostile = hostiles[0].gameObject;
                BuffAssetDefinition def = Definition;
                def.InteractionPushed.Queue(new Assets.Scripts.Interactions.InteractionData(actor, hostile, def.InteractionPushPriority), true);
            }
        }
    }
}

}
