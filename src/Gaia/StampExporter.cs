/*
 * Declares ExportPreset, six fixed choices plus Custom, and the ExportSelection enum.
 */
namespace Gaia
{
    public enum ExportPreset
    {
        ExportToOBJFiles,
        ConvertToMesh,
        CreateImpostors,
        ConvertToMeshAndImpostors,
        ConvertToLowPolyMesh,
        ConvertToLowPolyMeshAndImpostors,
        Custom
    }

    /// <summary>
    /// AllTerrains is the zero default of this scope choice.
    /// </summary>
    public enum ExportSelection
    {
        AllTerrains,
        SingleTerrainOnly
    }

}
