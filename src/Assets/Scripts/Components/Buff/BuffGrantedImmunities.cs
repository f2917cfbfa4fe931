namespace Assets.Scripts.Components.Buff
{
    /// <summary>
    /// Six sequential immunity values, from NONE at 0 to CROWS at 5.
    /// </summary>
    public enum BuffGrantedImmunities
    {
        NONE = 0,
        DAMAGE = 1,
        DESERT_TOWN = 2,
        FLEAS = 3,
        DEFAULT_WALKING = 4,
        CROWS = 5,
    }
}
