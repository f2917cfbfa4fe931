/*
 * In-game UI state kinds: UNKNOWN is 0 and the default, followed by four modes.
 */
namespace Assets.Scripts.UI.StateMachine
{
    public enum StateType
    {
        UNKNOWN,
        IN_WORLD,
        IN_BUILD,
        IN_TARGET_SELECT,
        IN_CHAR_SELECT
    }

}
