/*
 * Contract for objective holders: exposes the available objective, the character and tracked
 * objects, the reward asset path and the accept time, and provides a timeout hook.
 */
namespace Assets.Scripts.UI.Widgets.Objectives
{
    using Service.Objectives;
    using UnityEngine;

    public interface IObjectiveOwner
    {
        ObjectiveAssetDefinition CurrentlyAvailableObjective { get; }
        GameObject CharacterObject { get; }
        GameObject TrackedObject { get; }
        string RewardAssetPath { get; }

        long GetAcceptTime();
        void OnTimeOut();
    }
}
