/// <summary>
/// Two info kinds: Campaign is zero and Tutorial is one.
/// </summary>
public enum InfoTypes { Campaign, Tutorial };
