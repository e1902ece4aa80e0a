/// <summary>
/// Four factions, numbered zero to three in this order.
/// </summary>
public enum Factions
{
    Freemen,
    Empire,
    Pirates,
    Cartel
}
