/*
 * Scripts the game from the Logo scene and checks that it reaches the localized main menu, and
 * that the name prompt rejects a two-letter name before storing a longer one in PlayerPrefs.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void LogoFadesThroughTheIntroToTheLocalizedMainMenu()
    {
        Game.Start("Logo", name: null);
        Game.Do("wait 4");
        Assert.Equal("Logo", Engine.CurrentScene);
        // After wait 4 the Logo still shows; by the added wait 8 the main menu must be up.
        Game.Do("wait 8");
        Assert.Equal("MainMenu", Engine.CurrentScene);
        Assert.Equal("Campaign", Game.Text("btn_Campaign"));
        Assert.Equal("Create Game", Game.Text("btn_CreateBattle"));
    }

    [Fact]
    public void AShortNameGetsTheErrorAndTheInputAgainAndALongerOneIsStored()
    {
        Game.Start("Logo", name: null);
        Game.Do("key Space", "wait 1", "tap tF_Input", "type ab", "tap btn_Ok");
        Assert.NotNull(Game.Find("Cp_Error(Clone)"));
        Assert.False(PlayerPrefs.HasKey("Name"));
        Game.Do("tap btn_Ok");
        Assert.NotNull(Game.Find("Cp_TextInput(Clone)"));
        Game.Do("tap tF_Input", "type Alice", "tap btn_Ok");
        Assert.Equal("Alice", PlayerPrefs.GetString("Name"));
        Assert.Null(Game.Find("Cp_TextInput(Clone)"));
    }
}
