/*
 * Coffin-bound variant of ParentedToObjectPosture that adds the IPreventAggroPosture marker. It
 * passes every constructor argument, including the bed object and containment slot, straight to
 * the base; refType defaults to RESERVED_SINGLE.
 */
using Assets.Scripts.Components.Combat;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components.Postures
{
    [PersistedClass]
    public class LyingInCoffinPosture : ParentedToObjectPosture, IPreventAggroPosture
    {
        public LyingInCoffinPosture(ObjectLinkedPostureAssetDefinition tuning, 
                              GameObject actor,
                              GameObject bed, 
                              SlotComponent.SlotName containmentSlot,
                              ReferenceListComponent.ReferenceType refType = ReferenceListComponent.ReferenceType.RESERVED_SINGLE) : base(tuning, actor, bed, containmentSlot, refType)
        {
        }
    }
}
