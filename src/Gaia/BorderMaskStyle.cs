/*
 * None comes last, so ImageMask is this enum's zero default.
 */
namespace Gaia
{
    public enum BorderMaskStyle
    {
        ImageMask,
        DistanceMask,
        None
    }
}
