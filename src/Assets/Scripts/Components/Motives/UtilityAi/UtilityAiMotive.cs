/*
 * Motive identifiers with explicit, consecutive values from 0 to 21, so each stored number keeps
 * its meaning even if lines are moved.
 */
using Assets.Scripts.Components.Stats;

namespace Assets.Scripts.Components.Motives
{
    public enum Motive
    {
        /// <summary>
        /// Zero, the value of an unset Motive field.
        /// </summary>
        UNKNOWN = 0,
        FOOD = 1,
        ENERGY = 2,
        RELAX = 3,
        SOCIALIZE = 4,
        DO_WORK = 5,
        FIGHT = 6,
        HEALTH = 7,

        // Remnants of the old system that shouldn't be generic for all villagers.   
        BE_ENEMY_UNIT = 8,
        BE_LIVESTOCK = 9,
        PRODUCE_ITEM = 10,
        DRYNESS = 11,
        TEMPERATURE = 12,
        TRAIT_DESTRUCTIVE = 13,
        CLEANLINESS = 14,
        PLAY = 15,
        REMOVE_FLEAS = 16,

        ASSAULT_TOWN = 17,
        BE_MERCHANT = 18,
        BE_FESTIVE = 19,
        SEEK_SHELTER = 20,

        BE_CRITTER = 21
    }
}
