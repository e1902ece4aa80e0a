/// <summary>
/// Condition on a tile: none, or having an available soldier.
/// </summary>
public enum TileRequirement
{
    None,
    WithAvailableSoldier
};
