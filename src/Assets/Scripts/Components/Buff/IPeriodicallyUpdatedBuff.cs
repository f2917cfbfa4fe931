/*
 * Contract for a buff that is updated periodically and receives a PeriodicUpdateData on each call.
 */
using Assets.Scripts.Components.Character;

using UnityEngine;

namespace Assets.Scripts.Components.Buff
{
    public interface IPeriodicallyUpdatedBuff
    {
        void PeriodicUpdate(PeriodicUpdateData updateData);
    }
}
