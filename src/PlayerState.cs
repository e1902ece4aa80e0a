/// <summary>
/// Player values read and written by the native libAI calls in WorldState.
/// </summary>
public struct PlayerState
{
    public int Id;
    public int NumCredits;
    public int NumActiveTaxies;
    public int NumTotalTaxies;
    public DifficultyLevel DifficultyLevel;
}
