/// <summary>
/// Three button kinds: NotDefined is 0 and the default, then Previous and Next.
/// </summary>
public enum ButtonTypes
{
    NotDefined,
    Previous,
    Next
}
