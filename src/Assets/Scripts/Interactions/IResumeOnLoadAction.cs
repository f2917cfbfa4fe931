/*
 * Contract that builds an actor's resume interaction from persisted interaction data.
 */
namespace Assets.Scripts.Interactions
{
    public interface IResumeOnLoadAction
    {
        Interaction GetResumeOnLoadInteraction(UnityEngine.GameObject actor, PersistedInteractionData persistedInteractionData);
    }
}
