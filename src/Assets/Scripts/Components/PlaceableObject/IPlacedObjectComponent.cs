/*
 * Contracts for placed objects: a base instance with id, catalog path and popularity, an extension
 * that accepts a refund, and a length contract.
 */
namespace Assets.Scripts.Components.PlaceableObject
{
    using Abilities;

    public interface IPlacedObjectInstance
    {
        int TownPopularityContribution { get; }

        long GetObjectId();

        string GetCatalogPath();
        void OnPlaced();
        void MakeVisualizer();
    }

    public interface IPlacedObjectWithRefund : IPlacedObjectInstance
    {
        void SetRefund(AbilityCostTuning refund);
    }

    /// <summary>
    /// Does not extend IPlacedObjectInstance, so an implementer must declare both.
    /// </summary>
    public interface IVariableLengthPlacedObject
    {
        void SetLength(float length);
        float GetLength();
        void ResetLength();
        void FinalizePlacement();
    }
}
