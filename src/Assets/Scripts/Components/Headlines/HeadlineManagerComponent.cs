/*
 * In Awake, creates the headline prefab as a child at the local origin and caches the headline
 * components on it, so those components find this object as their parent. Start builds selection
 * footprint sprites. Each frame, every cached headline component is passed the main camera.
 */
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components.Headlines
{
	public class HeadlineManagerComponent : MonoBehaviour
	{
	    public GameObject HeadlinePrefab;

		public GameObject HeadlineInstance { get; private set; }
		
		public AttentionComponent Attention { get; private set; }
		public ThoughtBalloonComponent ThoughtBalloon { get; private set; }
		public SelectionDisplayComponent SelectionDisplay { get; private set; }

		public float HealthDisplayHeight = 12f;

		HeadlineComponent[] mHeadlineComponents;
		public const float kPlacementBlockerYOffset = .09f;

		private void Awake()
		{
	        HeadlineInstance = GameObject.Instantiate(HeadlinePrefab, this.transform);
            HeadlineInstance.transform.localPosition = new Vector3(0, 0, 0);

			Attention = HeadlineInstance.GetComponent<AttentionComponent>();
			SelectionDisplay = HeadlineInstance.GetComponent<SelectionDisplayComponent>();
			ThoughtBalloon = HeadlineInstance.GetComponent<ThoughtBalloonComponent>();

			mHeadlineComponents = HeadlineInstance.GetComponents<HeadlineComponent>();
		}

		private void Start()
		{
			// A placeable with fixed-length placement gets one sprite per blocker, sized by the
			// blocker's x and z and centred at its centre raised to kPlacementBlockerYOffset; for
			// example, Size (2, 1, 3) gives a 2 by 3 sprite. A placeable with blockers but
			// variable-length placement gets none, and anything else gets one 1 by 1 sprite at the
			// pivot.
			PlaceableObjectComponent po = GetComponent<PlaceableObjectComponent>();
			//if we have a store
			if ( po != null && po.PlacementBlockers != null)
			{
				//if we don't allow variable length selection...
				if (!po.AllowVariableLengthPlacement)
				{
					//add a selection sprite for each of the blockers
					for (int i=0; i< po.PlacementBlockers.Length; ++i)
					{
						Vector2 size = new Vector2(po.PlacementBlockers[i].Size.x, po.PlacementBlockers[i].Size.z);
						Vector3 center = po.PlacementBlockers[i].Center;
						center.y = kPlacementBlockerYOffset;
						SelectionDisplay.AddSelectionSprite(center, size);
					}
				}
			}
			else
			{
				//centered at our base's pivot and one wide.
				Vector3 center = Vector3.zero;
				center.y = kPlacementBlockerYOffset;
				SelectionDisplay.AddSelectionSprite(center, Vector2.one);
			}
		}

        private void Update()
        {
			if (mHeadlineComponents != null)
			{
                for (int i = 0; i < mHeadlineComponents.Length; ++i)
				{
					mHeadlineComponents[i].UpdateHeadline(Services.UI.MainCamera);
				}
			}
		}
	}
}
