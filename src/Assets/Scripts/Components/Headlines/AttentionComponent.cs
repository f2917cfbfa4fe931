/*
 * Shows an attention marker while at least one request is outstanding, counting requests and
 * releases. Start lifts the root by the parent's HealthDisplayHeight and applies visibility for
 * any requests made before it ran.
 */
using UnityEngine;

using Assets.Scripts.Service;

namespace Assets.Scripts.Components.Headlines
{
	[DisallowMultipleComponent]
	public class AttentionComponent : HeadlineComponent
	{
		public SpriteRenderer IconRenderer;
		public SpriteRenderer BackgroundRenderer;

        private int mAttentionRequests;

        private void Start()
        {
            HeadlineManagerComponent hmc = RepresentativeObject.GetComponent<HeadlineManagerComponent>();
			Vector3 pos = RootTransform.localPosition;
			pos.y = hmc.HealthDisplayHeight + pos.y;
			RootTransform.localPosition = pos;
		
			if (mAttentionRequests > 0)
			{
				SetVisible(true);
			}
			else
			{
				SetVisible(false);
			}
		}

		public void RequestAttention()
		{
			mAttentionRequests++;
			SetVisible(true);
		}
		
		/// <summary>
		/// Hides at zero or below; for example, two requests and one release leave the marker
		/// shown.
		/// </summary>
		public void UnRequestAttention()
		{
			mAttentionRequests--;
			
			if (mAttentionRequests <= 0)
			{
				SetVisible(false);
			}
		}

		/// <summary>
		/// Unlike the base, aims the root at the camera position itself rather than at a point on
		/// the near plane.
		/// </summary>
		public override void UpdateHeadline(Camera camera)
		{
			if (IsVisible)
			{
				RootTransform.LookAt(camera.transform.position, camera.transform.up);
			}

			if (Application.isPlaying)
			{
				OnUpdate();
			}
		}

		protected override void OnUpdate()
		{
		}
	}
}
