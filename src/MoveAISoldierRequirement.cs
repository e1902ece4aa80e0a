/// <summary>
/// Extra condition for an AI soldier move: none, or evacuating critical tiles in harvester range.
/// </summary>
public enum MoveAISoldierRequirement
{
    None,
    EvacuateFromCriticalTilesInHarvesterRange,
}
