/*
 * Bit flags that choose which kinds of AI move to create; each member has its own bit, so they
 * combine with OR, and All sets all four.
 */
using System;

[Flags]
public enum CreateAIMoveFlags
{
    CapturePlayerTile = 1 << 0,
    CaptureNeutralTile = 1 << 1,
    MoveRandomNumSoldiersWithinTerritory = 1 << 2,
    EvacuateFromCriticalTilesInHarvesterRange = 1 << 3,
    All = CapturePlayerTile | CaptureNeutralTile | MoveRandomNumSoldiersWithinTerritory | EvacuateFromCriticalTilesInHarvesterRange
};
