/*
 * Profession identifiers with explicit values 0 to 15, with Witch at 15 the highest.
 */
namespace Assets.Scripts.Components.Professions
{
    public enum ProfessionType
    {
        /// <summary>
        /// Zero, so an unset ProfessionType field reads as None.
        /// </summary>
        None = 0,
        Villager = 1,
        Architect = 2,
        Blacksmith = 3,
        Farmer = 4,
        Knight = 5,
        // Used for autonomous neurotic enemies (Animals)
        GenericEnemy = 6,
        Ranger = 7,
        GenericLivestock = 8,
        Acolyte = 9,
        EnemyThief = 10,
        Merchant = 11,
        CatmasRep = 12,
        GenericCritter = 13,
        PeaceNegotiator = 14,

        //Expansion
        Witch = 15,
    }
}
