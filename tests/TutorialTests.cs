using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Game;

/// <summary>The tutorials: the screen, each tutorial's map, panels and scripted computer turns, the
/// completion bits and ticks, and the chain to the next tutorial.</summary>
public class TutorialTests
{
    /// <summary>The game shows a panel's node at the origin and hides it far to the left.</summary>
    private static bool PanelShown()
    {
        GameObject node = Game.Find("TutorialNode");
        return node != null && node.transform.localPosition.x > -5000f && Game.Find("TutorialPanel(Clone)") != null;
    }

    /// <summary>Waits for the player's turn with the first panel up, then reads the panels with OK.</summary>
    private static void ReadPanels(int count)
    {
        Until(() => WorldState.GetActivePlayerIndex() == 1 && PanelShown(), 20);
        for (int i = 0; i < count; i++)
            Game.Do("tap TutorialPanel(Clone)/btn_Ok");
        Assert.False(PanelShown());
    }

    /// <summary>Ends the player's turn and waits until the computer seat has played and ended its own.</summary>
    private static void EndTurnAndLetTheComputerPlay()
    {
        Game.Do("tap btn_EndTurn", "tap endTurn/btn_Ok");
        Until(() => WorldState.GetActivePlayerIndex() == 2, 20);
        Until(() => WorldState.GetActivePlayerIndex() == 1 && Enabled("btn_EndTurn"), 40);
    }

    private static TileState At(int tile)
    {
        return WorldState.GetTileState(tile);
    }

    private static bool HasTick(string button)
    {
        return Game.Find(button).transform.Find("PS_Ready(Clone)") != null;
    }

    [Fact]
    public void TheHarvesterTutorialFromTheScreenPlaysItsScriptedTurnsStoresItsBitAndLeadsToUndermine()
    {
        Game.Start("MainMenu");
        Game.Do("tap btn_Tutorial", "tap btn_BuildHarvester");
        ReadPanels(2);
        Assert.Equal(GameType.Tutorial, NativeWrapper.CurrentGameType);
        Assert.True(WorldState.GetTutorialMode());
        Assert.Equal("tut_build_harvester", TileLoader.SelectedMapInfo.Id);
        Assert.Equal("Credits earned by harvester: 0/50", Label("lbl_Progress"));
        foreach (int tile in new[] { 65, 64, 74 })
            Game.Do("release cmd_BuildHarvester(Clone)", "tile " + tile, "tile " + tile, "wait 3");
        Assert.Equal(15, WorldState.GetPlayerState(1).NumCredits);

        // The computer's first scripted turn: all walkers from 25 to 26 and a harvester there.
        EndTurnAndLetTheComputerPlay();
        Assert.Equal(0, At(25).NumTotalSoldiers);
        Assert.Equal(2, At(26).NumPlayerIndex);
        Assert.Equal(3, At(26).NumTotalSoldiers);
        Assert.Equal(1, At(26).NumTotalHarvesters);
        // Income 36 with the flat 10 left out.
        Assert.Equal("Credits earned by harvester: 26/50", Label("lbl_Progress"));
        Assert.False(Titles.GetTutorialState(TutorialIDs.BuildHarvester));

        // The second: 23 to 22 and a harvester there; the player's next income passes 50.
        EndTurnAndLetTheComputerPlay();
        Assert.Equal(1, At(22).NumTotalHarvesters);
        Assert.Equal(1 << (int)TutorialIDs.BuildHarvester, PlayerPrefs.GetInt("Tutorials"));
        Until(() => TileLoader.SelectedMapInfo.Id == "tut_undermine", 5);
        Assert.IsType<UndermineTutorialDetector>(TutorialManager.CurrentDetector);
    }

    [Fact]
    public void TheIntroductionCountsSevenOwnTilesCancelsTheEndTurnAndIsTickedOnTheScreen()
    {
        Game.Start("MainMenu");
        PlayerPrefs.SetInt("Tutorials", 1 << (int)TutorialIDs.BuildHarvester);
        Game.Do("tap btn_Tutorial");
        Assert.Null(Game.Find("PS_Ready(Clone)"));
        Game.Do("tap btn_Introduction");
        ReadPanels(2);
        Assert.False(Enabled("btn_EndTurn"));
        // The end-turn confirm only comes in with End Turn: tapped alone it ends nothing.
        Game.Do("tap endTurn/btn_Ok", "wait 1");
        Assert.False(Titles.GetTutorialState(TutorialIDs.Introduction));

        // A tile counts once, and only the player's own.
        Game.Do("tile 32", "tile 32", "tile 66");
        Assert.Equal("Tile checked: 1/7", Label("lbl_Progress"));
        foreach (int tile in new[] { 33, 34, 42, 43, 44 })
            Game.Do("tile " + tile);
        Assert.Equal("Tile checked: 6/7", Label("lbl_Progress"));
        Game.Do("tile 52", "wait 4");
        Assert.True(PanelShown());
        Game.Do("tap TutorialPanel(Clone)/btn_Ok", "tap TutorialPanel(Clone)/btn_Ok", "tap TutorialPanel(Clone)/btn_Ok");

        // The end turn wins the tutorial instead of passing the turn.
        Game.Do("tap btn_EndTurn", "tap endTurn/btn_Ok", "wait 1");
        Assert.Equal(1, WorldState.GetActivePlayerIndex());
        Assert.True(Titles.GetTutorialState(TutorialIDs.Introduction));
        Until(() => TileLoader.SelectedMapInfo.Id == "tut_move_walker", 5);

        // Back on the screen: the introduction is ticked; the harvester one waits for Undermine.
        ReadPanels(3);
        Game.Do("tap btn_Pause", "tap btn_Quit", "tap Cp_Confirm(Clone)/btn_Ok", "wait 3", "tap btn_Tutorial");
        Assert.Equal("TutorialSelectScreen", Engine.CurrentScene);
        Assert.True(HasTick("btn_Introduction"));
        Assert.False(HasTick("btn_BuildHarvester"));
        Assert.False(HasTick("btn_MoveWalker"));
    }

    [Fact]
    public void EachTutorialLoadsItsMapAndItsComputerSeatPlaysTheScriptedFirstTurn()
    {
        Game.Start("MainMenu");
        // What each detector's first computer turn leaves on the map (the Introduction has none; the
        // harvester one is played in its own test).
        var firstTurns = new Dictionary<TutorialIDs, Func<bool>>
        {
            // Lone walkers never leave their tiles: the computer only ends its turn.
            { TutorialIDs.MoveWalker, () => At(45).NumTotalSoldiers == 1 && At(55).NumTotalSoldiers == 1 },
            { TutorialIDs.MoveWalkersWithCarrier, () => WorldState.GetPlayerState(1).NumActiveTaxies == 3 },
            { TutorialIDs.Undermine, () => At(46).NumTotalSoldiers + At(47).NumTotalSoldiers + At(56).NumTotalSoldiers == 13 },
            { TutorialIDs.SelfDestruct, () => At(41).NumTotalHarvesters == 1 && At(61).NumTotalSoldiers == 9 && At(71).NumTotalSoldiers == 7 },
            { TutorialIDs.BuildArmory, () => At(95).NumTotalSoldiers == 4 && At(104).NumTotalSoldiers == 0 },
            { TutorialIDs.BuildWalker, () => At(74).NumTotalBarracks == 1 },
            { TutorialIDs.FireCannon, () => At(65).NumTotalSoldiers == 1 && At(65).NumLayers == 2 },
            { TutorialIDs.BuildCannon, () => At(95).NumTotalShells == 1 },
            { TutorialIDs.BuildAmmo, () => At(97).NumTotalHarvesters == 1 && At(95).NumTotalSoldiers == 8 },
            { TutorialIDs.BuildCarrier, () => At(87).NumTotalBarracks == 1 && At(35).NumTotalSoldiers == 4 && At(34).NumTotalSoldiers == 4 },
        };
        foreach (var tutorial in firstTurns)
        {
            TutorialScreen.LoadTutorial(tutorial.Key);
            ReadPanels(tutorial.Key == TutorialIDs.MoveWalker ? 3 : 1);
            Assert.Equal("tut" + System.Text.RegularExpressions.Regex.Replace(tutorial.Key.ToString(), "[A-Z]", m => "_" + m.Value.ToLower()), TileLoader.SelectedMapInfo.Id);
            EndTurnAndLetTheComputerPlay();
            Assert.True(tutorial.Value(), tutorial.Key + "'s first computer turn");
            Assert.Equal(0, PlayerPrefs.GetInt("Tutorials"));
        }
    }

    [Fact]
    public void TheArmoryTutorialWithTwoArmoriesOnThreeTilesLeftStaysWinnable()
    {
        Game.Start("MainMenu");
        TutorialScreen.LoadTutorial(TutorialIDs.BuildArmory);
        ReadPanels(1);
        Game.Do("release cmd_BuildHarvester(Clone)", "tile 33", "tile 33", "wait 3",
            "release cmd_BuildBarrack(Clone)", "tile 35", "tile 35", "wait 3",
            "release cmd_BuildBarrack(Clone)", "tile 45", "tile 45", "wait 3");
        EndTurnAndLetTheComputerPlay();
        EndTurnAndLetTheComputerPlay();
        Assert.Equal(3, Tiles(1).Count);
        Assert.Equal("Armories built: 2 of 4", Label("lbl_Progress"));
        Assert.NotEqual(Localizer.Localize("Label_UnableToCaptureEnoughTiles"), Label("WErrorPopup(Clone)/lbl_Desc"));
    }

    [Fact]
    public void TheAmmoTutorialsComputerEndsItsFiringTurnWithNoPlayerTileInCannonRange()
    {
        Game.Start("MainMenu");
        TutorialScreen.LoadTutorial(TutorialIDs.BuildAmmo);
        ReadPanels(1);
        // The walkers of 66 walk to 69, out of the range of 95, and harvesters sink every other
        // tile; a turn may start with a harvest warning.
        string[] endTurn = { "tap btn_EndTurn", "tap endTurn/btn_Ok", "wait 20", "tap WErrorPopup(Clone)/btn_Ok" };
        Game.Do("release cmd_BuildHarvester(Clone)", "tile 66", "tile 66", "wait 3", "release cmd_BuildHarvester(Clone)", "tile 75", "tile 75", "wait 3");
        foreach (int tile in new[] { 66, 67, 68 })
        {
            Game.Do("tile " + tile, "tile " + (tile + 1), "drag -500 0 PickerItem(Clone)", "tile " + (tile + 1), "wait 3");
            if (tile == 68)
                Game.Do("release cmd_BuildHarvester(Clone)", "tile 68", "tile 68", "wait 3");
            Game.Do(endTurn);
        }
        Game.Do(endTurn);
        Game.Do(endTurn);
        Assert.Equal(new[] { 69 }, Tiles(1).ConvertAll(t => t.TileIndex));
        Assert.Equal(1, At(95).NumTotalShells);

        // The computer's firing turn finds no target and still ends.
        Game.Do(endTurn);
        Assert.Equal(1, WorldState.GetActivePlayerIndex());
        Assert.Equal(1, At(95).NumTotalShells);
    }
}
