/// <summary>
/// Holds two static fields shared by every caller, an Object and an EasyFps, both null until
/// assigned.
/// </summary>
public static class EasyFpsCounter
{
    public static UnityEngine.Object cusPref;
    public static EasyFps EasyFps;
}
