/// <summary>
/// Two after-loop behaviours: Continue is 0 and Stop is 1.
/// </summary>
public enum CPC_EAfterLoop
{
    Continue,
    Stop
}
