/*
 * Declares ClearSpawnFor, choosing the current terrain only or all terrains.
 */
namespace Gaia
{
    public enum ClearSpawnFor
    {
        CurrentTerrainOnly,
        AllTerrains
    }
}
