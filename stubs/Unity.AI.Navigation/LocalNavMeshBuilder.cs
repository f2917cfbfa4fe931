// Stand-in for the NavMeshComponents sample's LocalNavMeshBuilder: keeps a box of the headless ground built around a tracked transform.
using UnityEngine;
using UnityEngine.Headless;

public class LocalNavMeshBuilder : MonoBehaviour
{
    // The centre of the built box (this object when unset), its size, and the area of ground no modifier volume covers.
    public Transform Tracked;
    public Vector3 Size = new Vector3(100f, 40f, 100f);
    public int DefaultArea;

    [System.NonSerialized] private Bounds mBuilt;

    // Rebuilds the mesh (the game calls it once its level is loaded).
    public void OnLoad()
    {
        Build();
    }

    // The built box: centred on the tracked position snapped to a tenth of the size, so that small moves don't rebuild.
    public Bounds QuantizedBounds()
    {
        Vector3 p = Tracked != null ? Tracked.position : transform.position;
        Vector3 q = Size * 0.1f;
        return new Bounds(new Vector3(Snap(p.x, q.x), Snap(p.y, q.y), Snap(p.z, q.z)), Size);
    }

    private static float Snap(float v, float step)
    {
        return step > 0f ? Mathf.Floor(v / step) * step : v;
    }

    private void Build()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }
        mBuilt = QuantizedBounds();
        NavMeshWorld.AddRegion(this, mBuilt, DefaultArea);
    }

    private void OnEnable()
    {
        Build();
    }

    private void OnDisable()
    {
        NavMeshWorld.RemoveRegion(this);
    }

    private void Update()
    {
        if (QuantizedBounds() != mBuilt)
        {
            Build();
        }
    }
}
