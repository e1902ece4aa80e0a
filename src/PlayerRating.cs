/*
 * Holds one rating entry: a score, a confidence percentage and a match count, which start at 1000,
 * 80 and 0. ToString writes "rating;confidence;matches", and the string constructor reads that
 * same form back, leaving PlayerId at 0 because it isn't written.
 */
using System;

public class PlayerRating
{
  public const int InitialRating = 1000;
  public const int InitialConfidence = 80;

  public PlayerRating()
  {
    Rating = InitialRating;
    Confidence = InitialConfidence;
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

  public PlayerRating(string serialized)
  {
    string[] fields = serialized.Split(new char[1]
    {
      ';'
    }, StringSplitOptions.RemoveEmptyEntries);
    Rating = int.Parse(fields[0]);
    Confidence = int.Parse(fields[1]);
    MatchesPlayed = int.Parse(fields[2]);
  }

  public int PlayerId { get; set; }

  public int Rating { get; set; }

  public int Confidence { get; set; }

  public int MatchesPlayed { get; set; }

  public int GetEffectiveRating()
  {
    // Scales the score by confidence, so a score of 1000 at confidence 80 gives 800.
    return (int) Math.Round(Rating * (Confidence / 100f));
  }

  public override string ToString()
  {
    return string.Format("{0};{1};{2}", Rating, Confidence, MatchesPlayed);
  }
}
