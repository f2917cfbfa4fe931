namespace Assets.Scripts.Components.HistoryTracker
{
    /// <summary>
    /// Six history categories, with Unknown at 0 as the default and Work_Item at 5.
    /// </summary>
    public enum HistoryType
    {
        Unknown,
        Food,
        Conversation,
        Attack_Target,
        User_Directed_Action,
        Work_Item
    }
}
