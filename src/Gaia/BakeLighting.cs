/*
 * Chooses between NeutralLighting, the zero default, and CurrentSceneLighting.
 */
namespace Gaia
{
    public enum BakeLighting
    {
        NeutralLighting,
        CurrentSceneLighting
    }
}
