namespace Assets.Scripts.Components.Buff
{
    /// <summary>
    /// Alignments from NEGATIVE at -2 up to POSITIVE at 1, plus AUTO_CALCULATE at 2.
    /// </summary>
    public enum BuffAlignment
    {
        NEGATIVE = -2,
        WARNING = -1,
        NEUTRAL = 0,
        POSITIVE = 1,
        AUTO_CALCULATE = 2,
    }
}
