using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

/// <summary>The computer player, elimination, victory, results and achievements: custom
/// battles of Alice (Freemen) against computer seats, started from the main menu.</summary>
public class EndGameTests
{
    /// <summary>The custom battle screen, with the player named Alice. As at the start of the
    /// program, no battle settings are kept from an earlier game and the trophies still to earn are
    /// read from the (new) prefs; the game reads them once, at its start.</summary>
    private static void Open(int trophiesOwned = 0)
    {
        CreateBattle.LastRoomSettings = null;
        Game.Start("MainMenu");
        PlayerPrefs.SetInt("Achievements", trophiesOwned);
        Achievements.ListenedAchievments.Clear();
        Achievements.LoadAchievements();
        Game.Do("tap btn_CreateBattle");
    }

    /// <summary>Alice against the computer seats given as "Strength Side" (e.g. "Expert C"), in
    /// slots 2, 3, 4, on the first map for that many seats; waits through the fly-over. The seed
    /// decides the order of the seats and the computer's choices.</summary>
    private static void Battle(int seed, params string[] cpus)
    {
        Battle(seed, null, cpus);
    }

    /// <summary>The same, with something done during the fly-over, before the first turn.</summary>
    private static void Battle(int seed, System.Action atStart, params string[] cpus)
    {
        for (int i = 0; i < cpus.Length; i++)
        {
            string[] cpu = cpus[i].Split(' ');
            Game.Do("tap Slot" + (i + 2) + "/BigState(Clone)/btn_BigState", "tap rBtn_Comp", "tap rBtn_" + cpu[0], "tap btn_" + cpu[1]);
        }
        Game.Do("tap rBtn_Map1", "tap rBtn_60");
        UnityEngine.Random.seed = seed;
        Game.Do("tap btn_JoinQueue", "wait 2");
        Assert.True(CameraAnimControl.Instance.IsInStartCamAnim);
        if (atStart != null)
            atStart();
        Game.Do("wait 6");
        Assert.Equal(cpus.Length + 1, PlayerInfos.Players.Count(p => p != null && p.IsPlayed));
    }

    [Fact]
    public void ComputerSeatsOfEachStrengthPlayLegalMovesAndEndTheirTurnsWithTwoThreeAndFourSeats()
    {
        List<KeyValuePair<int, Action>> played = new List<KeyValuePair<int, Action>>();
        List<string> refused = new List<string>();
        OnAfterActionDelegate record = (action, seat, next, ok) =>
        {
            played.Add(new KeyValuePair<int, Action>(seat, action));
            if (!ok)
                refused.Add(action.ActionType + " of seat " + seat);
        };
        NativeWrapper.OnAfterActionExecuted += record;
        try
        {
            foreach (string[] cpus in new[] { new[] { "Beginner C" }, new[] { "Skilled C", "Expert E" }, new[] { "Beginner C", "Skilled E", "Expert P" } })
            {
                Open();
                Battle(1, cpus);
                WaitForTurn(Me);
                played.Clear();
                EndTurn();
                // Each computer seat played in turn, each with moves of its own and one end turn last.
                int[] order = played.Select(p => p.Key).Distinct().ToArray();
                Assert.Equal(cpus.Length + 1, order.Length);
                Assert.Equal(Me, order[0]);
                foreach (int seat in order.Skip(1))
                {
                    Player cpu = PlayerInfos.Players[seat];
                    Assert.True(cpu.IsAi);
                    List<ActionTypes> moves = played.Where(p => p.Key == seat).Select(p => p.Value.ActionType).ToList();
                    Assert.True(moves.Count > 1, cpu.Difficulty + " seat " + seat + " only ended its turn");
                    Assert.Equal(ActionTypes.EndTurn, moves.Last());
                    Assert.Equal(1, moves.Count(m => m == ActionTypes.EndTurn));
                }
                Assert.Empty(refused);
            }
        }
        finally
        {
            NativeWrapper.OnAfterActionExecuted -= record;
        }
    }

    /// <summary>Alice's last move: three carriers land on the seat's tiles, each with as many
    /// walkers as defend it (a tie captures).</summary>
    private static void TakeAllTilesOf(int seat)
    {
        List<Tile> targets = Tiles(seat);
        List<Tile> sources = Tiles(Me).OrderByDescending(t => t.activeWalkers).ToList();
        Assert.True(targets.Count <= 3);
        PlayerState state = WorldState.GetPlayerState(Me);
        state.NumActiveTaxies = state.NumTotalTaxies = 3;
        WorldState.SetPlayerState(state);
        foreach (Tile target in targets.OrderByDescending(t => t.walkers))
        {
            Tile source = sources.First(s => s.activeWalkers >= Mathf.Max(1, target.walkers));
            sources.Remove(source);
            Map.actualMap.ExecuteAction(Action.CreateActionUseTaxi(Mathf.Max(1, target.walkers), source.TileIndex, target.TileIndex));
        }
    }

    [Fact]
    public void AWonBattleShowsVictoryThenTheResultsStoresItsAchievementsAndTitleAndPlaysAgain()
    {
        // Every trophy but one is owned: the win earns DaylightSaving (no turn ran out of time),
        // the last one, and with it the Medalist title.
        Open(0xfff & ~(1 << (int)eAchievementType.DaylightSaving));
        Battle(5, "Expert C");
        Assert.Equal(1, Me);
        WaitForTurn(Me);
        TakeAllTilesOf(2);
        for (int i = 0; i < 60 && Label("VictoryScreen(Clone)/lbl_Result") == null; i++)
            Game.Do("wait 1");
        Assert.Equal(Localizer.Localize("Label_Victory"), Label("VictoryScreen(Clone)/lbl_Result"));
        Assert.Equal("Alice", Label("VictoryScreen(Clone)/lbl_Name"));
        Assert.Equal(0xfff, PlayerPrefs.GetInt("Achievements"));
        Assert.Contains(eTitles.Medalist, Titles.GetPlayerTitles());

        Game.Do("wait 5");
        Assert.Equal(VisibilityManager.vMULTI_RESULT, VisibilityManager.Instance.VisibilityMask);
        Assert.Equal("Winner", Label("slot0/MultiResultElement(Clone)/lbl_Pos"));
        Assert.Equal("Alice", Label("slot0/MultiResultElement(Clone)/lbl_Name"));
        Assert.Equal("2", Label("slot1/MultiResultElement(Clone)/lbl_Pos"));
        Assert.Equal("Computer", Label("slot1/MultiResultElement(Clone)/lbl_Name"));
        Assert.Equal("Play Again", Game.Text("btn_JQ"));
        Game.Do("tap btn_JQ", "wait 1");
        Assert.Equal("CreateBattleScreen", Engine.CurrentScene);
        Assert.Equal(2, CreateBattle.LastRoomSettings.lPlayerDatas.Count);
    }

    [Fact]
    public void TheComputerTakingAlicesLastTileEliminatesHerShowsTheDefeatAndTheResultsLeadToTheMenu()
    {
        Open();
        Battle(1, "Expert C");
        WaitForTurn(Me);
        // The computer seat gets the means to end the game within a few rounds.
        int cpu = 3 - Me;
        PlayerState state = WorldState.GetPlayerState(cpu);
        state.NumCredits = 1000;
        state.NumActiveTaxies = state.NumTotalTaxies = 3;
        WorldState.SetPlayerState(state);
        for (int i = 0; i < 300 && Label("EliminatedScreen(Clone)/lbl_Result") == null; i++)
        {
            if (WorldState.GetActivePlayerIndex() == Me && !Map.actionManager.IsRunning)
                Game.Do("tap endTurn/btn_EndTurn", "tap endTurn/btn_Ok");
            Game.Do("wait 1");
        }
        // The defeat shows the winner.
        Assert.Equal(Localizer.Localize("Label_Eliminated"), Label("EliminatedScreen(Clone)/lbl_Result"));
        Assert.Equal("Computer", Label("EliminatedScreen(Clone)/lbl_Name"));
        Assert.Equal(cpu, WorldStateQuery.GetWinnerPlayerIndex());
        Assert.Empty(Tiles(Me));
        Assert.False(PlayerInfos.Players[Me].IsAlive);

        Game.Do("wait 5");
        Assert.Equal("Winner", Label("slot0/MultiResultElement(Clone)/lbl_Pos"));
        Assert.Equal("Computer", Label("slot0/MultiResultElement(Clone)/lbl_Name"));
        Assert.Equal("2", Label("slot1/MultiResultElement(Clone)/lbl_Pos"));
        Assert.Equal("Alice", Label("slot1/MultiResultElement(Clone)/lbl_Name"));
        Assert.False(Achievements.GetAchievementState(eAchievementType.DaylightSaving));
        Game.Do("tap btn_RtM", "wait 1");
        Assert.Equal("MainMenu", Engine.CurrentScene);
        Assert.Null(CreateBattle.LastRoomSettings);
    }

    [Fact]
    public void AliceTakingTheLastTilesOfOneOfTwoComputerSeatsLootsItWithNoTilesLeftSoNoUseItWiselyAndTheGameGoesOn()
    {
        // Alice plays first; the last seat holds a carrier from the start.
        Open();
        Battle(5, () =>
        {
            PlayerState start = WorldState.GetPlayerState(3);
            start.NumActiveTaxies = start.NumTotalTaxies = 1;
            WorldState.SetPlayerState(start);
        }, "Skilled C", "Expert E");
        Assert.Equal(1, Me);
        WaitForTurn(Me);
        int credits = WorldState.GetPlayerState(Me).NumCredits, loot = WorldState.GetPlayerState(3).NumCredits;
        Assert.True(loot > 0);
        TakeAllTilesOf(3);
        for (int i = 0; i < 60 && Label("EliminatedScreen(Clone)/lbl_Result") == null; i++)
            Game.Do("wait 1");
        Assert.Equal("Computer", Label("EliminatedScreen(Clone)/lbl_Name"));
        Assert.Equal(PlayerInfos.Players[3].Title, Label("EliminatedScreen(Clone)/lbl_Title"));
        Assert.False(PlayerInfos.Players[3].IsAlive);
        Assert.Equal(-1, WorldStateQuery.GetWinnerPlayerIndex());
        Assert.Equal(credits + loot, WorldState.GetPlayerState(Me).NumCredits);

        // After the screen, the loot panel: the credits and carriers that came with the win and
        // the tiles that were left (none: Alice took them all). UseItWisely wants looted tiles too.
        Game.Do("wait 5");
        Assert.Null(Label("EliminatedScreen(Clone)/lbl_Result"));
        Assert.Equal(loot.ToString(), Label("lootPc/lbl_Money"));
        Assert.Equal("1x", Label("lootPc/lbl_Taxies"));
        Assert.Equal("0x", Label("lootPc/lbl_Tiles"));
        Assert.False(Achievements.GetAchievementState(eAchievementType.UseItWisely));
        Assert.Equal(VisibilityManager.vINGAME_HUD, VisibilityManager.Instance.VisibilityMask);

        // The next turns pass the eliminated seat by.
        Game.Do("wait 5", "tap endTurn/btn_EndTurn", "tap endTurn/btn_Ok", "wait 3");
        Assert.Equal(2, WorldState.GetActivePlayerIndex());
        WaitForTurn(Me);
    }

    [Fact]
    public void OnTheTouchHudTheEliminatedSeatsPanelLeavesTheStackFromTheBottomSlotToo()
    {
        // Alice plays first, so the last seat's panel is at the bottom of the stack.
        Open();
        GfxSettings.HudMode = eHudMode.touch;
        Battle(5, "Skilled C", "Expert E");
        Assert.Equal(1, Me);
        WaitForTurn(Me);
        string panel = "PlayerPanel" + PlayerInfos.Players[3].Faction + "(Clone)";
        Assert.NotNull(Find(panel));
        TakeAllTilesOf(3);
        for (int i = 0; i < 60 && PlayerInfos.Players[3].IsAlive; i++)
            Game.Do("wait 1");
        Game.Do("wait 5");
        Assert.Null(Find(panel));
    }
}
