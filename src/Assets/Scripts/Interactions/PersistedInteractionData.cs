/*
 * Stores a queued interaction in save data as references to its definition and target plus its
 * clicked point and priority, and resolves them back to live objects on access. OnRestore drops
 * the definition, target and point when the definition cannot be found on load.
 */
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Interactions
{
    [PersistedClass]
    public class PersistedInteractionData
    {
        private TuningDefinitionRef mDefinition;

        public InteractionAssetDefinition Definition 
        { 
            get
            {
                if (mDefinition == null)
                {
                    return null;
                }

                return mDefinition.GetTuning<InteractionAssetDefinition>();
            }
        }

        public Vector3 ClickedPoint = Vector3.zero;

        private GameObjectRef mTargetRef;
        public GameObject Target
        {
            get
            {
                if (mTargetRef == null)
                {
                    return null;
                }

                return mTargetRef.Get();
            }
        }

        public Interaction.InteractionPriority Priority;

        /// <summary>
        /// A null interaction leaves every field at its default, so both getters then return null.
        /// </summary>
        public PersistedInteractionData( Interaction interaction )
        {
            if (interaction != null)
            {
                mDefinition = new TuningDefinitionRef(interaction.Definition);
                ClickedPoint = interaction.Data.ClickedPoint;
                mTargetRef = new GameObjectRef(interaction.Target);
                Priority = interaction.Priority;
            }
        }

        public void OnRestore()
        {
            // Priority is not reset here, so it keeps its saved value even when the rest is
            // cleared.
            if (mDefinition != null && !mDefinition.IsValidOnLoad())
            {
                mDefinition = null;
                ClickedPoint = Vector3.zero;
                mTargetRef = null;
            }
        }
    }
}
