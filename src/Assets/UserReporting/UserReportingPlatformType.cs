/// <summary>
/// Serializable choice between the Default and Async reporting platforms; Default is 0.
/// </summary>
[System.Serializable]
public enum UserReportingPlatformType
{
    Default,
    Async
}
