/// <summary>
/// Time limits whose values equal their numbers; Unlimited is int.MaxValue.
/// </summary>
public enum TimeLimits:int
{
    Limit60 = 60,
    Limit75 = 75,
    Limit90 = 90,
    Unlimited = int.MaxValue
}
