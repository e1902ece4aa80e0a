/// <summary>
/// Four taxi flight sounds numbered from zero, then a general rumble.
/// </summary>
public enum Ingame1DSounds 
{
    Cartel_Taxy_Fly = 0,
    Empire_Taxy_Fly,
    Kangaroo_Taxy_Fly,
    Pirates_Taxy_Fly,
    General_Rumble,
}
