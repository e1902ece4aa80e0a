/// <summary>
/// Tile query kinds asked for one player, numbered from zero: ownership, threats, region borders
/// and constructables, with EnumEnd equal to their count, sixteen.
/// </summary>
public enum QueryTypePerPlayer
{
    TilesOwnedBy = 0,
    TilesGrownOwnedBy,
    TilesCriticalOwnedBy,
    TilesDyingOwnedBy,
    TilesNonDyingOwnedBy,
    TilesReachingNonDyingBy,
    TilesIslandsWith,
    TilesIslandSeedsWith,
    TilesUnderSoldierThreatBy, 
    TilesUnderCannonThreatFor, 
    TilesUnderShellThreatFor, 
    TilesUnderPowerHarvestThreatFor,
    TilesUnderDestructionThreatFor,
    TilesOnRegionBorderOf,
    TilesJustOutsideRegionBorderOf,
    TilesWithConstructablesOf,
    
    EnumEnd
};
