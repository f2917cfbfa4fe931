/*
 * Contract exposing whether an idle interaction persists as the last interaction.
 */
namespace Assets.Scripts.Interactions
{
    public interface IdleInteraction
    {
        bool PersistAsLastInteraction { get; }
    }
}
