/// <summary>
/// Three visual themes: Grass 0, Snow 1, Rocky 2.
/// </summary>
public enum VisualThemes
{
    Grass,
    Snow,
    Rocky
}
