/*
 * Serializable two-way choice between any source and only this spawner.
 */
namespace Gaia
{
    [System.Serializable]
    public enum ClearSpawnFrom
    {
        AnySource,
        OnlyThisSpawner
    }
}
