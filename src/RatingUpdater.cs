/*
 * After a match, decides whether it counts as ranked and, if so, recomputes the played seats'
 * ratings. Seats sorted by Rank form the finishing order. Their entries for the slot that matches
 * the played-seat count go through RankedMatchResult, and each result is written back to the seat
 * whose Id equals the result's PlayerId. For the system player, the new values are also sent to
 * the server.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RatingUpdater
{
  private bool IsRankedMatch()
  {
    Player[] players = PlayerInfos.Players;
    for (int index = 0; index < players.Length; ++index)
    {
      Player player = players[index];
      // A played seat that is AI, or local but not the system player, makes the match unranked
      // unless it is a network seat.
      if (player != null && player.IsPlayed && (player.IsAi || player.IsLocal && player.Id != SystemPlayer.PlayerId) && !player.IsNetwork)
        return false;
    }
    return true;
  }

  private List<Player> GetPlayersSortedByGameOverRank()
  {
    List<Player> sortedPlayers = new List<Player>(PlayerInfos.Players).FindAll(p =>
    {
      if (p != null)
        return p.IsPlayed;
      return false;
    });
    sortedPlayers.Sort();
    return sortedPlayers;
  }

  private int GetNumPlayedPlayerCount()
  {
    return new List<Player>(PlayerInfos.Players).FindAll(p =>
    {
      if (p != null)
        return p.IsPlayed;
      return false;
    }).Count;
  }

  public static PlayerRatingType GetPlayerRatingType(int numPlayers)
  {
    if (numPlayers < 2 || numPlayers > 4)
      throw new NotSupportedException(string.Format("GetPlayerRatingType - numPlayers: {0}", numPlayers));
    // Maps 2, 3 and 4 players to slots 0, 1 and 2 of a RatingGroup; any other count throws.
    return (PlayerRatingType) (numPlayers - 2);
  }

  private Player FindById(List<Player> players, int id)
  {
    foreach (Player player in players)
    {
      if (player.Id == id)
        return player;
    }
    return null;
  }

  public void PlayerRatingUpdate()
  {
    bool isRankedMatch = IsRankedMatch();
    Debug.Log(string.Format("PlayerRatingUpdate - isRanked: {0}", isRankedMatch));
    if (!isRankedMatch)
      return;
    List<Player> sortedPlayers = GetPlayersSortedByGameOverRank();
    PlayerRatingType playerRatingType = GetPlayerRatingType(GetNumPlayedPlayerCount());
    Debug.Log(string.Format("RatingType: {0}", playerRatingType));
    RankedMatchResult rankedMatchResult = new RankedMatchResult();
    for (int index = 0; index < sortedPlayers.Count; ++index)
    {
      if (sortedPlayers[index] != null && sortedPlayers[index].Rating != null)
        rankedMatchResult.AddPlayer(sortedPlayers[index].Rating.Ratings[(int) playerRatingType]);
    }
    Debug.Log("Before:");
    foreach (PlayerRating playerRating in rankedMatchResult.InitialPlayerRatings)
      Debug.Log(string.Format(" -{0}", playerRating));
    List<PlayerRating> updatedPlayerRatings = rankedMatchResult.GetUpdatedPlayerRatings();
    Debug.Log("After:");
    foreach (PlayerRating playerRating in updatedPlayerRatings)
      Debug.Log(string.Format(" -{0}", playerRating));
    for (int index = 0; index < updatedPlayerRatings.Count; ++index)
    {
      PlayerRating updatedRating = updatedPlayerRatings[index];
      if (updatedRating != null)
      {
        Player player = FindById(sortedPlayers, updatedRating.PlayerId);
        if (player != null && player.IsPlayed)
        {
          if (player.Rating == null)
          {
            Debug.LogWarning(string.Format("Rating for player {0} null.", player.Id));
          }
          else
          {
            // The average below is read after storing the new entry, so it already includes this
            // match.
            player.Rating.Ratings[(int) playerRatingType] = updatedRating;
            if (player.Id == SystemPlayer.PlayerId)
            {
              int averageEffectiveRating = player.Rating.GetAverageEffectiveRating();
              SystemPlayer.UpdateRating(averageEffectiveRating);
              SystemPlayer.UpdateRating(playerRatingType, updatedRating);
            }
          }
        }
      }
    }
  }
}
