public enum ActionTypes
{
    BuildBarrack,
    BuildCannon,
    BuildHarvester,
    BuildShells,
    BuildSoldiers,
    BuildTaxies,
    PowerHarvest,
    MoveSoldiers,
    UseShells,
    UseTaxi,
    EndTurn,
    /// <summary>
    /// Values after EnumEnd are not counted as player actions.
    /// </summary>
    EnumEnd, // marker for nr of elements
    Cancel,  // custom guient action
    Wait,    // performed by AI player
    Harvest, // performed by ai player
}
