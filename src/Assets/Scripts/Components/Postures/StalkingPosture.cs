/*
 * Gives an actor a stalking posture. On enter it adds the definition's display buff and swaps the
 * actor's shaders through that definition, and on exit it removes both. Enter and exit check the
 * same BuffToDisplay condition, so shaders are restored only when they were replaced. The posture
 * also reports the Stalk walk style, builds the interaction back to standing, and lets the actor's
 * profession decide whether hand equipment is shown.
 */
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components.Postures
{
    using Interactions = Assets.Scripts.Interactions;
    [PersistedClass]
    public class StalkingPosture : Posture, Assets.Scripts.Components.Combat.IPreventAggroPosture
    {
        public StalkingPosture(PostureAssetDefinition def, GameObject actor) : base(def, actor)
        { }

        override protected void OnEnter()
        {
            StalkingPostureDefinition tuning = this.Tuning as StalkingPostureDefinition;
            // The buff and the shader swap go together: without a BuffToDisplay, the shaders are
            // left alone too.
            if (tuning.BuffToDisplay != null)
            {
                GameObject actor = mActorRef.Get();
                BuffComponent component = actor.GetComponent<BuffComponent>();
                component.AddBuff(tuning.BuffToDisplay);
                tuning.ApplyShaderReplacements(actor);
            }
        }

        override protected void OnExit()
        {
            StalkingPostureDefinition tuning = this.Tuning as StalkingPostureDefinition;
            // This mirrors OnEnter, so a posture that added the buff removes it and restores the
            // shaders.
            if (tuning.BuffToDisplay != null)
            {
                GameObject actor = mActorRef.Get();
                BuffComponent component = actor.GetComponent<BuffComponent>();
                component.RemoveBuff(tuning.BuffToDisplay);
                tuning.RemoveShaderReplacements(actor);
            }
        }

        override public Interactions.Interaction GetTransitionToStanding()
        {
            Interactions.InteractionAssetDefinition interaction = this.Tuning.TransitionToStandingInteraction;
            GameObject gameObject = mActorRef.Get();
            // The actor is both source and target, queued at posture-transition priority.
            var data = new Interactions.InteractionData(gameObject, gameObject, Interactions.Interaction.InteractionPriority.POSTURE_TRANSITION);
            return interaction.CreateAndSetupInstance(data);
        }

        override public bool ShowMainHandOffHand()
        {
            ProfessionComponent profession = mActorRef.Get().GetComponent<CharacterInstanceComponent>().Profession;

            if (profession != null)
            {
                // Only professions whose go-here walk style is not plain Walk override the display
                // choice; all others fall back to the base rule.
                if (profession.CurrentProfessionTuning.GoHereWalkStyle != RoutingComponent.WalkStyle.Walk)
                {
                    return profession.CurrentProfessionTuning.AlwaysDisplayHandEquipment;
                }
            }

            return base.ShowMainHandOffHand();
        }

        public override RoutingComponent.WalkStyle GetGoHereWalkStyle()
        {
            return RoutingComponent.WalkStyle.Stalk;
        }

        override public bool StillValidAtStart()
        {
            // The posture stays valid only while the actor reference still resolves to a live
            // object; a destroyed Unity object compares equal to null.
            return mActorRef != null && mActorRef.Get() != null;
        }
    }
}
