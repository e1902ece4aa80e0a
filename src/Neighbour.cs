/// <summary>
/// Six neighbour directions from N = 0; First aliases N and Count is six.
/// </summary>
public enum Neighbour
{
    First = N,
    N = 0, 
    NE,
    SE,
    S,
    SW,
    NW,
    Count
};
