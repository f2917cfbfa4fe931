namespace Assets.Scripts.Components.Buff
{
    /// <summary>
    /// Three push triggers: NONE 0, ON_BUFF_EXPIRE 1, ON_BUFF_ADDED 2.
    /// </summary>
    public enum BuffInteractionPushType
    {
        NONE = 0,
        ON_BUFF_EXPIRE = 1,
        ON_BUFF_ADDED = 2,
    }
}
