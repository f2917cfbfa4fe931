/*
 * Identifiers for one-shot animation states. Each member has an explicit value, so its number, not
 * its line order, fixes it. Values are banded: below 100 for harvesting and character actions, the
 * 1000s for combat and spells, the 2000s for social, the 5000s for idle and the 6000s for posture.
 */
namespace Assets.Scripts.Animation
{
    public enum OneShotAnimState
    {
        /// <summary>
        /// Zero, so an unset OneShotAnimState field reads as None.
        /// </summary>
        None = 0,

        // Used for harvestable objects; i.e. trees
        MineRock = 1,
        PickUp = 2,
        ChopTree = 4,
        HarvestBush = 5,

        // Used for characters, internal autonomous interactions
        Neurotic_FreakOut = 7,
        Fiddle = 8,
        Spin = 9,
        Eat_OneShot = 10,
        Clumsy_Trip = 11,
        LookAround = 12,
        ShakeOffWater = 13,
        WaveHello = 14,
        ScratchPost = 15,
        CowerInFear = 16,
        BeSurprised = 17,
        BePetByPlayer = 18,
        PointAndLaugh = 19,

        // Attack -- 1000 indicates combat state, melee/bow dictate attack type
        Attack_OneShot = 1000,
        Attack_Bow_OneShot = 1001,
        BeAttacked_Dodge = 1002,
        BeAttacked_OneShot = 1003,

        // Spell Abilities 
        Spell_Attack_OneShot = 1004,
        Spell_Heal_Melee = 1005,
        Spell_Heal_Ranged = 1006,

        // Social - 2000 Indicates Social States
        Social_Chat = 2001,
        Social_Listen = 2002,
        Social_Scratch = 2003,
        Social_BeScratched = 2004,
        Social_Reject = 2005,
        Social_Insult = 2006,
        Social_BeInsulted = 2007,
        Social_ShowAffection = 2008,
        /// <summary>
        /// Numbered 2009, inside the social band, between social members.
        /// </summary>
        BeHarvested_Oneshot = 2009,
        Social_Fight = 2010,
        Social_BeFought = 2011,
        Social_AskQuestion = 2012,
        Social_Accept = 2013,
        Social_IntroduceSelf = 2014,
        Social_PointAndLaugh = 2015,
        Social_Boring = 2016,
        Social_BeBored = 2017,

        // Idle - 5000 indicates idle/autonomous
        Idle_Breathe = 5001,
        Idle_BeSad = 5002,
        Idle_BeOnCatnip = 5003,
        Idle_OverdoseOnCatnip = 5004,
        Idle_BeSleepy = 5006,
        Idle_BeHungry = 5007,
        Idle_CoughHairball = 5008,
        Idle_BeBored = 5009,
        Idle_BeLonely = 5010,
        Idle_BeWounded = 5011,
        Idle_BeOverWorked = 5013,
        Idle_BeWet = 5014,
        Idle_BeDirty = 5015,


        // Posture - 6000 indicates posturing states					
        Posture_EnterFromStanding = 6001,
        Posture_ExitToStanding = 6002,

    }
}
