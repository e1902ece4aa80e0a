/// <summary>
/// Six tile corners in the order NE to NW; Count is six.
/// </summary>
public enum TileCorner
{
    NE, 
    E, 
    SE, 
    SW, 
    W, 
    NW,
    Count
};
