namespace Assets.Scripts.Components.Farm
{
    /// <summary>
    /// NONE is -1, so a default value of 0 reads as GROWING, not NONE.
    /// </summary>
    public enum GrowthPhaseType
    {
        NONE = -1,
        GROWING = 0,
        HARVESTABLE = 1,
        WITHERED = 2
    }
}
