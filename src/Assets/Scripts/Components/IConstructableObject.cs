/*
 * Contract for objects built over time: they report whether they can be built, completion, percent
 * done and minutes needed, accept progress increments and name routing slots.
 */
namespace Assets.Scripts.Components
{
    public interface IConstructableObject
    {
        bool CanBeConstructed { get; }

        bool IsConstructionComplete();

        SlotComponent.SlotName[] GetConstructionRoutingSlots();

        void IncrementProgress(float progress);

        UnityEngine.GameObject gameObject { get; }

        int MinutesToConstruct { get; }

        float PercentageCompleted { get; }
    }
}
