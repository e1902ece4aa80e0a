/// <summary>
/// Music mode with explicit values: None 0, Menu 1, Ingame 2.
/// </summary>
public enum MusicModes:int
{
    None = 0,
    Menu = 1,
    Ingame = 2
}
