/*
 * Presets run from _Off at zero to _8GB at eight, then Custom at nine.
 */
namespace Gaia
{
    public enum CacheSizePreset
    {
        _Off,
        _1GB,
        _2GB,
        _3GB,
        _4GB,
        _5GB,
        _6GB,
        _7GB,
        _8GB,
        Custom
    }
}
