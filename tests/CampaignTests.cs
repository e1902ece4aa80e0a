/*
 * Plays one campaign run from the main menu against fresh prefs: it stores six points on seven
 * maps and six in "Emo", wins freemen_1 with three carrier landings, then checks the result
 * screens, the stored points and the title, and that the Pirates mission the new total opens loads
 * with the player in seat two. ShowSide moves the side browser before each mission is chosen.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

/// <summary>The campaign: from the main menu to a mission, its story, its result and the unlocks.</summary>
public class CampaignTests
{
    /// <summary>Browses to the faction's map; the screen opens at the faction played last.</summary>
    private static void ShowSide(string side)
    {
        // Steps back at most three times until Freemen shows, then forward at most three times to
        // the wanted side; the assert fails if neither walk reaches it.
        for (int i = 0; i < 3 && Label("lbl_Side") != "Freemen"; i++)
            Game.Do("tap btn_PrevSide");
        for (int i = 0; i < 3 && Label("lbl_Side") != side; i++)
            Game.Do("tap btn_NextSide");
        Assert.Equal(side, Label("lbl_Side"));
    }

    [Fact]
    public void AWinStoresItsPointsAndUnlocksTheNextMissionsAndAPiratesMissionSeatsThePlayerSecondWithNinetySecondTurns()
    {
        Game.Start("MainMenu");
        // The other seven two-seat maps are won already: this win completes the eighth.
        foreach (string map in new[] { "pirates_1", "pirates_2", "cartel_1", "cartel_2", "empire_1", "empire_2", "freemen_2" })
            PlayerPrefs.SetInt(map, 6);
        PlayerPrefs.SetInt("Emo", 6);
        Game.Do("tap btn_Campaign");
        ShowSide("Freemen");
        // With only 6 points stored, the third Freemen mission still asks for 12.
        Assert.Equal("Points needed: 12", Label("Mission3/Labels/lbl_Score"));
        // Mission3 is tapped first, but the asserts below show that freemen_1 is the map that
        // loads.
        Game.Do("tap Mission3/btn_TouchArea", "tap Mission1/btn_TouchArea", "wait 3");

        Assert.Equal("CampaignInGame", Engine.CurrentScene);
        Assert.Equal("freemen_1", TileLoader.SelectedMapInfo.Id);
        // The player takes seat 1 here, against an Empire computer in seat 2, and seat 3 stays
        // unused.
        Assert.Equal(1, SystemPlayer.PlayerId);
        Assert.True(PlayerInfos.Players[1].IsLocalPlayer());
        Assert.Equal(Factions.Freemen, PlayerInfos.Players[1].Faction);
        Assert.True(PlayerInfos.Players[2].IsAi);
        Assert.Equal(Factions.Empire, PlayerInfos.Players[2].Faction);
        Assert.False(PlayerInfos.Players[3].IsPlayed);
        Assert.Equal(Localizer.Localize("Level_2p_04"), Label("lbl_MissionName"));
        Assert.Equal(Localizer.Localize("Campaign_FreemenIntro_1"), Label("lbl_Desc"));
        Game.Do("tap btn_Continue", "wait 5");
        Assert.Equal(1, WorldState.GetActivePlayerIndex());

        // The short way to the win: three carriers take the three Empire tiles at once.
        WorldState.SetPlayerState(new PlayerState { Id = 1, NumCredits = 30, NumActiveTaxies = 3, NumTotalTaxies = 3 });
        // Each UseTaxi call sends walkers from one of the player's tiles to an Empire tile: 5 from
        // 14 to 107, 2 from 15 to 106 and 1 from 25 to 95. Three uses in one turn need the three
        // active carriers set just above.
        Map.actualMap.ExecuteAction(Action.CreateActionUseTaxi(5, 14, 107));
        Map.actualMap.ExecuteAction(Action.CreateActionUseTaxi(2, 15, 106));
        Map.actualMap.ExecuteAction(Action.CreateActionUseTaxi(1, 25, 95));
        Game.Do("wait 30");
        Assert.Equal(Localizer.Localize("Label_Victory"), Label("VictoryScreen(Clone)/lbl_Result"));
        Game.Do("wait 5");
        Assert.Equal(Localizer.Localize("Campaign_FreemenOutro_1"), Label("lbl_Desc"));
        Game.Do("tap btn_Continue");
        // freemen_1 had no stored points, so the results show 0/6 before and 6/6 now; 12 is the 6
        // in "Emo" plus these 6.
        Assert.Equal("0/6", Label("lbl_BeforeAmount"));
        Assert.Equal("6/6", Label("lbl_NowAmount"));
        Assert.Equal("12", Label("lbl_CurrentCpAmount"));
        Assert.Equal(6, PlayerPrefs.GetInt("freemen_1"));
        Assert.Equal(12, PlayerPrefs.GetInt("Emo"));
        Assert.Contains(eTitles.Traveler, Titles.GetPlayerTitles());

        Game.Do("tap btn_Continue");
        Assert.Equal("CampaignScreen", Engine.CurrentScene);
        // Back on the map, Mission3 shows its own score instead of a points requirement, because
        // the 12 points now meet its 12.
        Assert.Equal("12", Label("lbl_ConquestPointsAmount"));
        Assert.Equal("Points: 6/6", Label("Mission1/Labels/lbl_Score"));
        Assert.Equal("Points: 0/6", Label("Mission3/Labels/lbl_Score"));

        // The 12 points open the Pirates' first mission: the player sits second, with 90 second turns.
        ShowSide("Pirates");
        // The Pirates map shows a 90 second turn time, and its second mission asks for 18 points,
        // six more than the total now held.
        Assert.Equal("90 seconds", Label("lbl_TurnTimeLenght"));
        Assert.Equal("Points needed: 18", Label("Mission2/Labels/lbl_Score"));
        Game.Do("tap Mission1/btn_TouchArea", "wait 3");
        Assert.Equal("pirates_1", TileLoader.SelectedMapInfo.Id);
        Assert.Equal(TimeLimits.Limit90, TurnTimer.TargetTime);
        // Here the player sits in seat 2 with the Empire computer in seat 1, the reverse of
        // freemen_1.
        Assert.Equal(2, SystemPlayer.PlayerId);
        Assert.Equal(Factions.Pirates, SystemPlayer.Faction);
        Assert.True(PlayerInfos.Players[2].IsLocalPlayer());
        Assert.True(PlayerInfos.Players[1].IsAi);
        Assert.Equal(Factions.Empire, PlayerInfos.Players[1].Faction);
        Assert.Equal(Localizer.Localize("Level_2p_21"), Label("lbl_MissionName"));
        Assert.Equal(Localizer.Localize("Campaign_PirateIntro_1"), Label("lbl_Desc"));
    }
}
