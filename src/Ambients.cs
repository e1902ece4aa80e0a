/// <summary>
/// Twelve ambient variants numbered from zero: grass by day and by night, then rock and snow by day
/// only.
/// </summary>
public enum Ambients 
{
    Grass_Day_1 = 0,
    Grass_Day_2,
    Grass_Day_3,
    Grass_Night_1,
    Grass_Night_2,
    Grass_Night_3,
    Rock_Day_1,
    Rock_Day_2,
    Rock_Day_3,
    Snow_Day_1,
    Snow_Day_2,
    Snow_Day_3,
}
