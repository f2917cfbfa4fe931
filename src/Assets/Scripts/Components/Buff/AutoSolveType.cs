namespace Assets.Scripts.Components.Buff
{
    public enum AutoSolveType
    {
        NONE = 0,                                        // I am a non-autosolving buff
        AUTO_SOLVE_OUT_OF_COMBAT = 1,                    // I purge myself if I leave combat or the character is otherwise engaged.
        AUTO_SOLVE_ALWAYS = 2,                           // I purge myself whenever I'm updated, no matter what.
        AUTO_SOLVE_IN_COMBAT_IF_NOT_FIGHTER = 3,         // I purge myself whenever I'm updated while the character is not a fighter.
    }
}
