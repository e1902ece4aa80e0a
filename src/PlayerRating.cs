using System;

public class PlayerRating
{
  public const int InitialRating = 1000;
  public const int InitialConfidence = 80;

  public PlayerRating()
  {
    Rating = 1000;
    Confidence = 80;
    MatchesPlayed = 0;
  }

  public PlayerRating(int playerId, int rating, int confidence, int matchesPlayed)
    : this(rating, confidence, matchesPlayed)
  {
    PlayerId = playerId;
  }

  public PlayerRating(int rating, int confidence, int matchesPlayed)
  {
    Rating = rating;
    Confidence = confidence;
    MatchesPlayed = matchesPlayed;
  }

  /// <summary>
  /// Expects "rating;confidence;matches"; fewer fields or bad numbers throw.
  /// </summary>
  public PlayerRating(string serialized)
  {
    string[] strArray = serialized.Split(new char[1]
    {
      ';'
    }, StringSplitOptions.RemoveEmptyEntries);
    Rating = int.Parse(strArray[0]);
    Confidence = int.Parse(strArray[1]);
    MatchesPlayed = int.Parse(strArray[2]);
  }

  public int PlayerId { get; set; }

  public int Rating { get; set; }

  public int Confidence { get; set; }

  public int MatchesPlayed { get; set; }

  /// <summary>
  /// Scales rating by confidence as a percent. Example: 1000 at 80 gives 800.
  /// </summary>
  public int GetEffectiveRating()
  {
    // Float arithmetic, then banker's rounding by Math.Round.
    return (int) Math.Round((double) ((float) Rating * ((float) Confidence / 100f)));
  }

  public override string ToString()
  {
    return string.Format("{0};{1};{2}", (object) Rating, (object) Confidence, (object) MatchesPlayed);
  }
}
