/*
 * Holds an actor in a cage slot by reusing ParentedToObjectPosture with RESERVE_MULTIPLE, so
 * several actors can share one cage. On each periodic update it takes the actor out of combat. It
 * also queues a stored interaction against the cage whenever that interaction is not the actor's
 * current visible one. Socials and autonomy are reported as disallowed.
 */
using Assets.Scripts.Components.Combat;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using System;
using UnityEngine;
using Assets.Scripts.Components.Character;

namespace Assets.Scripts.Components.Postures
{
    // Due to story changes, this essentially is now an object-linked posture with no interactions pushed.  
    // It is still being deferentiated as a separate posture to allow flexibility with object-specific behaviors.
    [PersistedClass]
    public class SittingInCagePosture : ParentedToObjectPosture, IPreventAggroPosture
    {
        /// <summary>
        /// Kept as a TuningDefinitionRef and resolved into an InteractionAssetDefinition on each
        /// update.
        /// </summary>
        TuningDefinitionRef mContinuouslyPushedInteractionDef = null;
        Interaction.InteractionPriority mContinuouslyPushedPrority = Interaction.InteractionPriority.NONE;

        public SittingInCagePosture(ObjectLinkedPostureAssetDefinition tuning,
                              GameObject actor,
                              GameObject cage,
                              SlotComponent.SlotName containmentSlot,
                              InteractionAssetDefinition pushedInteraction,
                              Interaction.InteractionPriority priority) :
                              base(tuning, actor, cage, containmentSlot, ReferenceListComponent.ReferenceType.RESERVE_MULTIPLE)
        {
            mContinuouslyPushedInteractionDef = new TuningDefinitionRef(pushedInteraction);
            mContinuouslyPushedPrority = priority;
        }

        public override void PeriodicUpdate(PeriodicUpdateData updateData)
        {
            // The base update runs first, so the tuned motive changes are applied before the
            // combat and queue checks.
            base.PeriodicUpdate(updateData);

            GameObject actor = mActorRef.Get();
            GameObject cage = mLinkedObjectRef.Get();

            // This is checked on every update, so an actor pulled into combat while caged is taken
            // out of it again at the next update.
            if(Services.Combat.IsInCombat(actor))
            {
                Services.Combat.RemoveFromCombat(actor);
            }

            if (mContinuouslyPushedInteractionDef != null && actor != null && cage != null)
            {
                InteractionAssetDefinition interactionDef = mContinuouslyPushedInteractionDef.GetTuning<InteractionAssetDefinition>();

                InteractionQueueComponent queueComp = actor.GetComponent<InteractionQueueComponent>();

                // A new copy is queued only when nothing is visible or a different definition is
                // showing. Once the pushed interaction ends or is replaced, it is queued again at
                // the next update.
                if (queueComp.CurrentVisibleInteraction == null || !interactionDef.Equals(queueComp.CurrentVisibleInteraction.Definition))
                {
                    interactionDef.Queue(new InteractionData(actor, cage, mContinuouslyPushedPrority), true);

                }
            }
        }

        public override bool AllowSocials => false;

        public override bool AllowAutonomy => false;
    }
}
