/// <summary>
/// Three tile query kinds asked for one tile; EnumEnd is 3.
/// </summary>
public enum QueryTypePerTile
{
    TilesReachableOnFoot = 0,
    TilesUnderCannonThreat,
    TilesUnderCompetingCannonThreat,

    EnumEnd
};
