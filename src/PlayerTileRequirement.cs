/// <summary>
/// Condition on a player's tile, such as needing soldiers or a harvester for a chain reaction.
/// </summary>
public enum PlayerTileRequirement
{
    None, 
    NeedsSoldiers,
    NeedsHarvesterForChainReaction,
    NeedEnoughSoldiers
}
