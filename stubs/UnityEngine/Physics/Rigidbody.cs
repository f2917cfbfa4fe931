// Stand-in for UnityEngine.Rigidbody: marks the colliders on its object and below as a body the trigger check sends messages
// for (no dynamics: every body is moved by its transform, as a kinematic one).
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
    }
}
