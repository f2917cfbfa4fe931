/*
 * Four mask kinds whose LayerGameObject and LayerTree values differ from BakedMaskTypeInternal.
 */
namespace Gaia
{
    public enum BakedMaskType
    {
        RadiusTree,
        RadiusTag,
        LayerGameObject,
        LayerTree
    }
}
