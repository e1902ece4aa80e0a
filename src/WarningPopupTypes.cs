/// <summary>
/// Warning popup kinds: None is zero, followed by six warnings about tiles, walkers and building.
/// </summary>
public enum WarningPopupTypes
{
    None,
    LoseTileToTheEnemy,
    LoseWalkersDueToEnemyCannon,
    LoseWalkerDueToHarvesting,
    BuildArmoryOnCollapsableTile,
    BuildCannonOnCollapsableTile,
    CarrierMoveWithInsufficientWalkers
}
