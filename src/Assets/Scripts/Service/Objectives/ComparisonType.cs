namespace Assets.Scripts.Service.Objectives
{
    /// <summary>
    /// Two comparison modes, both inclusive: LessThanOrEqual is 0, GreaterThanOrEqual is 1.
    /// </summary>
    public enum ComparisonType
    {
        LessThanOrEqual, 
        GreaterThanOrEqual
    }
}
