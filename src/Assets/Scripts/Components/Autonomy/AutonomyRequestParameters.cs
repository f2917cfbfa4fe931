/*
 * Carries the inputs and candidate results of an autonomy search. AutonomyRequestParameters holds
 * the motives to score, an optional set of required motives, an optional single target and a
 * search radius. InteractionDefData pairs an interaction definition with its data and a score,
 * sorts highest score first, and queues itself after rechecking that the data is still valid.
 * InventoryDefData instead queues a pickup-from-storage interaction that carries the catalog to
 * fetch and uses the original definition as its continuation.
 */
namespace Assets.Scripts.Components.Autonomy
{
    using Assets.Scripts.Components.Catalog;
    using Assets.Scripts.Components.Character;
    using Assets.Scripts.Components.Interactions;
    using Assets.Scripts.Components.Motives;
    using Assets.Scripts.Components.Relationships;
    using Assets.Scripts.Components.Trait;
    using Assets.Scripts.Interactions;
    using Assets.Scripts.Interactions.AssetDefinitions;
    using Assets.Scripts.Service;
    using Assets.Scripts.Service.Persistence;
    using ModelShark;
    using UnityEngine;

    using System;
    using System.Collections.Generic;
    using UnityEngine.Profiling;

    public class AutonomyRequestParameters
    {
        /// <summary>
        /// Copies the given motives into a new set, so later changes to the caller's collection
        /// have no effect here and duplicate motives collapse to one entry. The radius passed here
        /// replaces the field's default.
        /// </summary>
        public AutonomyRequestParameters(IEnumerable<Motive> scoredMotives, float radius)
        {
            ScoredMotives = new HashSet<Motive>(scoredMotives);
            SearchRadius = radius;
        }

        public HashSet<Motive> ScoredMotives;

        /// <summary>
        /// Stays null until AddRequiredMotive is first called, so a null value means no motive has
        /// been required.
        /// </summary>
        public HashSet<Motive> RequiredMotives;

        public GameObject RestrictedTarget;

        public float SearchRadius = 50f;

        public bool ShouldLog = true;

        public bool AlsoCheckLastUserClickedPoint = true;

        public void AddRequiredMotive(Motive motive)
        {
            if(RequiredMotives == null)
            {
                RequiredMotives = new HashSet<Motive>();
            }

            RequiredMotives.Add(motive);
        }
    }

    public class InteractionDefData : IComparable
	{
		public InteractionAssetDefinition Def;
		public InteractionData Data;
		public List<InteractionData> AdditionalData;
		public float Score;
		/// <summary>
		/// Holds the shared generic-true result until a test result is stored here.
		/// </summary>
		public InteractionTestResult TestResult = InteractionTestResult.sGenericTrue;

		public InteractionDefData(InteractionAssetDefinition def, InteractionData data)
		{
			Def = def;
			Data = data;
			Score = 0;
		}

		/// <summary>
		/// Compares the other score against this one, so higher scores sort first. For this Score
		/// 0.8 against 0.3, 0.3.CompareTo(0.8) is -1 and this entry comes first. A null or
		/// non-InteractionDefData argument throws when Score is read.
		/// </summary>
		public int CompareTo(object obj)
		{
			return (obj as InteractionDefData).Score.CompareTo(Score);
		}

		/// <summary>
		/// Nothing is queued if the primary data is null or no longer valid for Def, even when some
		/// additional data is still valid. With group queueing, the primary data goes first in one
		/// list, followed by each additional entry that passes its own validity check.
		/// </summary>
		public virtual void QueueInteractionOnData(bool cancelEqualOrLowerPriority)
		{
			if(Data != null && Data.IsStillValid(Def))
			{
				if(Def.AllowGroupQueue)
				{
					List<InteractionData> interactions = new List<InteractionData>();
					interactions.Add(Data);
					if(AdditionalData != null)
					{
						foreach(InteractionData addlData in AdditionalData)
						{
							if(addlData.IsStillValid(Def))
							{
								interactions.Add(addlData);
							}
						}
					}

					Def.Queue(interactions, cancelEqualOrLowerPriority);
				}
				else
				{
					Def.Queue(Data, cancelEqualOrLowerPriority);
				}
			}
		}
	}

	public class InventoryDefData : InteractionDefData
	{
		private CatalogInfo mTargetCatalog;

		/// <summary>
		/// The actor is both actor and target of the data, at user-directed priority.
		/// </summary>
		public InventoryDefData(InteractionAssetDefinition inventoryDef, GameObject actor, CatalogInfo targetCatalog)
			: base(inventoryDef, new InteractionData(actor, actor, Interaction.InteractionPriority.USER_DIRECTED))
		{
			mTargetCatalog = targetCatalog;
		}

		public override void QueueInteractionOnData(bool cancelEqualOrLowerPriority)
		{
			if(Data != null && Data.IsStillValid(Def))
			{
				// Creates the pickup interaction from the tuning with this data, then stores the
				// catalog and Def on it, so Def is set as the continuation of the pickup.
				PickupCatalogFromAnyStorage.PickupCatalogFromAnyStorageInteraction interactionInst = GlobalGameData.Tuning.PickupItemFromStorageInteraction.CreateAndSetupInstance(Data) as PickupCatalogFromAnyStorage.PickupCatalogFromAnyStorageInteraction;
				interactionInst.CatalogToPickUp = mTargetCatalog;
				interactionInst.Continuation = Def;

				// Adds the pickup directly to the actor's queue rather than going through
				// Def.Queue, so AdditionalData and group queueing play no part here.
				Data.Actor.GetComponent<InteractionQueueComponent>().Add(interactionInst, cancelEqualOrLowerPriority);
			}
		}
	}
}
