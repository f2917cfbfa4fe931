/*
 * Contract that decides from persisted data whether an actor should resume, and builds the
 * interaction that resumes it.
 */
namespace Assets.Scripts.Interactions
{
    public interface IResumableAction
    {
        Interaction GetResumeInteraction(UnityEngine.GameObject actor, PersistedInteractionData persistedInteractionData);

        bool ShouldResume(UnityEngine.GameObject actor, PersistedInteractionData persistedInteractionData);
    }
}
