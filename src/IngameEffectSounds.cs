/// <summary>
/// Effect sounds numbered from zero in per-faction blocks, followed by tile, unit and shell sounds.
/// The Cartel, Empire and Kangaroo blocks have nine entries each, in FactionSoundEffects order, and
/// start at 0, 9 and 18. The Pirates block has eleven entries, with three cannon fire variants, so
/// it spans 27 to 37 and Tile_Broken_SelfCollapse is 38.
/// </summary>
public enum IngameEffectSounds 
{
    Cartel_Cannon_Fire = 0,
    Cartel_Cannon_Move,
    Cartel_Harvest_Power_Last,
    Cartel_Harvest_Power,
    Cartel_Harvester_Harvest,
    Cartel_Structure_Build,
    Cartel_Transition,
    Cartel_Unit_Build_More,
    Cartel_Unit_Build,

    Empire_Cannon_Fire,
    Empire_Cannon_Move,
    Empire_Harvest_Power_Last,
    Empire_Harvest_Power,
    Empire_Harvester_Harvest,
    Empire_Structure_Build,
    Empire_Transition,
    Empire_Unit_Build_More,
    Empire_Unit_Build,

    Kangaroo_Cannon_Fire,
    Kangaroo_Cannon_Move,
    Kangaroo_Harvest_Power_Last,
    Kangaroo_Harvest_Power,
    Kangaroo_Harvester_Harvest,
    Kangaroo_Structure_Build,
    Kangaroo_Transition,
    Kangaroo_Unit_Build_More,
    Kangaroo_Unit_Build,

    Pirates_Cannon_Fire_Back,
    Pirates_Cannon_Fire_Front,
    Pirates_Cannon_Fire_Side,
    Pirates_Cannon_Move,
    Pirates_Harvest_Power_Last,
    Pirates_Harvest_Power,
    Pirates_Harvester_Harvest,
    Pirates_Structure_Build,
    Pirates_Transition,
    Pirates_Unit_Build_More,
    Pirates_Unit_Build,

    Tile_Broken_SelfCollapse,
    Tile_Broken_SelfCollapse2,
    Tile_Broken_SelfCollapse3,
    Tile_Broken_SideCollapse,
    Tile_Broken_SideCollapse2,
    Tile_Broken_SideCollapse3,
    Tile_Critical,
    Tile_Impact_1,
    Tile_Impact_2,
    Transition,
    Unit_Move,
    Unit_Transition,

    Shell
}
