/// <summary>
/// Export choice: separate textures or one combined texture for several terrains.
/// </summary>
public enum MaskMapExportMultiTerrainOption
{
    SeparateTextures,
    OneCombinedTexture
}
