/*
 * Two-way choice between any source and only this biome.
 */
namespace Gaia
{
    public enum ClearSpawnFromBiomes
    {
        AnySource,
        OnlyThisBiome
    }
}
