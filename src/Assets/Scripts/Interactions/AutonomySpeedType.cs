namespace Assets.Scripts.Interactions
{
    /// <summary>
    /// Speed tiers from IMMEDIATE at 0 to REALLY_LONG at 4, with NONE last at 5.
    /// </summary>
    public enum AutonomySpeedType
    {
        IMMEDIATE,
        SHORT,
        MEDIUM,
        LONG,
        REALLY_LONG,
        NONE
    }
}
