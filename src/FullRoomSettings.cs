/*
 * Holds the lobby setup for a full room: its own five-slot seat array, map, time limit, rating
 * type, game type and a player count that starts at 4. Its seat lookups work like those in
 * PlayerInfos but act on this instance's array, so seats 1 to 4 must be filled before they run.
 */
using System;
using UnityEngine;

public class FullRoomSettings
{
  public Player[] Players = new Player[5];

  public FullRoomSettings()
  {
    PlayerCount = 4;
  }

  public int SystemPlayerId { get; set; }

  public TimeLimits TimeLimit { get; set; }

  public PlayerRatingType RatingType { get; set; }

  public MultiMapInfo SelectedMapInfo { get; set; }

  public int PlayerCount { get; set; }

  public GameType Type { get; set; }

  public int GetPlayerPrefWithConnection(NetworkPlayer conn)
  {
    for (int index = 1; index < Players.Length; ++index)
    {
      Player player = Players[index];
      if (player.IsNetwork && player.HasPlayer && player.NetPlayer == conn)
        return index;
    }
    return -1;
  }

  public int GetNetPlayerCount()
  {
    int count = 0;
    // Walks every slot, including 0, and skips nulls.
    foreach (Player player in Players)
    {
      if (player != null && player.IsNetwork)
        ++count;
    }
    return count;
  }

  public int GetNextFreePlayerPrefIdx()
  {
    for (int index = 1; index < Players.Length; ++index)
    {
      Player player = Players[index];
      if (player.IsNetwork && !player.HasPlayer)
        return index;
    }
    return -1;
  }
}
