/// <summary>
/// Mutable copy of a tile's soldier counts that can be adjusted without touching the tile.
/// </summary>
public class TileNumSoldierInfo
{
	public TileNumSoldierInfo(TileState tile)
	{
		NumActiveSoldiers = tile.NumActiveSoldiers;
		NumTotalSoldiers = tile.NumTotalSoldiers;
	}

	public int NumActiveSoldiers { get; set; }
	public int NumTotalSoldiers { get; set; }
}
