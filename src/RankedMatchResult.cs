using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Multi-player Elo: the list order is the finishing order, first place first.
/// </summary>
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

  /// <summary>
  /// Each pair counts as one game; the higher-placed player wins. Example: two players at equal
  /// effective rating, the winner gains 20·0.5 = 10.
  /// </summary>
  private void CalculateUpdatedPlayerRatings()
  {
    UpdatedPlayerRatings.Clear();
    for (int index = 0; index < InitialPlayerRatings.Count; ++index)
    {
      float num1 = (float) InitialPlayerRatings[index].Rating;
      for (int index1 = 0; index1 < index; ++index1)
      {
        float num2 = CalculateWinProbabilityEstimate(InitialPlayerRatings[index], InitialPlayerRatings[index1]);
        // A loss against each player placed above: gains 0 minus the expected score.
        num1 += 20f * (0.0f - num2);
      }
      for (int index1 = index + 1; index1 < InitialPlayerRatings.Count; ++index1)
      {
        float num2 = CalculateWinProbabilityEstimate(InitialPlayerRatings[index], InitialPlayerRatings[index1]);
        num1 += 20f * (1f - num2);
      }
      // First and last places gain 1 confidence, middle places gain 2, capped at 100.
      int num3 = index == 0 || index == InitialPlayerRatings.Count - 1 ? 1 : 2;
      int num4 = Mathf.Min(InitialPlayerRatings[index].Confidence + num3, 100);
      int num5 = 0;
      // Ratings never go below 0.
      if ((double) num1 > 0.0)
        num5 = (int) Mathf.Round(num1);
      int num6 = InitialPlayerRatings[index].MatchesPlayed + 1;
      UpdatedPlayerRatings.Add(new PlayerRating(InitialPlayerRatings[index].PlayerId, num5, num4, num6));
    }
    HasUpdatedRatings = true;
  }

  private float CalculateWinProbabilityEstimate(PlayerRating winnerRating, PlayerRating loserRating)
  {
    // Uses effective ratings, so low confidence lowers a player's weight in the estimate.
    return (float) (1.0 / (1.0 + Mathf.Pow(10f, (float) (loserRating.GetEffectiveRating() - winnerRating.GetEffectiveRating()) / 400f)));
  }
}
