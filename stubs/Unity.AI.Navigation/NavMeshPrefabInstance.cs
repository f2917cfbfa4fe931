// Stand-in for the NavMeshComponents sample's NavMeshPrefabInstance: a prefab's baked mesh; the headless mesh has no baked data, so it is plain state.
using UnityEngine;

public class NavMeshPrefabInstance : MonoBehaviour
{
}
