/*
 * Delegate type for alarm callbacks, taking no arguments and returning nothing.
 */
namespace Assets.Scripts.Service.DateTime
{
    public delegate void AlarmCallback();
}
