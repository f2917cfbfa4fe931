/*
 * Treats an interaction as a one-off action that runs at once instead of being queued as an
 * instance. Queueing runs it straight away and never creates an Interaction instance. Tests pass
 * only for user-directed requests, and then defer to the subclass's two-argument Test.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Scripts.Interactions
{
    public abstract class ImmediateInteractionDefinition : InteractionAssetDefinition
    {
        public abstract void RunImmediate(GameObject actor, GameObject target);
        public abstract bool Test(GameObject actor, GameObject target);

        public virtual void RunImmediate(InteractionData data)
        {
            RunImmediate(data.Actor, data.Target);
        }

        /// <summary>
        /// Nothing of this kind is ever instantiated, because Queue runs the action directly, so
        /// reaching this throws.
        /// </summary>
        protected override Interaction CreateInteractionInstance()
        {
            throw new System.NotSupportedException("Attempting to create an instance of an immediate interaction. You are wrong!");
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return Test(actor, target);
        }

        public override InteractionTestResult ComprehensiveTest(InteractionData data)
        {
            // Any other priority fails before the subclass test runs.
            if (data.Priority != Interaction.InteractionPriority.USER_DIRECTED)
            {
                return InteractionTestResult.sGenericFalse;
            }

            if (!Test(data.Actor, data.Target, false))
            {
                return InteractionTestResult.sGenericFalse;
            }
            else
            {
                return InteractionTestResult.sGenericTrue;
            }
        }

        public override void Queue(InteractionData data, bool cancelEqualOrLowerPriority = true)
        {
            RunImmediate(data);
        }

        /// <summary>
        /// Needs at least one entry, since datas[0] throws on an empty list; only the first entry
        /// runs and the others are dropped.
        /// </summary>
        public override void Queue(List<InteractionData> datas, bool cancelEqualOrLowerPriority = true)
        {
            var data0 = datas[0];
            RunImmediate(data0);
        }
    }

}
