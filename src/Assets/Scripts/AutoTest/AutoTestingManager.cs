namespace Assets.Scripts.AutoTest
{
    /// <summary>
    /// Six test stages, numbered 0 to 5 in declaration order; Done is 3 and TearingDown is 4.
    /// </summary>
    public enum TestStatus
    {
        NotStarted,
        SettingUp,
        Running,
        Done,
        TearingDown,
        Exited
    }
}
