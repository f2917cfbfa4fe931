/*
 * Broadcast event kinds: Unknown is 0 and the default, followed by three event types.
 */
namespace Assets.Scripts.Service.Events
{
    public enum BroadcastEventType
    {
        Unknown,
        GotInCombat,
        HadMisfortune,
        GotKnockedOut
    }
}
