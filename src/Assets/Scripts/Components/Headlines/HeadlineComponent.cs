/*
 * Base for head-up displays. SetVisible toggles the root object's active state. UpdateHeadline
 * faces the root toward the object's projection on the camera's near plane and runs OnUpdate only
 * in play mode.
 */
using UnityEngine;

using Assets.Scripts.Service;

namespace Assets.Scripts.Components.Headlines
{
	public abstract class HeadlineComponent : MonoBehaviour
	{
		public Transform RootTransform;

		private bool mVisible = true;
		
		public bool IsVisible
		{
			get { return mVisible; }
		}
		
		public virtual void SetVisible( bool isVisible )
		{
			mVisible = isVisible;
			RootTransform.gameObject.SetActive(mVisible);
		}

		// Every headline component implements this and tweaks it to fit their needs
		public virtual void UpdateHeadline(Camera camera)
		{
			if (IsVisible)
			{
				Vector3 pos = camera.WorldToViewportPoint(transform.position);
				Vector3 point = camera.ViewportToWorldPoint(new Vector3(pos.x, pos.y, camera.nearClipPlane));
				RootTransform.LookAt(point, camera.transform.up);
			}

			if (Application.isPlaying)
			{
				OnUpdate();
			}
		}

		/// <summary>
		/// Requires the component to sit under a parent; that parent's object is the one the
		/// headline represents.
		/// </summary>
		protected GameObject RepresentativeObject
		{
			get { return transform.parent.gameObject; }
		}
		
		protected abstract void OnUpdate();
	}
}
