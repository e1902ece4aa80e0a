/// <summary>
/// Per-tile counters: active and total counts for each constructable, then soldiers built this
/// turn, with EnumEnd equal to their count, eleven.
/// </summary>
public enum ConstructableType
{
    ActiveSoldiers,
    ActiveHarvesters,
    ActiveBarracks,
    ActiveCannons,
    ActiveShells,
    TotalSoldiers,
    TotalHarvesters,
    TotalBarracks,
    TotalCannons,
    TotalShells,
    BuiltSoldiersInTurn,
    EnumEnd, // marker for nr of elements
};
