public enum OffMeshLinkMoveMethod
{
    Teleport,               // Teleport to the end of the off-mesh link (default).
    NormalSpeed,            // Constant speed.
    Parabola,               // Move along a parabolic pathway.
    Curve                   // Define your custom movement.
}
