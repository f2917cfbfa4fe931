/*
 * Supplies the interactions a GameObject offers and filters them for a given InteractionData.
 * Awake copies TargetInteractions into a mutable list that AddInteraction and RemoveInteraction
 * edit at runtime. GetPassingInteractions keeps those that satisfy the required motives and pass
 * their ComprehensiveTest, and GetPassingDebugInteractions does the same for this object's and the
 * global debug definitions. While disabled, the object is retagged Untagged and moved to the
 * Ignore Raycast layer; its original tag and layer are persisted and put back on enable.
 * GetInteractionProvider also resolves objects that forward to a provider through
 * InteractionRedirectComponent.
 */
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.Interactions;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Components
{
	[DisallowMultipleComponent]
	public class InteractionProviderComponent : MonoBehaviour, IPersistable
	{
		public bool ForceShowInteractionMenu;
		public InteractionAssetDefinition[] TargetInteractions;
		public ImmediateInteractionDefinition[] DebugInteractions;
		[PersistedField]
		private string mOriginalObjectTag;
		[PersistedField]
		private int mOriginalObjectLayer = -1;
		public bool Started { get; private set; }

		/// <summary>
		/// Null until Awake runs, so HasAnyInteractions, AddInteraction and RemoveInteraction need
		/// Awake to have happened first.
		/// </summary>
		protected List<InteractionAssetDefinition> mStaticInteractions;

		public bool HasAnyInteractions
		{
			get
			{
				return this.mStaticInteractions.Count > 0;
			}
		}

		void Awake()
		{
			if (TargetInteractions != null)
			{
				mStaticInteractions = new List<InteractionAssetDefinition>(TargetInteractions);
			}
			else
			{
				mStaticInteractions = new List<InteractionAssetDefinition>();
			}
		}

		void Start()
		{
			Started = true;
		}

		public virtual List<InteractionAssetDefinition> GetAvailableInteractions(InteractionData data)
		{
			return mStaticInteractions;
		}

		public virtual List<InteractionAssetDefinition> GetPassingInteractions(InteractionData data,
			HashSet<Motive> requiredMotives = null)
		{
			var outList = new List<InteractionAssetDefinition>();

			if (mStaticInteractions == null)
				return outList;

			// The motive check comes first, and && skips ComprehensiveTest for definitions that
			// fail it; null entries are logged and skipped.
			foreach (InteractionAssetDefinition interactionAssetDefinition in this.GetAvailableInteractions(data))
			{
				if (interactionAssetDefinition == null)
				{
					Debug.LogWarning("Null interaction definition in InteractionProviderComponent for " + this.gameObject);
				}
				else if (interactionAssetDefinition.SatisfiesAllListedMotives(requiredMotives) &&
				         interactionAssetDefinition.ComprehensiveTest(data).Passed)
				{
					outList.Add(interactionAssetDefinition);
				}
			}

			return outList;
		}

		public virtual List<InteractionAssetDefinition> GetPassingDebugInteractions(InteractionData data)
		{
			var outList = new List<InteractionAssetDefinition>();
			if (this.DebugInteractions != null)
			{
				foreach (InteractionAssetDefinition immediateInteractionDefinition in this.DebugInteractions)
				{
					if (immediateInteractionDefinition != null && immediateInteractionDefinition.ComprehensiveTest(data).Passed)
					{
						outList.Add(immediateInteractionDefinition);
					}
				}
			}
			// Global tuning entries follow this object's own; a definition present in both lists
			// appears twice in the result.
			foreach (InteractionAssetDefinition immediateInteractionDefinition2 in GlobalGameData.Tuning.GlobalDebugInteractions)
			{
				if (immediateInteractionDefinition2 != null && immediateInteractionDefinition2.ComprehensiveTest(data).Passed)
				{
					outList.Add(immediateInteractionDefinition2);
				}
			}
			return outList;
		}

		void OnEnable()
		{
			// A null tag means the originals were never captured; whichever of OnEnable or
			// OnDisable runs first records them, and after a restore the persisted values are used
			// instead.
			if (mOriginalObjectTag == null)
			{
				mOriginalObjectTag = gameObject.tag;
				mOriginalObjectLayer = gameObject.layer;
			}

			gameObject.tag = mOriginalObjectTag;
			gameObject.layer = mOriginalObjectLayer;
		}

		void OnDisable()
		{
			if (mOriginalObjectTag == null)
			{
				mOriginalObjectTag = gameObject.tag;
				mOriginalObjectLayer = gameObject.layer;
			}
			if (!Services.IsShuttingDown)
			{
				gameObject.tag = "Untagged";
				gameObject.layer = Utils.Layers.IgnoreRaycast;
			}
		}

		public void AddInteraction(InteractionAssetDefinition interactionDef)
		{
			this.mStaticInteractions.Add(interactionDef);
		}

		/// <summary>
		/// Removes only the first matching occurrence; AddInteraction allows duplicates.
		/// </summary>
		public void RemoveInteraction(InteractionAssetDefinition interactionDef)
		{
			this.mStaticInteractions.Remove(interactionDef);
		}

		public static InteractionProviderComponent GetInteractionProvider(GameObject obj)
		{
			var interactionProviderComponent = obj.GetComponent<InteractionProviderComponent>();
			if (interactionProviderComponent != null)
			{
				return interactionProviderComponent;
			}
			// Fallback when the object has no provider of its own; returns the redirect's Owner,
			// which is null if never assigned.
			var interactionRedirectComponent = obj.GetComponent<InteractionRedirectComponent>();
			if (interactionRedirectComponent != null)
			{
				return interactionRedirectComponent.Owner;
			}
			return null;
		}
	}
}
