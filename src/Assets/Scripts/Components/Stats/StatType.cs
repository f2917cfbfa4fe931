/*
 * Stat identifiers: UNDEFINED is 0 and the rest count up implicitly, so inserting a member shifts
 * every later number.
 */
namespace Assets.Scripts.Components.Stats
{
    public enum StatType
    {
        UNDEFINED = 0,
        STRENGTH,
        STAMINA,
        LUCK,
        INTELLECT,
        SPEED,
        ARMOR,
        MOOD,
        LIVES,

        // Damage enchancements
        PHYSICAL_DAMAGE_BONUS,
        MAGICAL_DAMAGE_BONUS,
        HEALING_BONUS
    }
}
