using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// libAI's rules through the game's own wrappers (NativeWrapper, WorldState, WorldStateQuery,
/// WorldTopoQuery, Action), on the real levels or on small levels written in LevelInfo's format.
/// </summary>
public class LibAITests
{
    /// <summary>Tile i (Province_i+1); its counts are active unless idle.</summary>
    private static string T(int i, int layers, int seat, int units = 0, int harv = 0, int bar = 0, int can = 0, int sh = 0, bool idle = false)
    {
        string n(string el, int v) => string.Format("<{0} Value=\"{1}\" Active=\"{2}\"/>", el, v, idle ? 0 : v);
        return string.Format("<Tile Name=\"Province_{0}\"><NrLayers Value=\"{1}\"/><Faction Id=\"{2}\"/>", i + 1, layers, seat)
            + n("NrUnits", units) + n("NrRefineries", harv) + n("NrBarracks", bar) + n("NrCannons", can) + n("NrShells", sh) + "</Tile>";
    }

    private static void Start(params string[] tiles)
    {
        Load("<Record><Map>" + string.Join("", tiles) + "</Map></Record>");
    }

    /// <summary>A bare scene first: no Map of an earlier test may listen to the native calls.</summary>
    private static void Load(string xml)
    {
        Game.Start("Logo");
        NativeWrapper.CurrentGameType = GameType.Multi;
        WorldState.SetTutorialMode(false);
        Assert.Equal(1, NativeWrapper.InitGame(1300, xml));
    }

    private static string Level(string name)
    {
        return (Resources.Load(name) as TextAsset).text;
    }

    private static TileState S(int i)
    {
        return WorldState.GetTileState(i);
    }

    private static PlayerState P(int p)
    {
        return WorldState.GetPlayerState(p);
    }

    private static void SetPlayer(int p, int credits, int taxies = 0)
    {
        WorldState.SetPlayerState(new PlayerState { Id = p, NumCredits = credits, NumActiveTaxies = taxies, NumTotalTaxies = taxies });
    }

    /// <summary>Runs the action; CanExecuteAction must have told what ExecuteAction did.</summary>
    private static bool Do(ActionTypes type, int n, int source = 0, int target = 0)
    {
        Action a = new Action(type, n, source, target);
        bool can = a.CanExecute();
        Assert.Equal(can, NativeWrapper.ExecuteAction(a));
        return can;
    }

    private static void EndTurn(int times = 1)
    {
        for (int i = 0; i < times; i++)
            Assert.True(Do(ActionTypes.EndTurn, 1));
    }

    private static string Alive()
    {
        return string.Join(",", WorldStateQuery.GetAlivePlayers());
    }

    [Fact]
    public void BuildsPayTheirPriceKeepTheirCapsAndWaitForTheOwnersNextTurn()
    {
        // 2p_04: seat 1 holds 14 (5 walkers, armory), 15 and 25; seat 2 holds 95, 106, 107.
        Load(Level("2p_04"));
        Assert.Equal(0, WorldState.GetActivePlayerIndex());
        Assert.False(Do(ActionTypes.BuildHarvester, 1, 15));   // seat 0 plays nothing
        EndTurn();
        Assert.Equal(1, WorldState.GetActivePlayerIndex());
        Assert.Equal(20 + 10, P(1).NumCredits);                // start credits and the first income
        Assert.Equal(new[] { 5, 10, 25, 20, 2, 50 }, new[] { ActionTypes.BuildHarvester, ActionTypes.BuildBarrack,
            ActionTypes.BuildCannon, ActionTypes.BuildShells, ActionTypes.BuildSoldiers, ActionTypes.BuildTaxies }
            .Select(Action.GetActionCostByType));
        Assert.Equal(6, Action.GetActionCost(new Action(ActionTypes.BuildSoldiers, 3, 14)));
        foreach (ActionTypes t in new[] { ActionTypes.Wait, ActionTypes.Cancel, ActionTypes.EnumEnd })
            Assert.False(Do(t, 1, 14, 15));

        Assert.False(Do(ActionTypes.BuildHarvester, 1, 95));   // an enemy tile
        Assert.False(Do(ActionTypes.BuildHarvester, 1, 2));    // a neutral tile
        Assert.True(Do(ActionTypes.BuildHarvester, 1, 15));
        Assert.False(Do(ActionTypes.BuildHarvester, 1, 15));   // one a tile
        Assert.False(Do(ActionTypes.PowerHarvest, 1, 15));     // not active yet
        Assert.True(Do(ActionTypes.BuildBarrack, 1, 15));
        Assert.False(Do(ActionTypes.BuildBarrack, 1, 15));
        Assert.False(Do(ActionTypes.BuildSoldiers, 1, 15));    // its armory is not active yet
        Assert.Equal(15, P(1).NumCredits);
        Action cannon = new Action(ActionTypes.BuildCannon, 1, 25);
        Assert.True(cannon.IsValid());
        Assert.False(cannon.CanAfford());
        Assert.False(Do(ActionTypes.BuildCannon, 1, 25));

        SetPlayer(1, 1000);
        Assert.True(Do(ActionTypes.BuildCannon, 1, 25));
        Assert.False(Do(ActionTypes.BuildCannon, 1, 25));
        Assert.False(Do(ActionTypes.BuildShells, 1, 25));      // its cannon is not active yet
        Assert.False(Do(ActionTypes.BuildSoldiers, 9, 14));    // 8 a tile a turn
        Assert.True(Do(ActionTypes.BuildSoldiers, 5, 14));
        Assert.False(Do(ActionTypes.BuildSoldiers, 4, 14));
        Assert.True(Do(ActionTypes.BuildSoldiers, 3, 14));
        Assert.False(Do(ActionTypes.BuildTaxies, 1, 15));      // needs an active armory
        Assert.True(Do(ActionTypes.BuildTaxies, 1, 14));
        Assert.True(Do(ActionTypes.BuildTaxies, 2, 14));
        Assert.False(Do(ActionTypes.BuildTaxies, 1, 14));      // 3 a seat
        TileState t14 = S(14), t15 = S(15);
        Assert.Equal(new[] { 13, 5, 8, 1, 0, 1, 0, 3, 0 }, new[] { t14.NumTotalSoldiers, t14.NumActiveSoldiers, t14.NumBuiltSoldiersInTurn,
            t15.NumTotalHarvesters, t15.NumActiveHarvesters, t15.NumTotalBarracks, t15.NumActiveBarracks, P(1).NumTotalTaxies, P(1).NumActiveTaxies });
        Assert.Equal(1000 - 25 - 16 - 150, P(1).NumCredits);

        EndTurn();                                              // seat 2's turn activates nothing of seat 1
        Assert.Equal(0, S(15).NumActiveBarracks);
        EndTurn();
        t14 = S(14);
        t15 = S(15);
        Assert.Equal(new[] { 13, 0, 1, 1, 1, 3 }, new[] { t14.NumActiveSoldiers, t14.NumBuiltSoldiersInTurn,
            t15.NumActiveHarvesters, t15.NumActiveBarracks, S(25).NumActiveCannons, P(1).NumActiveTaxies });
        Assert.Equal(2, WorldState.GetNumRound());
        Assert.True(Do(ActionTypes.BuildSoldiers, 3, 14));
        Assert.False(Do(ActionTypes.BuildSoldiers, 1, 14));    // 16 a tile
        Assert.False(Do(ActionTypes.BuildShells, 10, 25));     // 9 a tile
        Assert.True(Do(ActionTypes.BuildShells, 9, 25));
        Assert.Equal(0, S(25).NumActiveShells);
        Assert.False(Do(ActionTypes.UseShells, 1, 25, 26));    // new shells wait a turn
    }

    [Fact]
    public void WalkersMoveThreeStepsFightCaptureAndFlyByCarrier()
    {
        // Seat 1: 24 (10 walkers) and land 25, 14..17, 34; seat 2: 36 (4), 35 (6, armory, cannon, 2 shells), 80 (3).
        Start(T(24, 3, 1, 10), T(25, 2, 1, 16), T(14, 2, 1), T(15, 2, 1), T(16, 2, 1), T(17, 2, 1), T(34, 2, 1, 10),
            T(36, 2, 2, 4), T(35, 2, 2, 6, bar: 1, can: 1, sh: 2), T(23, 2, 0), T(80, 2, 2, 3), T(81, 2, 0));
        EndTurn();
        var reach = WorldTopoQuery.GetQueryResult(QueryTypePerTile.TilesReachableOnFoot, 24).Results.OrderBy(i => i);
        Assert.Equal(new[] { 14, 15, 16, 23, 25, 35, 36 }, reach);
        Assert.False(Do(ActionTypes.MoveSoldiers, 1, 24, 17));  // 4 steps
        Assert.False(Do(ActionTypes.MoveSoldiers, 11, 24, 23)); // more than it has
        Assert.False(Do(ActionTypes.MoveSoldiers, 1, 24, 25));  // over 16 on an own tile
        Assert.False(Do(ActionTypes.MoveSoldiers, 1, 24, 24));
        Assert.False(Do(ActionTypes.MoveSoldiers, 0, 24, 14));
        Assert.False(Do(ActionTypes.MoveSoldiers, 1, 36, 24));  // not the active seat's
        Assert.False(Do(ActionTypes.UseTaxi, 1, 24, 80));       // no carrier

        Assert.True(Do(ActionTypes.MoveSoldiers, 2, 24, 16));
        Assert.Equal(new[] { 8, 2, 0 }, new[] { S(24).NumActiveSoldiers, S(16).NumTotalSoldiers, S(16).NumActiveSoldiers });
        Assert.False(Do(ActionTypes.MoveSoldiers, 1, 16, 17));  // moved walkers wait a turn
        Assert.True(Do(ActionTypes.MoveSoldiers, 3, 24, 36));   // 3 against 4 fails
        Assert.Equal(new[] { 2, 1, 5 }, new[] { S(36).NumPlayerIndex, S(36).NumTotalSoldiers, S(24).NumTotalSoldiers });
        Assert.True(Do(ActionTypes.MoveSoldiers, 1, 24, 36));   // a tie captures
        Assert.Equal(new[] { 1, 0 }, new[] { S(36).NumPlayerIndex, S(36).NumTotalSoldiers });
        Assert.True(Do(ActionTypes.MoveSoldiers, 1, 24, 23));   // a neutral tile
        Assert.Equal(new[] { 1, 1, 0 }, new[] { S(23).NumPlayerIndex, S(23).NumTotalSoldiers, S(23).NumActiveSoldiers });
        Assert.True(Do(ActionTypes.MoveSoldiers, 10, 34, 35));
        TileState t35 = S(35);                                  // buildings and shells stay, inactive
        Assert.Equal(new[] { 1, 4, 0, 1, 0, 1, 0, 2, 0 }, new[] { t35.NumPlayerIndex, t35.NumTotalSoldiers, t35.NumActiveSoldiers,
            t35.NumTotalBarracks, t35.NumActiveBarracks, t35.NumTotalCannons, t35.NumActiveCannons, t35.NumTotalShells, t35.NumActiveShells });

        SetPlayer(1, 0, 1);
        Assert.True(Do(ActionTypes.UseTaxi, 2, 25, 81));        // anywhere
        Assert.Equal(new[] { 1, 2, 0, 1 }, new[] { S(81).NumPlayerIndex, S(81).NumTotalSoldiers, P(1).NumActiveTaxies, P(1).NumTotalTaxies });
        Assert.False(Do(ActionTypes.UseTaxi, 1, 25, 80));       // once a turn
        EndTurn(2);
        Assert.Equal(1, P(1).NumActiveTaxies);
        Assert.True(Do(ActionTypes.UseTaxi, 1, 81, 80));        // 1 against 3 fails
        Assert.Equal(new[] { 2, 2 }, new[] { S(80).NumPlayerIndex, S(80).NumTotalSoldiers });
    }

    [Fact]
    public void ShellsHitTilesOneToFiveAwayAndTheLastLayerTakesItsChain()
    {
        // Cannon at 24 with 5 shells; 36 (7 walkers), the 1-layer chain 57-68-69, 58, 90 (6 away), 29 (5 away).
        Start(T(24, 2, 1, 1, can: 1, sh: 5), T(36, 2, 2, 7), T(57, 1, 2, 3), T(68, 1, 2), T(69, 1, 0), T(58, 2, 2, 1),
            T(90, 2, 2), T(29, 1, 2), T(25, 2, 1));
        EndTurn();
        Assert.Equal(new[] { 6, 5 }, new[] { WorldStateQuery.GetDistance(24, 90), WorldStateQuery.GetDistance(24, 29) });
        Assert.False(WorldStateQuery.IsInCannonRange(24, 90));
        Assert.False(WorldStateQuery.IsInCannonRange(24, 24));
        Assert.DoesNotContain(90, WorldStateQuery.GetTilesInCannonRange(24).Results);
        Assert.False(Do(ActionTypes.UseShells, 1, 24, 90));
        Assert.False(Do(ActionTypes.UseShells, 6, 24, 36));     // more than it has
        Assert.False(Do(ActionTypes.UseShells, 1, 24, 24));
        Assert.False(Do(ActionTypes.UseShells, 1, 25, 36));     // no cannon there
        Assert.True(Do(ActionTypes.UseShells, 1, 24, 36));      // 5 walkers and a layer
        Assert.Equal(new[] { 2, 1, 4 }, new[] { S(36).NumTotalSoldiers, S(36).NumLayers, S(24).NumActiveShells });
        Assert.True(Do(ActionTypes.UseShells, 1, 24, 57));      // its last layer: the chain falls too
        Assert.Equal(new[] { 0, 0, 0, 2, 1 }, new[] { S(57).NumLayers, S(68).NumLayers, S(69).NumLayers, S(58).NumLayers, S(36).NumLayers });
        Assert.True(Do(ActionTypes.UseShells, 2, 24, 58));
        Assert.True(Do(ActionTypes.UseShells, 1, 24, 29));
        Assert.Equal(new[] { 0, 0, 0 }, new[] { S(58).NumLayers, S(29).NumLayers, S(24).NumTotalShells });
        Assert.False(Do(ActionTypes.UseShells, 1, 24, 36));     // none left

        // Tutorial maps lie on a 10-wide grid: FireCannonTutorialDetector fires 92 -> 65.
        WorldState.SetTutorialMode(true);
        NativeWrapper.InitGame(1300, "<Record><Map>" + T(92, 2, 2, 3, can: 1, sh: 2) + T(65, 2, 1, 6) + "</Map></Record>");
        EndTurn(2);
        Assert.True(WorldStateQuery.IsInCannonRange(92, 65));
        Assert.True(Do(ActionTypes.UseShells, 1, 92, 65));
        Assert.Equal(new[] { 1, 1 }, new[] { S(65).NumTotalSoldiers, S(65).NumLayers });
        WorldState.SetTutorialMode(false);
    }

    // Harvester at 47 (3 layers); around it 36 (1 layer, seat 2, 3 walkers), 37, 46 (armory), 48 (1 layer);
    // 37 and 36 touch the 1-layer chain 25-14; 3 stays off it.
    private static readonly string[] HarvestLevel = { T(47, 3, 1, 2, harv: 1), T(36, 1, 2, 3), T(25, 1, 0), T(14, 1, 2),
        T(3, 2, 2, 1), T(37, 2, 2), T(46, 3, 1, 4, bar: 1), T(48, 1, 0), T(60, 2, 1, 1) };

    [Fact]
    public void EndTurnHarvestsLowersAndCollapsesAndPaysIncome()
    {
        Start(HarvestLevel);
        EndTurn();                                              // seat 1 harvests 47, 36, 37, 46, 48
        Assert.Equal(new[] { 2, 0, 1, 2, 0, 1 }, new[] { S(47).NumLayers, S(36).NumLayers, S(37).NumLayers, S(46).NumLayers, S(48).NumLayers, S(25).NumLayers });
        Assert.Equal(new[] { 0, 0 }, new[] { S(36).NumPlayerIndex, S(36).NumTotalSoldiers }); // fell with its walkers
        Assert.Equal(20 + 10 + 2 * 5, P(1).NumCredits);
        Assert.Equal(10 + 2 * 3, WorldStateQuery.GetIncome());  // 47, 37, 46 next time
        EndTurn();
        Assert.Equal(2, WorldState.GetActivePlayerIndex());
        Assert.Equal(20 + 10, P(2).NumCredits);                 // no harvester: 10
        Assert.Equal(2, S(47).NumLayers);                       // seat 1 harvests only in its own turn
        EndTurn();
        Assert.Equal(new[] { 1, 2 }, new[] { WorldState.GetActivePlayerIndex(), WorldState.GetNumRound() });
        Assert.Equal(new[] { 1, 0, 1 }, new[] { S(47).NumLayers, S(37).NumLayers, S(46).NumLayers });
        Assert.Equal(40 + 16, P(1).NumCredits);
    }

    [Fact]
    public void PowerHarvestCollapsesItsTileAndChainAndPaysTwoALayer()
    {
        Start(HarvestLevel);
        SetPlayer(1, 0);
        EndTurn();                                              // 47 -> 2, 37 -> 1, 46 -> 2; 20 credits
        Assert.False(Do(ActionTypes.PowerHarvest, 1, 46));      // no harvester there
        Assert.True(Do(ActionTypes.PowerHarvest, 1, 47));
        // 47 (2 layers) and the 1-layer chain 37-25-14 (3) fall; 46 loses one; 3 stands.
        Assert.Equal(new[] { 0, 0, 0, 0, 1, 2 }, new[] { S(47).NumLayers, S(37).NumLayers, S(25).NumLayers, S(14).NumLayers, S(46).NumLayers, S(3).NumLayers });
        Assert.Equal(20 + 2 * (2 + 3 + 1), P(1).NumCredits);
        Assert.False(Do(ActionTypes.PowerHarvest, 1, 47));
    }

    [Fact]
    public void SeatsWithoutLandOrMeansAreOutAndTheLastOneWinsAndEndsTheGame()
    {
        // Seat 3's only tile 26 lies by seat 1's harvester; seat 4 has land but no walker, no armory, 11 credits.
        Start(T(24, 3, 1, 4, bar: 1), T(27, 3, 1, harv: 1), T(26, 1, 3, 1), T(36, 2, 2, 2), T(40, 2, 2, 1, bar: 1), T(60, 2, 4));
        Assert.Equal("0,1,1,1,1", Alive());
        SetPlayer(4, 11);
        EndTurn();
        Assert.Equal("0,1,1,0,0", Alive());
        Assert.Equal(1, S(60).NumPlayerIndex);                  // the active seat loots land and credits
        Assert.Equal(20 + 10 + 2 * 2 + 20 + 11, P(1).NumCredits);
        Assert.Equal(-1, WorldStateQuery.GetWinnerPlayerIndex());
        EndTurn(2);
        Assert.Equal(1, WorldState.GetActivePlayerIndex());     // seats out are skipped
        Assert.True(Do(ActionTypes.MoveSoldiers, 4, 24, 36));
        Assert.Equal(-1, WorldStateQuery.GetWinnerPlayerIndex()); // seat 2 keeps 40 and its armory
        SetPlayer(1, 100, 1);
        Assert.True(Do(ActionTypes.BuildSoldiers, 3, 24));
        EndTurn(2);
        Assert.True(Do(ActionTypes.UseTaxi, 3, 24, 40));
        Assert.Equal("0,1,0,0,0", Alive());
        Assert.Equal(1, WorldStateQuery.GetWinnerPlayerIndex());
        Assert.False(Do(ActionTypes.BuildSoldiers, 1, 24));     // a won game takes no more actions
        Assert.False(Do(ActionTypes.EndTurn, 1));
        Assert.Equal(new[] { 1, 3 }, new[] { WorldState.GetActivePlayerIndex(), WorldState.GetNumRound() });

        // The last two fall together in seat 1's harvest: the seat whose turn it is wins.
        Start(T(24, 1, 1, 0, harv: 1), T(25, 1, 2, 1));
        SetPlayer(1, 0);
        EndTurn();
        Assert.Equal("0,0,0,0,0", Alive());
        Assert.Equal(1, WorldStateQuery.GetWinnerPlayerIndex());
    }

    [Fact]
    public void ComputerTurnsRunEveryActionAndEndTheTurn()
    {
        var kinds = new HashSet<ActionTypes>();
        foreach (string level in new[] { "2p_04", "3p_03", "4p_20" })
        {
            Load(Level(level));
            NativeWrapper.SetAIBehaviorSeed(7);
            for (int p = 1; p <= 4; p++)
                WorldState.SetPlayerDifficultyLevel(p, (DifficultyLevel)(p % 3));
            EndTurn();
            int turns = 0;
            for (; turns < 300 && WorldStateQuery.GetWinnerPlayerIndex() == -1; turns++)
            {
                int seat = WorldState.GetActivePlayerIndex(), count = NativeWrapper.CalculateAIMoves();
                Assert.True(count > 0, level);
                for (int i = 0; i < count && WorldStateQuery.GetWinnerPlayerIndex() == -1; i++)
                {
                    Action a = NativeWrapper.GetNextAction(i);
                    Assert.Equal(i == count - 1, a.ActionType == ActionTypes.EndTurn);
                    Assert.True(a.CanExecute(), level + " turn " + turns + ": " + a);
                    Assert.True(NativeWrapper.ExecuteAction(a), level + " turn " + turns + ": " + a);
                    kinds.Add(a.ActionType);
                }
                Assert.True(WorldStateQuery.GetWinnerPlayerIndex() != -1 || WorldState.GetActivePlayerIndex() != seat, level);
            }
            Assert.True(WorldStateQuery.GetWinnerPlayerIndex() > 0, level + ": no winner in " + turns + " turns");
        }
        Assert.Equal(11, kinds.Count);                          // every action from BuildBarrack to EndTurn
    }
}
