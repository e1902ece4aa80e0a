/// <summary>
/// Player difficulty: three AI levels, then Human, with Count equal to four.
/// </summary>
public enum DifficultyLevel
{
    Beginner,
    Skilled,
    Expert,
    Human,
    Count
}
