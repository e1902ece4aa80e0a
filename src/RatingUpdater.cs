using System;
using System.Collections.Generic;
using UnityEngine;

public class RatingUpdater
{
  /// <summary>
  /// Unranked when any played seat is an AI or a second local human, and that seat is not
  /// networked.
  /// </summary>
  private bool IsRankedMatch()
  {
    Player[] players = PlayerInfos.Players;
    for (int index = 0; index < players.Length; ++index)
    {
      Player player = players[index];
      if (player != null && player.IsPlayed && (player.IsAi || player.IsLocal && player.Id != SystemPlayer.PlayerId) && !player.IsNetwork)
        return false;
    }
    return true;
  }

  private List<Player> GetPlayersSortedByGameOverRank()
  {
    List<Player> immutable = new List<Player>(PlayerInfos.Players).FindAll((Predicate<Player>) (p =>
    {
      if (p != null)
        return p.IsPlayed;
      return false;
    }));
    // Sorting uses Player.CompareTo, so it goes by ascending Rank, meaning the winner first.
    immutable.Sort();
    return immutable;
  }

  private int GetNumPlayedPlayerCount()
  {
    return new List<Player>(PlayerInfos.Players).FindAll((Predicate<Player>) (p =>
    {
      if (p != null)
        return p.IsPlayed;
      return false;
    })).Count;
  }

  public static PlayerRatingType GetPlayerRatingType(int numPlayers)
  {
    if (numPlayers < 2 || numPlayers > 4)
      throw new NotSupportedException(string.Format("GetPlayerRatingType - numPlayers: {0}", (object) numPlayers));
    // 2, 3 and 4 players map to indexes 0, 1 and 2; other counts throw.
    return (PlayerRatingType) (numPlayers - 2);
  }

  private Player FindById(List<Player> players, int id)
  {
    foreach (Player player in players)
    {
      if (player.Id == id)
        return player;
    }
    return (Player) null;
  }

  public void PlayerRatingUpdate()
  {
    bool isRankedMatch = IsRankedMatch();
    Debug.Log((object) string.Format("PlayerRatingUpdate - isRanked: {0}", (object) isRankedMatch));
    if (!isRankedMatch)
      return;
    List<Player> immutable = GetPlayersSortedByGameOverRank();
    PlayerRatingType playerRatingType = GetPlayerRatingType(GetNumPlayedPlayerCount());
    Debug.Log((object) string.Format("RatingType: {0}", (object) playerRatingType));
    RankedMatchResult rankedMatchResult = new RankedMatchResult();
    for (int index = 0; index < immutable.Count; ++index)
    {
      // Players without a Rating are left out of the calculation entirely.
      if (immutable[index] != null && immutable[index].Rating != null)
        rankedMatchResult.AddPlayer(immutable[index].Rating.Ratings[(int) playerRatingType]);
    }
    Debug.Log((object) "Before:");
    foreach (PlayerRating playerRating in rankedMatchResult.InitialPlayerRatings)
      Debug.Log((object) string.Format(" -{0}", (object) playerRating));
    List<PlayerRating> updatedPlayerRatings = rankedMatchResult.GetUpdatedPlayerRatings();
    Debug.Log((object) "After:");
    foreach (PlayerRating playerRating in updatedPlayerRatings)
      Debug.Log((object) string.Format(" -{0}", (object) playerRating));
    for (int index = 0; index < updatedPlayerRatings.Count; ++index)
    {
      PlayerRating playerRating2 = updatedPlayerRatings[index];
      if (playerRating2 != null)
      {
        // Matches results to players through PlayerRating.PlayerId, which only the four-argument
        // constructor sets.
        Player byId = FindById(immutable, playerRating2.PlayerId);
        if (byId != null && byId.IsPlayed)
        {
          if (byId.Rating == null)
          {
            Debug.LogWarning((object) string.Format("Rating for player {0} null.", (object) byId.Id));
          }
          else
          {
            byId.Rating.Ratings[(int) playerRatingType] = playerRating2;
            if (byId.Id == SystemPlayer.PlayerId)
            {
              // Computed after the new rating is stored, so the average includes this match.
              int averageEffectiveRating = byId.Rating.GetAverageEffectiveRating();
              SystemPlayer.UpdateRating(averageEffectiveRating);
              SystemPlayer.UpdateRating(playerRatingType, playerRating2);
            }
          }
        }
      }
    }
  }
}
