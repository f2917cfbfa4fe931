namespace Assets.Scripts.Components.Combat
{
    // Interactions during which a character is not picked as a combat target (knocked out, abducted, stalking...).
    public interface IPreventAggroInteraction
    {
    }
}
