/*
 * Runs custom battles against a single computer seat, started through StartBattle, and checks the
 * seats, map and time limit chosen on the setup screen, the harvest, layer loss and income that an
 * end turn brings, a turn ended by the timer, and the camera, pause and quit controls. Each test
 * waits for the local seat with WaitForTurn before it acts. The two tests that hook engine or
 * native events remove their handlers before asserting or in a finally block.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;
using Object = UnityEngine.Object;

/// <summary>The custom battle setup, the end turn, harvest, income and the turn timer, the in-game
/// menu and the camera: a battle against one computer seat, played from the main menu.</summary>
public class GameTests
{
    [Fact]
    public void ACpuSlotASideAndAMapStartAGameWithThoseSeatsAndThatTimeLimit()
    {
        // As in a new run, no sound manager yet: the game's first sound calls load its scene once.
        Object.DestroyImmediate(Object.FindObjectOfType<IngameSoundManager>()?.gameObject);
        // Counts loads of IngamePlayerScene during setup; with the sound manager destroyed first,
        // exactly one load is expected. The handler comes off before the asserts, so counting
        // stops once the battle has started.
        int soundScenes = 0;
        System.Action<string> count = scene => soundScenes += scene == "IngamePlayerScene" ? 1 : 0;
        Engine.SceneLoaded += count;
        StartBattle(eHudMode.pc, "rBtn_Map2", "rBtn_90");
        Engine.SceneLoaded -= count;
        Assert.Equal(1, soundScenes);
        Assert.Equal("CampaignInGame", Engine.CurrentScene);
        Assert.Equal("2p_20", TileLoader.SelectedMapInfo.Level);
        Assert.Equal(TimeLimits.Limit90, TurnTimer.TargetTime);
        // 3 - Me is the other seat of a two-seat game: seat 1 gives 2 and seat 2 gives 1.
        Player alice = PlayerInfos.Players[Me], cpu = PlayerInfos.Players[3 - Me];
        Assert.True(alice.IsLocalPlayer() && !alice.IsAi && alice.Faction == Factions.Freemen && alice.Name == "Alice");
        Assert.True(cpu.IsAi && cpu.Faction == Factions.Cartel && cpu.Difficulty == DifficultyLevel.Expert);
        Assert.False(PlayerInfos.Players[3].IsPlayed || PlayerInfos.Players[4].IsPlayed);
        Assert.Equal(Map.FACTION_KANGAROO, Map.actualMap.factionAssignments[Me]);
        Assert.Equal(Map.FACTION_CARTEL, Map.actualMap.factionAssignments[3 - Me]);
        Assert.NotEmpty(Tiles(Me));
        Assert.NotEmpty(Tiles(3 - Me));
        Assert.True(Map.hudInited);
        // The pc HUD's hardware buttons keep their face and their click target once scaled.
        Assert.NotNull(Game.Find("button1").transform.FindChild("Button"));
        Assert.NotNull(Game.Find("button1").transform.FindChild("_Collider_Action"));
    }

    [Fact]
    public void EndTurnOnTheTouchHudHarvestsLowersTheTilesPaysTheIncomeAndTheComputerPlaysNext()
    {
        List<ActionTypes> sent = new List<ActionTypes>();
        OnBeforeActionDelegate record = (action, seat) => { sent.Add(action.ActionType); return true; };
        try
        {
            StartBattle(eHudMode.touch);
            WaitForTurn(Me);
            // Picks the player's tile without a barrack that has the most layers, then taps the
            // tile, taps the build button and taps the tile again to place a harvester.
            Tile site = Tiles(Me).Where(t => !t.hasBarrack).OrderByDescending(t => t.layers).First();
            Game.Do("tile " + site.TileIndex, "tap BuildHarvester(Clone)", "tile " + site.TileIndex, "wait 1");
            // A new harvester stays inactive until its owner's next turn.
            Assert.True(site.hasHarvester && !site.activeHarvester);
            // Records the layer count of the site and of each tile connected to it, so the check
            // after the end turn can require exactly one layer lost per tile.
            Dictionary<Tile, int> layers = Map.actualMap.GetConnectedTiles(site.TileIndex).Append(site).ToDictionary(t => t, t => t.layers);
            int credits = WorldState.GetPlayerState(Me).NumCredits, income = WorldStateQuery.GetIncome();
            Assert.True(income > 10);

            // The handler is hooked only now, so sent holds just the actions from the end turn
            // onward; it returns true for each action.
            NativeWrapper.OnBeforeActionExecuted += record;
            Game.Do("tap endTurn/btn_EndTurn", "tap endTurn/btn_Ok");
            // The harvest plays before the end turn reaches libAI.
            for (int i = 0; i < 30 && !sent.Contains(ActionTypes.EndTurn); i++)
                Game.Do("wait 1");
            Assert.Contains(ActionTypes.EndTurn, sent);
            // Waiting for the player's turn to come back means the computer seat has played its
            // whole turn in between.
            WaitForTurn(Me);
            Assert.All(layers, l => Assert.Equal(l.Value - 1, l.Key.layers));
            Assert.True(site.activeHarvester);
            // Income is added once, so credits end at the starting amount plus the income read
            // before the turn ended, and the touch panel's money text shows the same sum.
            Assert.Equal(credits + income, WorldState.GetPlayerState(Me).NumCredits);
            Assert.Equal((credits + income).ToString(), Game.Find("PlayerPanelFreemen(Clone)").GetComponent<PlayerPanelTouch>().money_Full.Text);
            // The computer played its turn; its waits are played back, not sent to libAI.
            Assert.Equal(2, sent.Count(t => t == ActionTypes.EndTurn));
            Assert.DoesNotContain(sent, t => t >= ActionTypes.EnumEnd);
        }
        finally
        {
            // The event is static, so the handler must come off even when an assert throws;
            // otherwise later tests would record into this list.
            NativeWrapper.OnBeforeActionExecuted -= record;
        }
    }

    [Fact]
    public void TheTurnTimerEndsTheTurnByItselfWhenItRunsOut()
    {
        StartBattle(eHudMode.pc);
        WaitForTurn(Me);
        // Any of the player's tiles without a barrack takes the harvester; on the pc HUD the build
        // command is released and the tile is clicked twice.
        Tile site = Tiles(Me).First(t => !t.hasBarrack);
        Game.Do("release cmd_BuildHarvester(Clone)", "tile " + site.TileIndex, "tile " + site.TileIndex);
        Assert.True(site.hasHarvester);
        float left = TurnTimer.RemainingTime;
        // WaitForTurn and the build have used some of the 60 second limit, so between 40 and 60
        // seconds remain.
        Assert.InRange(left, 40f, 60f);
        int round = WorldState.GetNumRound();
        // Waiting two seconds less than what remains leaves the player still active, and the
        // invariant culture keeps a decimal point in the command text.
        Game.Do("wait " + (left - 2f).ToString(System.Globalization.CultureInfo.InvariantCulture));
        Assert.Equal(Me, WorldState.GetActivePlayerIndex());
        // The harvest plays before the end turn; the computer seat may then play its turn back.
        for (int i = 0; i < 20 && WorldState.GetActivePlayerIndex() == Me && WorldState.GetNumRound() == round; i++)
            Game.Do("wait 1");
        Assert.True(WorldState.GetActivePlayerIndex() != Me || WorldState.GetNumRound() > round);
    }

    [Fact]
    public void TheCameraPansAndZoomsAndPauseThenQuitReturnsToTheMainMenuWhileContinueReturnsToPlay()
    {
        StartBattle(eHudMode.pc);
        WaitForTurn(Me);
        CameraAnimControl cam = CameraAnimControl.Instance;
        // The camera's parent carries the pan, so the parent's position is the one compared.
        Vector3 at = cam.transform.parent.position;
        // Drags by +200 when x is below 151 and by -200 otherwise; the assert only needs the
        // parent to move more than 5 units in either direction.
        Game.Do("drag " + (at.x < 151f ? 200 : -200) + " 0");
        Assert.True(Mathf.Abs(cam.transform.parent.position.x - at.x) > 5f);
        // Space switches to the whole-scene view and back again, and the two PageDown presses
        // afterwards must leave a zoom level above zero.
        Game.Do("key Space", "wait 2");
        Assert.True(cam.WholeSceneCamera);
        Game.Do("key Space", "wait 2", "key PageDown", "key PageDown");
        Assert.False(cam.WholeSceneCamera);
        Assert.True(cam.ZoomLevel > 0f);

        float left = TurnTimer.RemainingTime;
        // Pausing sets the time scale to 0, so the turn timer must read exactly what it read
        // before; after Continue it runs again and falls below that value.
        Game.Do("tap btn_Pause", "wait 2");
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(VisibilityManager.vINGAME_MENU, VisibilityManager.Instance.VisibilityMask);
        Assert.Equal(left, TurnTimer.RemainingTime);
        Game.Do("tap btn_Continue", "wait 1");
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(VisibilityManager.vINGAME_HUD, VisibilityManager.Instance.VisibilityMask);
        Assert.True(TurnTimer.RemainingTime < left);

        // Escape, then Quit and the confirm dialog's Ok, lead back to the main menu, which keeps
        // no room settings afterwards.
        Game.Do("key Escape", "tap btn_Quit", "tap Cp_Confirm(Clone)/btn_Ok", "wait 2");
        Assert.Equal("MainMenu", Engine.CurrentScene);
        Assert.Equal("Create Game", Game.Text("btn_CreateBattle"));
        Assert.Null(CreateBattle.LastRoomSettings);
    }
}
