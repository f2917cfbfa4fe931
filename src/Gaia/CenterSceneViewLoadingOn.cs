/*
 * Two centering choices, with SceneViewCamera as the zero default value.
 */
namespace Gaia
{
    public enum CenterSceneViewLoadingOn
    {
        SceneViewCamera,
        WorldOrigin
    }
}
