/// <summary>
/// Kind of game being played; Unknown is zero, the default value.
/// </summary>
public enum GameType
{
    Unknown, Campaign, Tutorial, Multi, Custom
}
