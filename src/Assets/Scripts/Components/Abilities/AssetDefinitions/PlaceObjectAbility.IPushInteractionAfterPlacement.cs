namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
    public partial class PlaceObjectAbility
    {
        // Interactions marked with this are queued on the user for the newly placed object (e.g. constructing it).
        public interface IPushInteractionAfterPlacement
        {
        }
    }
}
