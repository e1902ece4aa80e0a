/// <summary>
/// Kind of target a tile range applies to: soldier, taxi, cannon or other.
/// </summary>
public enum TileRangeTargetType
{
    Soldier,
    Taxi,
    Cannon,
    Other
}
