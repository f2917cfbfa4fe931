/*
 * Takes a snapshot of an interaction for event listeners: persisted interaction data, whether it
 * succeeded, and the catalog asset path of its target.
 */
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using static Assets.Scripts.Interactions.AssetDefinitions.SocialA;
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Service.Events
{
    public class InteractionEventData : BaseEventData
    {
        public PersistedInteractionData InteractionData { get; private set; }

        public bool WasSuccessful { get; set; }

        public string TargetCatalogAssetPath { get; private set; }



        public InteractionEventData(Interaction interaction) : base(null)
        {
            InteractionData = new PersistedInteractionData(interaction);
            // Social interactions report SocialSuccessful instead of IsSuccess; any other
            // interaction uses IsSuccess, and listeners can still overwrite WasSuccessful later.
            SocialAInteraction socialInteraction = (interaction as SocialAInteraction);

            if (socialInteraction != null)
            {
                WasSuccessful = socialInteraction.SocialSuccessful;
            }
            else
            {
                WasSuccessful = interaction.IsSuccess;
            }


            // The path stays null when there is no target or when the target has no catalog entry.
            if (interaction.Target != null)
            {
                var catalog = Services.Catalog.GetCatalog(interaction.Target);
                if (catalog != null)
                {
                    TargetCatalogAssetPath = catalog.AssetPath;
                }
            }
        }
    }
}
