/// <summary>
/// Three curve types, EaseInAndOut 0, Linear 1 and Custom 2.
/// </summary>
public enum CPC_ECurveType
{
    EaseInAndOut,
    Linear,
    Custom
}
