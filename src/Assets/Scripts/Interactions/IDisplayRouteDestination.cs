/*
 * Contract that supplies a route destination point, says whether to show it and gives the prefab
 * used to display it.
 */
namespace Assets.Scripts.Interactions
{
    using UnityEngine;

    public interface IDisplayRouteDestination
    {
        Vector3 GetRouteDestination();
        bool ShouldDisplayRouteDestination();
        GameObject GetDestinationDisplayPrefab();
    }
}
