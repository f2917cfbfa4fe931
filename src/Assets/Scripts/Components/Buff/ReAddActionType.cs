namespace Assets.Scripts.Components.Buff
{
    /// <summary>
    /// Four re-add responses, from NONE at 0 through REDUCE_STACKS at 3.
    /// </summary>
    public enum ReAddActionType
    {
        NONE = 0,
        REFRESH_TIME = 1,
        EXTEND_TIME = 2,
        REDUCE_STACKS = 3
    }
}
