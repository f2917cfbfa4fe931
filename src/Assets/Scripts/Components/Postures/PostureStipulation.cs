namespace Assets.Scripts.Components.Postures
{
    /// <summary>
    /// Two stipulations: NONE is 0 and the default, IS_TARGET is 1.
    /// </summary>
    public enum PostureStipulation
    {
        NONE = 0,
        IS_TARGET = 1
    }
}
