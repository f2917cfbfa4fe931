/// <summary>
/// Four noise kinds, Billow, Perlin, Ridge and Value, numbered 0 to 3.
/// </summary>
public enum NoiseTypeName
{
    Billow,
    Perlin,
    Ridge,
    Value
}
