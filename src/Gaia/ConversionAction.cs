/*
 * Three conversion choices, with MeshTerrain as the zero default value.
 */
namespace Gaia
{
    public enum ConversionAction
    {
        MeshTerrain,
        ColliderOnly,
        OBJFileExport
    }
}
