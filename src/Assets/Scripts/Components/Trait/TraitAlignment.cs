namespace Assets.Scripts.Components.Trait
{
    /// <summary>
    /// Signed alignment: Negative is -1, Neutral 0, Positive 1.
    /// </summary>
    public enum TraitAlignment
    {
        Negative = -1,
        Neutral = 0,
        Positive = 1
    }
}
