/// <summary>
/// Seven key actions: none is 0 and the default, followed by six directions.
/// </summary>
public enum KeyAction
{
    none,
    up,
    down,
    left,
    right,
    forward,
    backward
}
