namespace Assets.Scripts.Interactions
{
    /// <summary>
    /// Four allowance rules; Never is 0 and therefore the default.
    /// </summary>
    public enum AutonomousAllowance
    {
        Never,
        Always,
        OnlyIfNotInAnyFog,
        OnlyIfNotInCompleteFog,
    }
}
