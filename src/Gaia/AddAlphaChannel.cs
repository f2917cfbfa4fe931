/*
 * Two-option enum whose zero default is None rather than Heightmap.
 */
namespace Gaia
{
    public enum AddAlphaChannel
    {
        None,
        Heightmap
    }
}
