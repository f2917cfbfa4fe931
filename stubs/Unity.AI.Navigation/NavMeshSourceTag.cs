// Stand-in for the NavMeshComponents sample's NavMeshSourceTag: marks its object's NavMeshModifierVolume as collected into the mesh while enabled.
using UnityEngine;
using UnityEngine.Headless;

public class NavMeshSourceTag : MonoBehaviour
{
    private void OnEnable()
    {
        NavMeshWorld.Invalidate();
    }

    private void OnDisable()
    {
        NavMeshWorld.Invalidate();
    }
}
