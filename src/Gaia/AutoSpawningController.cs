/*
 * Four status values from Initial to Done, with Initial as zero.
 */
namespace Gaia
{
    public enum AutoSpawnerStatus
    {
        Initial,
        Queued,
        Spawning,
        Done
    }
}
