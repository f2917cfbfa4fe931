/*
 * Keeps the buff on past each expiry. Every timer firing while the actor is routing records the
 * position and queues the definition's interaction, and then a new random-length timer is armed.
 */
using Assets.Scripts.Components.Tuning; using Assets.Scripts.Service.Persistence;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Components.Buff
{

[PersistedClass]
public class ClumsyBuffInstance : BuffInstance
{
    private List<Vector3> mTripLocations = new List<Vector3>();

    public List<Vector3> TripLocations { get { return mTripLocations; } }

    private const int kMaxTripLocationsTracked = 10;

    protected override bool ShouldRemoveFromTimerExpired()
    {
        BuffAssetDefinition def = Definition;
        if (def.InteractionPushed != null)
        {
            GameObject actor = Actor;
            RoutingComponent routing = actor.GetComponent<RoutingComponent>();
            if (routing.IsRouting == true)
            {
                mTripLocations.Add(actor.transform.position);
                // Only the latest 10 positions are kept; the oldest are dropped first.
                while (mTripLocations.Count > kMaxTripLocationsTracked)
                {
                    mTripLocations.RemoveAt(0);
                }

                if (def.InteractionPushed != null)
                {
                    def.InteractionPushed.Queue(new Assets.Scripts.Interactions.InteractionData(actor, actor, def.InteractionPushPriority), true);
                }
            }
        }

        // OnTimerExpired cleared the handle before calling this, so re-arming here adds a fresh
        // alarm. Returning false keeps the buff.
        UpdateExpireTimer(Assets.Scripts.Service.Services.AlarmService.LastUpdateTimeTicks + GetExpireTimeInMilliseconds());
        return false;
    }

    protected override long GetExpireTimeInMilliseconds()
    {
        // Picks a random duration from one to two times the tuned hours: 2 hours gives 7,200,000
        // to 14,400,000.
        float hoursMin = Definition.ExpireTimeInHours;
        return (long)(UnityEngine.Random.Range(hoursMin, hoursMin * 2) * 3600000f);
    }
}

}
