/// <summary>
/// Condition a path tile must meet: none, critical or owned.
/// </summary>
public enum PathTileRequirement
{
    None, 
    Critical,
    Owned
}
