/// <summary>
/// Three cannon effect directions, in the same order as the Pirates cannon fire sounds.
/// </summary>
public enum PiratesCannonEffects
{
    Back,
    Front,
    Side
};
