/*
 * Contract for reporting how much cooldown remains for a given user object, as a percentage.
 */
using UnityEngine;

namespace Assets.Scripts.Components.Abilities
{
    public interface IHasCooldown
    {
        float GetPercentCooldownRemaining(GameObject user);
    }
}
