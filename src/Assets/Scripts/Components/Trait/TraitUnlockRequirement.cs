namespace Assets.Scripts.Components.Trait
{
    /// <summary>
    /// Unlock rules numbered 0 to 2, with NeverAvailable set apart at 10000.
    /// </summary>
    public enum TraitUnlockRequirement
    {
        AlwaysAvailable,
        RequiresVillagerWithTrait,
        UnlockedThroughAchievement,
        NeverAvailable = 10000
    }
}
