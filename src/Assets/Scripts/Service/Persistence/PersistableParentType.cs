namespace Assets.Scripts.Service.Persistence
{
    /// <summary>
    /// Persistence parent groups numbered 0 to 8, with NO_PARENT set apart at 1000; NEVER_IN_WORLD
    /// is 0 and the default.
    /// </summary>
    public enum PersistableParentType
    {
        NEVER_IN_WORLD = 0,
        PLAYER_CHARACTERS = 1,
        NPC_CHARACTERS = 2,
        TREES = 3,
        OTHER_HARVESTABLES = 4,
        GATHERABLES = 5,
        BUILDINGS = 6,
        ROADS = 7,
        DECORATIONS = 8,
        NO_PARENT = 1000
    }
}
