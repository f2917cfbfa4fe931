/*
 * Holds the request for one interaction, namely actor, target, priority and the clicked point,
 * plus the result of testing a definition against such a request. InteractionTestResult can be
 * used directly in conditions and resolves a greyed-out tooltip for a failed option, preferring a
 * string that is already localized.
 */
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Interactions
{
    public class InteractionData
    {
        /// <summary>
        /// Both constructors overwrite this default, and it stays public so callers can change it
        /// afterwards.
        /// </summary>
        public Interaction.InteractionPriority Priority = Interaction.InteractionPriority.AUTONOMY;

        private GameObject mActor = null;
        private GameObject mTarget = null;

        private Vector3 mClickedPoint;

        public GameObject Actor
        {
            get { return mActor; }
        }

        public GameObject Target
        {
            get { return mTarget; }
        }

        public Vector3 ClickedPoint
        {
            get { return mClickedPoint; }
        }

        /// <summary>
        /// Leaves ClickedPoint at Vector3.zero when no point was clicked.
        /// </summary>
        public InteractionData( GameObject actor, GameObject target, Interaction.InteractionPriority priority ) : this( actor, target, priority, Vector3.zero )
        {
        }

        public InteractionData( GameObject actor, GameObject target, Interaction.InteractionPriority priority, Vector3 clickedPoint)
        {
            mActor = actor;
            mTarget = target;
            Priority = priority;
            mClickedPoint = clickedPoint;
        }

        /// <summary>
        /// Definitions implementing IActorlessInteraction need only a live target; all others need
        /// both actor and target.
        /// </summary>
        public bool IsStillValid( InteractionAssetDefinition def )
        {
            if( def is IActorlessInteraction )
            {
                return mTarget != null;
            }

            return mActor != null && mTarget != null;
        }

        public void UpdateClickedPoint( Vector3 newPoint )
        {
            mClickedPoint = newPoint;
        }
    }

    public class InteractionTestResult
    {
        /// <summary>
        /// Shared results with no definition or data; they carry no tooltip, so GetGreyedOutTooltip
        /// returns null for them.
        /// </summary>
        public static readonly InteractionTestResult sGenericFalse = new InteractionTestResult(null, null, false);
        public static readonly InteractionTestResult sGenericTrue = new InteractionTestResult(null, null, true);

        /// <summary>
        /// The true and false operators let a result be tested directly in if statements and with
        /// &amp;&amp; and ||.
        /// </summary>
        public static bool operator true( InteractionTestResult x ) => x.Passed;
        public static bool operator false( InteractionTestResult x ) => !x.Passed;
        public static bool operator !( InteractionTestResult x ) => !x.Passed;

        public InteractionData Data { get; private set; } = null;
        public InteractionAssetDefinition Def { get; private set; } = null;

        public bool Passed { get; private set; } = false;

        public LocalizedString GreyedOutTooltip { get; private set; } = null;
        public string AlreadyLocalizedGreyedOutTooltip { get; set; } = null;

        public bool HasGreyedOutTooltip => GreyedOutTooltip != null || AlreadyLocalizedGreyedOutTooltip != null;

        public InteractionTestResult( InteractionAssetDefinition def, InteractionData data, bool passed, LocalizedString tooltip = null )
        {
            Data = data;
            Def = def;
            Passed = passed;
            GreyedOutTooltip = tooltip;
        }

        public InteractionTestResult( InteractionAssetDefinition def, InteractionData data, bool passed, string tooltip )
        {
            Data = data;
            Def = def;
            Passed = passed;
            AlreadyLocalizedGreyedOutTooltip = tooltip;
        }

        /// <summary>
        /// A pre-localized string takes precedence; otherwise the LocalizedString is filled in with
        /// the actor, the target and the action's localized name.
        /// </summary>
        public string GetGreyedOutTooltip()
        {
            if (AlreadyLocalizedGreyedOutTooltip != null)
            {
                return AlreadyLocalizedGreyedOutTooltip;
            }

            if (GreyedOutTooltip != null)
            {
                InteractionData data = Data;
                string actionName = Def.GetLocalizedName(data);
                return Localization.LocalizeString(GreyedOutTooltip, data.Actor, data.Target, actionName);
            }

            return null;
        }
    }
}
