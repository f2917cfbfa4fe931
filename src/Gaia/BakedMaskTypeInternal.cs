/*
 * WorldBiomeMask takes value two, shifting the layer entries to three and four.
 */
namespace Gaia
{
    public enum BakedMaskTypeInternal
    {
        RadiusTree,
        RadiusTag,
        WorldBiomeMask,
        LayerGameObject,
        LayerTree
    }
}
