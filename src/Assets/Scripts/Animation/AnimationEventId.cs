/*
 * Numeric identifiers for animation events, banded by value: generic triggers at 12 and 13, weapon
 * start and hit at 101/102 and 1001/1002, postures in hundreds with enter values ending in 01 and
 * exit values in 02, spells from 100001, and main-hand attack events from 900001.
 */
namespace Assets.Scripts.Animation
{
    public enum AnimationEventId
    {
        /// <summary>
        /// Zero, so an unset AnimationEventId field reads as UNKNOWN.
        /// </summary>
        UNKNOWN = 0,

        GENERIC_SOCIAL_TRIGGER = 12,
        GENERIC_ONESHOT_TRIGGER = 13,

        // Weapons
        WEAPON_MELEE_ATTACK_START = 101,
        WEAPON_MELEE_ATTACK_HIT = 102,
        WEAPON_BOW_ATTACK_START = 1001,
        WEAPON_BOW_ATTACK_HIT = 1002,

        // General
        ENTERED_MAIN_STATE = 20005,
        // Positive IDs are generic
        POSTURE_ENTER_BED = 301,
        // Negative IDs are mirrored
        POSTURE_ENTER_BED_MIRRORED = -301,
        POSTURE_EXIT_BED = 302,

        POSTURE_ENTER_CHAIR = 401,
        POSTURE_EXIT_CHAIR = 402,

        POSTURE_ENTER_DYING_ON_GROUND = 501,
        POSTURE_EXIT_DYING_ON_GROUND = 502,

        POSTURE_ENTER_SITTING_ON_GROUND = 601,
        POSTURE_EXIT_SITTING_ON_GROUND = 602,

        POSTURE_ENTER_STALKING = 701,
        POSTURE_EXIT_COMBAT = 802,
        POSTURE_GENERIC_ENTER = 901,
        POSTURE_GENERIC_EXIT = 902,

        // Spell Abilities
        SPELL_ATTACK_START = 100001,
        SPELL_ATTACK_HIT = 100002,
        SPELL_MELEE_HEAL_START = 110001,
        SPELL_RANGED_HEAL_START = 120001,
        /// <summary>
        /// At 20000 it sits beside ENTERED_MAIN_STATE (20005), not inside the spell band that
        /// starts at 100001.
        /// </summary>
        MID_SPIN = 20000,
        // Raised by combat interactions themselves around an attack, never by an animation
        MainHand_AttackStart = 900001,
        MainHand_AttackEnd = 900002
    }
}
