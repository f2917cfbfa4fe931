namespace Assets.Scripts.Interactions
{
    // Combat actions (attack, defend, steal, return to leash) that are resumed like any other resumable action.
    public interface IResumableCombatAction : IResumableAction
    {
    }
}
