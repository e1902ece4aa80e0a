/*
 * Turns a list of ratings ordered by finish, best first, into updated ratings with an Elo-style
 * pairwise update. Each player is scored as losing to everyone listed before them and beating
 * everyone after, with the odds taken from effective ratings. The results are computed on first
 * request and cached until AddPlayer adds another entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class RankedMatchResult
{
  public const float AdvantageFactor = 400f;
  public const float KFactor = 20f;
  public const int OuterConfidenceIncrease = 1;
  public const int InnerConfidenceIncrease = 2;
  private bool HasUpdatedRatings;
  public List<PlayerRating> InitialPlayerRatings = new List<PlayerRating>();
  private List<PlayerRating> UpdatedPlayerRatings = new List<PlayerRating>();

  public void AddPlayer(PlayerRating player)
  {
    InitialPlayerRatings.Add(player);
    HasUpdatedRatings = false;
  }

  public List<PlayerRating> GetUpdatedPlayerRatings()
  {
    if (!HasUpdatedRatings)
      CalculateUpdatedPlayerRatings();
    return UpdatedPlayerRatings;
  }

  private void CalculateUpdatedPlayerRatings()
  {
    UpdatedPlayerRatings.Clear();
    for (int index = 0; index < InitialPlayerRatings.Count; ++index)
    {
      float rating = InitialPlayerRatings[index].Rating;
      for (int other = 0; other < index; ++other)
      {
        float winProbability = CalculateWinProbabilityEstimate(InitialPlayerRatings[index], InitialPlayerRatings[other]);
        // Against a better finisher the whole expected score is lost: with equal effective ratings
        // p is 0.5, so the rating drops by 10.
        rating += KFactor * (0.0f - winProbability);
      }
      for (int other = index + 1; other < InitialPlayerRatings.Count; ++other)
      {
        float winProbability = CalculateWinProbabilityEstimate(InitialPlayerRatings[index], InitialPlayerRatings[other]);
        // Against a lower finisher the gain is K times (1 - p), so two equal players end at 1010
        // and 990.
        rating += KFactor * (1f - winProbability);
      }
      // First and last place gain 1 confidence and middle places gain 2, capped at 100 on the next
      // line.
      int confidenceIncrease = index == 0 || index == InitialPlayerRatings.Count - 1 ? OuterConfidenceIncrease : InnerConfidenceIncrease;
      int confidence = Mathf.Min(InitialPlayerRatings[index].Confidence + confidenceIncrease, 100);
      int newRating = 0;
      // A rating that falls to zero or below is stored as 0.
      if (rating > 0.0)
        newRating = (int) Mathf.Round(rating);
      int matchesPlayed = InitialPlayerRatings[index].MatchesPlayed + 1;
      UpdatedPlayerRatings.Add(new PlayerRating(InitialPlayerRatings[index].PlayerId, newRating, confidence, matchesPlayed));
    }
    HasUpdatedRatings = true;
  }

  private float CalculateWinProbabilityEstimate(PlayerRating winnerRating, PlayerRating loserRating)
  {
    return (float) (1.0 / (1.0 + Mathf.Pow(10f, (loserRating.GetEffectiveRating() - winnerRating.GetEffectiveRating()) / AdvantageFactor)));
  }
}
