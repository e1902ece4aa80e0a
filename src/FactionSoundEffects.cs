/// <summary>
/// Nine per-faction sound kinds, in the same order as the Cartel block of IngameEffectSounds.
/// </summary>
public enum FactionSoundEffects 
{
    Cannon_Fire = 0,
    Cannon_Move,
    Harvest_Power_Last,
    Harvest_Power,
    Harvester_Harvest,
    Structure_Build,
    Transition,
    Unit_Build_More,
    Unit_Build
}
