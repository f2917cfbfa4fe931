namespace Assets.Scripts.Components
{
    /// <summary>
    /// Eight visual attachment points, with None at 0 and Back at 7.
    /// </summary>
    public enum EquipmentVisualSlot
    {
        None,
        LeftHand,
        RightHand,
        Head,
        Neck,
        Body,
        Tail,
        Back
    }
}
