/*
 * Inspector settings only: a prefab list, nav mesh area flags, a density, and a 2D rectangle given
 * by its center and size.
 */
using Assets.Scripts.HelperClasses;
using UnityEngine;
using UnityEngine.AI;
namespace Assets.Scripts.Components.DebugItems
{
	public class GroundClutterSpawner : MonoBehaviour
	{
		public GameObject[] PrefabsToSpawn;
		[NavMeshFlags] public int NavMeshArea;
		public float Density = 0.01f;
		public Vector2 BoundsCenter = new Vector2(0, 0);
		public Vector2 BoundsSize = new Vector2(100, 100);
	}
}
