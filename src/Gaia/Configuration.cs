/*
 * Declares ExportedTerrainShader, with Standard as zero and VertexColor as one.
 */
namespace Gaia
{
    public enum ExportedTerrainShader
    {
        Standard,
        VertexColor
    }
}
