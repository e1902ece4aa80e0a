/*
 * Per-tile values returned by the native GetTileState in WorldState: index, layer count, player
 * index, active and total counts of each constructable, and soldiers built this turn.
 */
using System;

public struct TileState
{
    public int Index;
    public int NumLayers;
    public int NumPlayerIndex;
    public int NumActiveSoldiers;
    public int NumActiveHarvesters;
    public int NumActiveBarracks;
    public int NumActiveCannons;
    public int NumActiveShells;
    public int NumTotalSoldiers;
    public int NumTotalHarvesters;
    public int NumTotalBarracks;
    public int NumTotalCannons;
    public int NumTotalShells;
    public int NumBuiltSoldiersInTurn;
}
