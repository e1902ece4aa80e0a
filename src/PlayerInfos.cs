/*
 * Keeps the game-wide seat table: five slots, of which setup fills 1 to 4 with Ids equal to their
 * slot index. Queries either walk seats 1 to 4 in order and dereference each one, so those seats
 * must be set, or walk all five slots and skip nulls. The "next" queries start from WorldState's
 * active index and wrap with modulo. SetupForCampaign and SetupForTutorial set SystemPlayer's id
 * and faction first, because each seat's name, title and AI flag depend on it, and Shuffle
 * reorders seats while keeping each Id equal to its slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class PlayerInfos
{
  public static Player[] Players = new Player[5];
  public static string NetworkMasterGUID;

  public static Player GetCurrentPlayer()
  {
    int activePlayerIndex = WorldState.GetActivePlayerIndex();
    // The active index is used as a slot index directly, so it must lie between 0 and 4.
    return Players[activePlayerIndex];
  }

  public static bool IsCurrentPlayerLocal()
  {
    Player currentPlayer = GetCurrentPlayer();
    if (currentPlayer == null)
      return false;
    // Uses the same rule as Player.IsLocalPlayer: the system player is local whatever its flags
    // say.
    if (currentPlayer.Id != SystemPlayer.PlayerId)
      return currentPlayer.IsLocal && !currentPlayer.IsAi;
    return true;
  }

  public static Player GetLocalNonSystemPlayer()
  {
    List<Player> playerList = new List<Player>();
    int activePlayerIndex = WorldState.GetActivePlayerIndex();
    for (int index = 1; index < Players.Length; ++index)
    {
      Player player = Players[index];
      if (player.Id != SystemPlayer.PlayerId && player.IsLocal && !player.IsAi)
      {
        // Comparing Id with the active index relies on Id matching the slot. With the system
        // player at seat 1 and local humans at seats 2 and 3, active 3 returns seat 3 and active 4
        // returns seat 2.
        if (player.Id == activePlayerIndex)
          return player;
        playerList.Add(player);
      }
    }
    if (playerList.Count <= 0)
      return null;
    return playerList[0];
  }

  public static List<Player> GetLocalNonSystemPlayers()
  {
    List<Player> playerList = new List<Player>();
    for (int index = 1; index < Players.Length; ++index)
    {
      Player player = Players[index];
      if (player.Id != SystemPlayer.PlayerId && player.IsLocal && !player.IsAi)
        playerList.Add(player);
    }
    return playerList;
  }

  public static Player GetNextPlayer()
  {
    Player player = null;
    int start = WorldState.GetActivePlayerIndex() + 1;
    // Begins one past the active slot and visits all five slots, the active one last; with active
    // 4 the order is 0, 1, 2, 3, 4.
    for (int index = start; index < Players.Length + start; ++index)
    {
      Player candidate = Players[index % Players.Length];
      if (candidate != null)
      {
        player = candidate;
        break;
      }
    }
    return player;
  }

  public static Player GetNextLocalPlayer()
  {
    Player player = null;
    int activePlayerIndex = WorldState.GetActivePlayerIndex();
    // The scan stops at the first local human seat in the wrap order.
    for (int index = activePlayerIndex; index < Players.Length + activePlayerIndex && player == null; ++index)
    {
      Player candidate = Players[index % Players.Length];
      if (candidate != null && candidate.IsLocal && !candidate.IsAi)
        player = candidate;
    }
    return player;
  }

  public static Player GetNextAlivePlayer()
  {
    Player player = null;
    int start = WorldState.GetActivePlayerIndex() + 1;
    // start is negative only when the active index is -2 or lower; an active index of -1 scans
    // from slot 0.
    if (start < 0)
      return player;
    for (int index = start; index < Players.Length + start && player == null; ++index)
    {
      Player candidate = Players[index % Players.Length];
      if (candidate != null && candidate.IsAlive)
        player = candidate;
    }
    return player;
  }

  public static Player GetNextAliveLocalPlayer()
  {
    Player player = null;
    int activePlayerIndex = WorldState.GetActivePlayerIndex();
    if (activePlayerIndex < 0)
      return player;
    // This scan starts at the active slot itself, so an alive local human who is active is
    // returned first.
    for (int index = activePlayerIndex; index < Players.Length + activePlayerIndex && player == null; ++index)
    {
      Player candidate = Players[index % Players.Length];
      if (candidate != null && candidate.IsLocal && (!candidate.IsAi && candidate.IsAlive))
        player = candidate;
    }
    return player;
  }

  public static int GetAliveLocalPlayerCount()
  {
    int num = 0;
    for (int index = 1; index < Players.Length; ++index)
    {
      Player player = Players[index];
      // AI seats are not excluded here, and campaign setup marks every seat as local.
      if (player != null && player.IsLocal && (player.Id != SystemPlayer.PlayerId && player.IsAlive))
        ++num;
    }
    return num;
  }

  public static Player FindPlayerByFaction(Factions faction)
  {
    for (int index = 1; index < Players.Length; ++index)
    {
      Player player = Players[index];
      // When several seats share a faction, the lowest seat wins.
      if (player.Faction == faction)
        return player;
    }
    return null;
  }

  public static int GetNetPlayerCount()
  {
    int num = 0;
    foreach (Player player in Players)
    {
      if (player != null && player.IsNetwork)
        ++num;
    }
    return num;
  }

  public static int GetActiveNetPlayerCount()
  {
    int num = 0;
    foreach (Player player in Players)
    {
      if (player != null && player.IsNetwork && player.HasPlayer)
        ++num;
    }
    return num;
  }

  public static int GetActiveNetPlayerNoSpectatorCount()
  {
    int num = 0;
    foreach (Player player in Players)
    {
      if (player != null && player.IsNetwork && (player.HasPlayer && !player.IsSpectator))
        ++num;
    }
    return num;
  }

  /// <summary>
  /// Returns the slot of the skip-th active network seat, counting from 1, so skip 0 or 1 gives the
  /// first one. With active seats at 1, 3 and 4, skip 2 gives 3.
  /// </summary>
  public static int GetNextActiveNetPlayer(int skip)
  {
    for (int index = 1; index < Players.Length; ++index)
    {
      Player player = Players[index];
      if (player.IsNetwork && player.HasPlayer)
      {
        --skip;
        if (skip <= 0)
          return index;
      }
    }
    return -1;
  }

  public static int GetNextFreePlayerPrefIdx()
  {
    for (int index = 1; index < Players.Length; ++index)
    {
      Player player = Players[index];
      if (player.IsNetwork && !player.HasPlayer)
        return index;
    }
    return -1;
  }

  public static int GetPlayerPrefWithConnection(NetworkPlayer conn)
  {
    for (int index = 1; index < Players.Length; ++index)
    {
      Player player = Players[index];
      if (player.IsNetwork && player.HasPlayer && player.NetPlayer == conn)
        return index;
    }
    return -1;
  }

  public static void SetupForCampaign(CampaignMapInfo info)
  {
    // If no seat is Human, humanIdx is -1 and the faction lookup throws.
    int humanIdx = info.PlayerTypes.FindIndex(pt => pt == DifficultyLevel.Human);
    // PlayerTypes is 0-based while seats start at 1, hence the +1 here and the index - 1 below.
    SystemPlayer.PlayerId = humanIdx + 1;
    SystemPlayer.Faction = info.FactionAssignments[humanIdx];
    for (int index = 1; index < Players.Length; ++index)
    {
      Player player = Players[index] = new Player(index);
      Factions faction;
      // Seats past the end of FactionAssignments get Freemen and are marked neither played nor
      // alive; with three assignments, seat 4 is such a filler.
      if (info.FactionAssignments.Count < index)
        faction = Factions.Freemen;
      else
        faction = info.FactionAssignments[index - 1];
      player.Faction = faction;
      string name;
      if (index != SystemPlayer.PlayerId)
        name = Localizer.Localize("Label_CpuPlayer");
      else
        name = SystemPlayer.GetName();
      player.Name = name;
      DifficultyLevel difficultyLevel;
      if (info.PlayerTypes.Count < index)
        difficultyLevel = DifficultyLevel.Beginner;
      else
        difficultyLevel = info.PlayerTypes[index - 1];
      player.Difficulty = difficultyLevel;
      string title;
      if (index != SystemPlayer.PlayerId)
        title = Localizer.Localize(string.Format("Button_{0}", player.Difficulty));
      else
        title = SystemPlayer.GetTitle();
      player.Title = title;
      Players[index].IsPlayed = info.FactionAssignments.Count >= index;
      Players[index].IsLocal = true;
      Players[index].IsNetwork = false;
      Players[index].IsAlive = info.FactionAssignments.Count >= index;
      Players[index].IsSpectator = false;
      Players[index].IsAi = SystemPlayer.PlayerId != index;
      // Every seat starts at the same Rank of 5.
      Players[index].Rank = 5;
    }
  }

  public static void SetupForTutorial(TutorialMapInfo info)
  {
    // Seat 1 always belongs to the human here and takes the first faction assignment.
    SystemPlayer.PlayerId = 1;
    SystemPlayer.Faction = info.FactionAssignments[0];
    for (int index = 1; index < Players.Length; ++index)
    {
      Player player = Players[index] = new Player(index);
      Factions faction;
      if (info.FactionAssignments.Count < index)
        faction = Factions.Freemen;
      else
        faction = info.FactionAssignments[index - 1];
      player.Faction = faction;
      string name;
      if (index != SystemPlayer.PlayerId)
        name = Localizer.Localize("Label_CpuPlayer");
      else
        name = SystemPlayer.GetName();
      player.Name = name;
      // The system player is Human and the others are Beginner.
      Players[index].Difficulty = index != SystemPlayer.PlayerId ? DifficultyLevel.Beginner : DifficultyLevel.Human;
      string title;
      if (index != SystemPlayer.PlayerId)
        title = Localizer.Localize(string.Format("Button_{0}", player.Difficulty));
      else
        title = SystemPlayer.GetTitle();
      player.Title = title;
      Players[index].IsPlayed = info.FactionAssignments.Count >= index;
      Players[index].IsLocal = true;
      Players[index].IsNetwork = false;
      Players[index].IsAlive = info.FactionAssignments.Count >= index;
      Players[index].IsSpectator = false;
      Players[index].IsAi = SystemPlayer.PlayerId != index;
      Players[index].Rank = 5;
    }
  }

  public static void SetupForMulti()
  {
  }

  public static int Shuffle(Factions systemPlayerFaction, int count)
  {
    // keepChance rises before each roll, so the swap chance is 50% for seat 1 and 25% for seat 2.
    // Because the float roll can reach 1, a seat from 3 on swaps only on a roll of exactly 1.0.
    float keepChance = 0.25f;
    for (int index1 = 1; index1 < count + 1; ++index1)
    {
      keepChance += 0.25f;
      // The count > 1 guard stops the redraw loop below from spinning forever when there is a
      // single seat.
      if (count > 1 && UnityEngine.Random.Range(0.0f, 1f) >= keepChance)
      {
        int index3;
        // Draws again until the target differs from index1, so a lone seat is never swapped.
        for (index3 = index1; index3 == index1; index3 = UnityEngine.Random.Range(1, count + 1))
          ;
        Player player = Players[index1];
        Players[index1] = Players[index3];
        Players[index3] = player;
        // Ids are rewritten so they keep matching their slot after the swap; a later pass can move
        // an already swapped seat again.
        Players[index1].Id = index1;
        Players[index3].Id = index3;
      }
    }
    for (int index = 1; index < count + 1; ++index)
    {
      // Returns the new slot of the first seat holding the system player's faction, or -1 if none
      // does.
      if (Players[index].Faction == systemPlayerFaction)
        return index;
    }
    return -1;
  }
}
