namespace Assets.Scripts.Components.Combat
{
    // Postures during which a character is not picked as a combat target (flying, perched, dying, caged...).
    public interface IPreventAggroPosture
    {
    }
}
