using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Game;

/// <summary>Every action of the human seat: tile taps and the HUD (the touch layout's radial
/// action module or the pc layout's command buttons, the count picker, the carrier menu) in, played
/// by ActionManager and executed by libAI at the animation's end; libAI's state and the HUD out. A
/// custom battle on 2p_04 (Alice, Freemen, starts on three tiles, one with an armory) against a
/// computer seat.</summary>
public class ActionsTests
{
    // Alice's tiles at the start: the armory tile (5 walkers), a 3-layer tile (2 walkers) and a
    // 2-layer tile (1 walker); the seats are drawn at random, so they are found at the start.
    private int armory, field, low;

    private static int Credits
    {
        get { return WorldState.GetPlayerState(Me).NumCredits; }
    }

    private void StartBattle(eHudMode hud)
    {
        Game.StartBattle(hud, time: "rBtn_Unlimited");
        WaitForTurn(Me);
        List<Tile> mine = Tiles(Me);
        armory = mine.Single(t => t.hasBarrack).TileIndex;
        field = mine.Single(t => !t.hasBarrack && t.layers == 3).TileIndex;
        low = mine.Single(t => t.layers == 2).TileIndex;
    }

    /// <summary>Gives the seat credits the way the tutorials set a seat up (WorldState.SetPlayerState).</summary>
    private static void Grant(int credits)
    {
        PlayerState s = WorldState.GetPlayerState(Me);
        s.NumCredits = credits;
        WorldState.SetPlayerState(s);
        Map.actualMap.UpdatePlayersHUD();
        Map.actualMap.SetupActionPcButtons();
    }

    /// <summary>Runs the commands, then waits until the actions they gave are played and executed.</summary>
    private static void Play(params string[] commands)
    {
        Game.Do(commands);
        for (int i = 0; i < 30 && Map.actionManager.IsRunning; i++)
            Game.Do("wait 1");
        Assert.False(Map.actionManager.IsRunning);
    }

    private static Tile T(int index)
    {
        return Map.actualMap.GetTile(index);
    }

    private static TileState S(int index)
    {
        return WorldState.GetTileState(index);
    }

    private static int Count(string name)
    {
        return Engine.Objects().Count(go => go.name == name && go.activeInHierarchy);
    }

    private static FloatingNumberPicker Picker
    {
        get { return Map.actualMap.IngameHUD.Picker; }
    }

    private static TileInfo Info(int tile)
    {
        FieldInfo f = typeof(TileInfosModule).GetField("dTileInfos", BindingFlags.Instance | BindingFlags.NonPublic);
        return ((Dictionary<int, TileInfo>)f.GetValue(Map.actualMap.IngameHUD.labelModule))[tile];
    }

    private static string Tap(int tile)
    {
        return "tile " + tile;
    }

    [Fact]
    public void BuildingACannonAHarvesterAndAnArmoryPaysThePriceAndEachWorksFromTheNextOwnTurn()
    {
        StartBattle(eHudMode.pc);
        Assert.Equal(30, Credits);
        Game.Do("release cmd_BuildCannon(Clone)", Tap(field), Tap(field), "wait 1",
            "release cmd_BuildHarvester(Clone)", Tap(low), Tap(low), "wait 1");
        Assert.Equal(0, Credits);
        Assert.Equal("0", Game.Find("PlayerPanelFreemen(Clone)").GetComponent<PlayerPanelPc>().lbl_money.Text);
        Assert.True(T(field).hasCannon && !T(field).activeCannon && S(field).NumTotalCannons == 1 && S(field).NumActiveCannons == 0);
        Assert.True(T(low).hasHarvester && !T(low).activeHarvester && S(low).NumTotalHarvesters == 1 && S(low).NumActiveHarvesters == 0);

        // Refused: with no credits the armory's button is off, and releasing it selects nothing.
        Assert.False(Enabled("cmd_BuildBarrack(Clone)"));
        Play("release cmd_BuildBarrack(Clone)", Tap(field), Tap(field));
        Assert.Equal(0, S(field).NumTotalBarracks);

        EndTurn();
        Assert.True(T(field).activeCannon && S(field).NumActiveCannons == 1);
        Assert.True(T(low).activeHarvester && S(low).NumActiveHarvesters == 1);
        int credits = Credits;
        Assert.True(Enabled("cmd_BuildBarrack(Clone)"));
        Play("release cmd_BuildBarrack(Clone)", Tap(field), Tap(field));
        Assert.Equal(credits - 10, Credits);
        Assert.True(T(field).hasBarrack && !T(field).activeBarrack && S(field).NumTotalBarracks == 1 && S(field).NumActiveBarracks == 0);
        Assert.True(T(field).activeCannon);
    }

    [Fact]
    public void ThePickerBuysWalkersUpTo8ATurnAnd16ATileShellsUpTo9AndTheMenuUpTo3Carriers()
    {
        StartBattle(eHudMode.touch);
        Grant(300);
        Play(Tap(field), "tap BuildCannon(Clone)", Tap(field));
        // The picker offers what the credits and the caps allow: 8 this turn; a drag scrolls it.
        Game.Do(Tap(armory), "tap BuildSoldiers(Clone)", "drag -100 0 PickerItem(Clone)");
        Assert.Equal(8, Count("PickerItem(Clone)"));
        Assert.Equal(3f, Picker.SelectedNumber);
        Play("drag -500 0 PickerItem(Clone)", Tap(armory));
        Assert.Equal(275 - 16, Credits);
        Assert.True(S(armory).NumTotalSoldiers == 13 && S(armory).NumActiveSoldiers == 5 && S(armory).NumBuiltSoldiersInTurn == 8);
        Assert.Equal("5 / 13", Info(armory).lbl_WalkerInfo.Text);
        Game.Do(Tap(armory));
        Assert.False(Enabled("BuildSoldiers(Clone)"));
        Game.Do("tap Cancel(Clone)");

        for (int i = 0; i < 3; i++)
        {
            Assert.True(Enabled("btn_BuyTaxi"));
            Play("tap buyTaxi/btn_BuyTaxi", "tap buyTaxi/btn_Ok");
        }
        Assert.Equal(3, WorldState.GetPlayerState(Me).NumTotalTaxies);
        Assert.Equal(259 - 150, Credits);
        Assert.False(Enabled("btn_BuyTaxi"));

        EndTurn();
        Grant(500);
        Game.Do(Tap(armory), "tap BuildSoldiers(Clone)");
        Assert.Equal(3, Count("PickerItem(Clone)"));
        Play("drag -500 0 PickerItem(Clone)", Tap(armory));
        Assert.Equal(16, S(armory).NumTotalSoldiers);
        Game.Do(Tap(armory));
        Assert.False(Enabled("BuildSoldiers(Clone)"));
        Game.Do("tap Cancel(Clone)", Tap(field), "tap BuildShells(Clone)");
        Assert.Equal(9, Count("PickerItem(Clone)"));
        Play("drag -500 0 PickerItem(Clone)", Tap(field));
        Assert.Equal(494 - 180, Credits);
        Assert.True(S(field).NumTotalShells == 9 && S(field).NumActiveShells == 0);
        Assert.Equal("9", Info(field).lbl_ShellInfo.Text);
        Game.Do(Tap(field));
        Assert.False(Enabled("BuildShells(Clone)"));
    }

    [Fact]
    public void WalkersMoveOntoAnOwnTileAndCaptureANeutralOneAndCancelDropsAnOrder()
    {
        StartBattle(eHudMode.pc);
        Play(Tap(armory), Tap(field), "drag -100 0 PickerItem(Clone)", Tap(field));
        Assert.True(S(armory).NumTotalSoldiers == 2 && S(field).NumTotalSoldiers == 5 && S(field).NumActiveSoldiers == 2);
        Assert.Equal("2 / 5", Info(field).lbl_WalkerInfo.Text);

        int free = Map.actualMap.GetConnectedTiles(armory).First(t => S(t.TileIndex).NumPlayerIndex == 0).TileIndex;
        Play(Tap(armory), Tap(free), Tap(free));
        Assert.Equal(Me, S(free).NumPlayerIndex);
        Assert.True(S(free).NumTotalSoldiers == 1 && S(free).NumActiveSoldiers == 0 && S(armory).NumTotalSoldiers == 1);
        Assert.Equal(Map.actualMap.factionAssignments[Me], T(free).FactionIndex);

        // Cancel after choosing a target leaves everything as it was; with one walker to move, the
        // picker stands at its only number.
        free = Map.actualMap.GetConnectedTiles(low).First(t => S(t.TileIndex).NumPlayerIndex == 0).TileIndex;
        Game.Do(Tap(low), Tap(free));
        Assert.Equal(0f, Picker.sL_Picker.ScrollPosition);
        Play("tap cancel/btn_Cancel", Tap(free));
        Assert.Equal(0, S(free).NumPlayerIndex);
        Assert.Equal(1, S(low).NumActiveSoldiers);
    }

    [Fact]
    public void CarriersFlyWalkersOutOfWalkingReachWhereTheLargerSideWinsAndACaptureLeavesTheBuildingsInactive()
    {
        StartBattle(eHudMode.touch);
        Grant(200);
        Play(Tap(armory), "tap BuildSoldiers(Clone)", "drag -500 0 PickerItem(Clone)", Tap(armory));
        Play("tap buyTaxi/btn_BuyTaxi", "tap buyTaxi/btn_Ok", "wait 1", "tap buyTaxi/btn_BuyTaxi", "tap buyTaxi/btn_Ok");
        EndTurn();
        Assert.Equal(2, WorldState.GetPlayerState(Me).NumActiveTaxies);
        List<Tile> theirs = Tiles(3 - Me);

        // One walker against the strongest tile: its defenders lose one.
        Tile strong = theirs.OrderByDescending(t => t.walkers).First();
        int defenders = strong.walkers;
        Assert.True(defenders > 1);
        Game.Do(Tap(armory), "tap MoveSoldiers(Clone)", Tap(strong.TileIndex));
        Assert.Equal(13f, Picker.SelectedNumber);
        Play("drag 1000 0 PickerItem(Clone)", Tap(strong.TileIndex));
        Assert.Equal(3 - Me, S(strong.TileIndex).NumPlayerIndex);
        Assert.Equal(defenders - 1, S(strong.TileIndex).NumTotalSoldiers);
        Assert.Equal(defenders - 1, strong.walkers);

        // The other twelve take a tile with a building: it changes hands, its building inactive.
        Tile weak = theirs.Where(t => t != strong && (t.hasBarrack || t.hasHarvester)).OrderBy(t => t.walkers).First();
        defenders = weak.walkers;
        Play(Tap(armory), "tap MoveSoldiers(Clone)", Tap(weak.TileIndex), Tap(weak.TileIndex));
        TileState taken = S(weak.TileIndex);
        Assert.Equal(Me, taken.NumPlayerIndex);
        Assert.Equal(12 - defenders, taken.NumTotalSoldiers);
        Assert.True(taken.NumTotalBarracks + taken.NumTotalHarvesters > 0 && taken.NumActiveBarracks + taken.NumActiveHarvesters == 0);
        Assert.Equal(Map.actualMap.factionAssignments[Me], weak.FactionIndex);
        Assert.True(!weak.activeBarrack && !weak.activeHarvester);
        PlayerState me = WorldState.GetPlayerState(Me);
        Assert.True(me.NumActiveTaxies == 0 && me.NumTotalTaxies == 2);
    }

    [Fact]
    public void ShellsHitATileInRangeAndAtItsLastLayerItCollapsesWithItsChainAndTheRangeViewShowsTheRange()
    {
        StartBattle(eHudMode.pc);
        Play("release cmd_BuildCannon(Clone)", Tap(field), Tap(field));
        EndTurn();
        Grant(100);
        Play("release cmd_BuildShells(Clone)", Tap(field), "drag -50 0 PickerItem(Clone)", Tap(field));
        Assert.Equal(2, S(field).NumTotalShells);
        Assert.False(Enabled("cmd_UseShells(Clone)"));
        EndTurn();

        Game.Do("tap btn_CannonRange", Tap(field));
        Assert.Equal(WorldStateQuery.GetTilesInCannonRange(field).Size, Count("build_cannon_range_red(Clone)"));
        Game.Do("tap btn_CannonRange");
        Assert.Equal(0, Count("build_cannon_range_red(Clone)"));

        // A shell takes five walkers and a layer.
        TileState before = S(armory);
        Play("release cmd_UseShells(Clone)", Tap(field), Tap(armory), Tap(armory));
        Assert.Equal(before.NumLayers - 1, S(armory).NumLayers);
        Assert.Equal(System.Math.Max(0, before.NumTotalSoldiers - 5), S(armory).NumTotalSoldiers);
        Assert.Equal(T(armory).layers, S(armory).NumLayers);
        Assert.Equal(1, S(field).NumTotalShells);

        // At the last layer the tile collapses with the 1-layer tiles chained to it.
        Tile last = WorldStateQuery.GetTilesInCannonRange(field).Results.Select(T).First(t => t.layers == 1 && Map.actualMap.Chain(t).Count > 0);
        List<int> chain = Map.actualMap.Chain(last).Select(t => t.TileIndex).Append(last.TileIndex).ToList();
        Assert.All(chain, i => Assert.Equal(0, S(i).NumPlayerIndex));
        Play("release cmd_UseShells(Clone)", Tap(field), Tap(last.TileIndex), Tap(last.TileIndex));
        // The chained tiles fall one by one, up to half a second after the shot's action ends.
        Until(() => chain.All(i => S(i).NumLayers == 0 && T(i) == null));
        Assert.Equal(0, S(field).NumTotalShells);
    }

    [Fact]
    public void SelfDestructCollapsesTheHarvesterTileAndItsNeighboursDropALayerAndTheTileHeightViewShowsHeights()
    {
        StartBattle(eHudMode.touch);
        Play(Tap(low), "tap BuildHarvester(Clone)", Tap(low), "wait 1", Tap(field), "tap BuildCannon(Clone)", Tap(field));
        Assert.Equal(0, Credits);
        // Refused: the radial's cannon is off and priced in red; tapping it does nothing.
        Game.Do(Tap(armory));
        Assert.False(Enabled("BuildCannon(Clone)"));
        Assert.Equal(Color.red + "25", Game.Find("BuildCannon(Clone)").transform.parent.GetComponent<ActionBtn>().lbl_Price.Text);
        Play("tap BuildCannon(Clone)");
        Assert.Equal(0, S(armory).NumTotalCannons);
        Game.Do("tap Cancel(Clone)");
        Assert.True(Game.Find("actionModule").transform.position.x < -5000f);

        // The tile-height view shows every tile's layers while its button is held.
        UIButton height = Game.Find("btn_TileHeight").GetComponent<UIButton>();
        height.Send(POINTER_INFO.INPUT_EVENT.PRESS);
        Assert.True(Info(field).pS_TileHeight.gameObject.activeSelf && Info(field).pS_TileHeight.CurAnimIndex == T(field).layers);
        height.Send(POINTER_INFO.INPUT_EVENT.TAP);
        Assert.False(Info(field).pS_TileHeight.gameObject.activeSelf);

        EndTurn();
        Assert.True(T(low).activeHarvester);
        Dictionary<int, int> around = Map.actualMap.GetConnectedTiles(low).ToDictionary(t => t.TileIndex, t => t.layers);
        List<int> chain = Map.actualMap.Chain(T(low)).Select(t => t.TileIndex).ToList();
        int credits = Credits;
        Play(Tap(low), "tap PowerHarvest(Clone)", Tap(low));
        Assert.True(S(low).NumLayers == 0 && T(low) == null);
        foreach (KeyValuePair<int, int> n in around)
            Assert.Equal(chain.Contains(n.Key) ? 0 : n.Value - 1, S(n.Key).NumLayers);
        Assert.All(around.Keys, i => Assert.Equal(S(i).NumLayers, T(i) == null ? 0 : T(i).layers));
        Assert.True(Credits > credits);
    }
}
