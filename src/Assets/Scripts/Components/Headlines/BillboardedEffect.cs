/*
 * Each frame turns the object toward its own projection on the main camera's near plane, using the
 * camera's up.
 */
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components.Headlines
{
	public class BillboardedEffect : MonoBehaviour
	{
		public void Update() 
		{
			Camera cam = Services.UI.MainCamera;
			Vector3 pos = cam.WorldToViewportPoint(transform.position);
			Vector3 point = cam.ViewportToWorldPoint(new Vector3(pos.x, pos.y, cam.nearClipPlane));
			transform.LookAt(point, cam.transform.up);
		}
	}
}
