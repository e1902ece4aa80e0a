/*
 * Describes one seat: identity, faction, display name and title, difficulty, role flags, rank,
 * rating group and network connection. Its live game state is fetched from WorldState by Id, lists
 * sort by Rank, and Clone copies every property into a new Player with the same Id.
 */
using System;
using UnityEngine;

public class Player : IComparable<Player>, ICloneable
{
  public Player(int id)
  {
    Id = id;
  }

  public int Id { get; set; }

  public Factions Faction { get; set; }

  public string Name { get; set; }

  public string Title { get; set; }

  public DifficultyLevel Difficulty { get; set; }

  public bool IsPlayed { get; set; }

  public bool IsLocal { get; set; }

  public bool IsNetwork { get; set; }

  public bool IsAlive { get; set; }

  public bool IsSpectator { get; set; }

  public bool IsAi { get; set; }

  public int Rank { get; set; }

  public RatingGroup Rating { get; set; }

  public bool HasPlayer { get; set; }

  public NetworkPlayer NetPlayer { get; set; }

  public bool IsReady { get; set; }

  public PlayerState GetCurrentState()
  {
    return WorldState.GetPlayerState(Id);
  }

  public bool IsLocalPlayer()
  {
    // The system player counts as local whatever its flags say; any other seat must be local and
    // not AI.
    if (Id != SystemPlayer.PlayerId)
      return IsLocal && !IsAi;
    return true;
  }

  public int CompareTo(Player player)
  {
    // Sorting therefore puts the lowest Rank first; Ranks 1 and 3 compare as -2.
    return Rank - player.Rank;
  }

  public object Clone()
  {
    return new Player(Id) { Faction = Faction, Name = Name, Title = Title, Difficulty = Difficulty, IsPlayed = IsPlayed, IsLocal = IsLocal, IsNetwork = IsNetwork, IsAlive = IsAlive, IsSpectator = IsSpectator, IsAi = IsAi, Rank = Rank, Rating = Rating, HasPlayer = HasPlayer, NetPlayer = NetPlayer, IsReady = IsReady };
  }
}
