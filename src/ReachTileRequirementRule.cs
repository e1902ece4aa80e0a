/// <summary>
/// Pairs a goal-tile requirement with a path requirement, so one reachability check tests both at
/// once.
/// </summary>
public struct ReachTileRequirementRule
{
	public PlayerTileRequirement PlayerTileRequirement;
	public PathTileRequirement PathTileRequirement;
	
	public ReachTileRequirementRule(PlayerTileRequirement playerTileRequirement, PathTileRequirement pathTileRequirement)
	{
		PlayerTileRequirement = playerTileRequirement;
		PathTileRequirement = pathTileRequirement;
	}
}
