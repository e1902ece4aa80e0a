/// <summary>
/// Board-wide tile query kinds, twelve in all, with EnumEnd equal to that count, 12.
/// </summary>
public enum QueryTypeGeneral
{
    TilesAlive,
    TilesCritical, 
    TilesDying,
    TilesNonDying,
    TilesIslands,
    TilesIslandSeeds, 
    TilesWithHarvester,
    TilesUndefendableByActivePlayer,
    TilesSoldierUndefendableByActivePlayer,
    TilesRetakableByActivePlayer, 
    TilesSoldierRetakableByActivePlayer,
    TilesSafe,
    
    EnumEnd
}
