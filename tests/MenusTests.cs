/*
 * Drives the main menu's sub-screens through Game.Start and Game.Do command strings, then checks
 * what each screen leaves behind: PlayerPrefs keys, singleton state such as SoundManager.Instance,
 * GfxSettings and Localizer, and the visible SpriteText labels. TapRow and Shown let a test reach
 * a row's button through the label it displays, since the rows share control names. Tests share
 * this process's PlayerPrefs and singletons, so some restore what they change, and Dispose sets
 * the language back to English.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;
using Object = UnityEngine.Object;

/// <summary>Progress, settings, how to play and credits, from the main menu.</summary>
public class MenusTests : IDisposable
{
    public void Dispose()
    {
        // The string table is process-wide: later tests read English.
        if (Localizer.Current != Localizer.Locals.English)
            Localizer.Current = Localizer.Locals.English;
    }

    /// <summary>Taps the control so named in the row (list item or settings bar) whose label shows the text.</summary>
    private static void TapRow(string label, string control)
    {
        // Last takes the final visible label with that text, and the control is looked up as a
        // sibling under the label's parent. The three frames let the tap's effects settle before
        // the caller asserts.
        Shown().Last(t => t.Text == label).transform.parent.Find(control).GetComponent<AutoSpriteControlBase>().Tap();
        Program.Frames(3);
    }

    private static SpriteText[] Shown()
    {
        // Labels on inactive objects, such as hidden panels, are left out, so a tapped row is one
        // that is on screen.
        return Object.FindObjectsOfType(typeof(SpriteText)).Cast<SpriteText>().Where(t => t.gameObject.activeInHierarchy).ToArray();
    }

    [Fact]
    public void AnOwnedTitleIsChosenAndStoredAndTheTrophiesShowTheEarnedBits()
    {
        Game.Start("MainMenu");
        // One bit per owned title, at the position of its enum value: Chief and Baron are owned
        // and Admiral is not, so the Admiral tap below stores nothing.
        PlayerPrefs.SetInt("Titles", 1 << (int)eTitles.Chief | 1 << (int)eTitles.Baron);
        PlayerPrefs.SetInt("Achievements", 1 << (int)eAchievementType.OneAtATime);
        Game.Do("tap btn_Progress", "tap btn_Titles");
        TapRow("Admiral", "rBtn_Item");
        Assert.False(PlayerPrefs.HasKey("TitleIdx"));
        TapRow("Baron", "rBtn_Item");
        Assert.Equal((int)eTitles.Baron, PlayerPrefs.GetInt("TitleIdx"));
        Assert.Equal("Baron", SystemPlayer.GetTitle());
        // Opened again, the list shows the stored title chosen.
        Game.Do("tap btn_Back", "tap btn_Titles");
        // The test takes animation index 0 as a radio button's chosen state, so exactly one row,
        // Baron, should show it.
        Assert.Equal(new[] { "Baron" }, Shown().Where(t => t.name == "lbl_Title" && t.transform.parent.Find("rBtn_Item").GetComponent<UIRadioBtn>().CurAnimIndex == 0).Select(t => t.Text));

        Game.Do("tap btn_Back", "tap btn_Achievments");
        AchItem[] items = Object.FindObjectsOfType(typeof(AchItem)).Cast<AchItem>().ToArray();
        Assert.Equal(12, items.Length);
        // StateNum 0 marks an earned trophy, and only the One at a Time bit was set above.
        Assert.Equal(new[] { "One at a Time" }, items.Where(a => a.tBtn_AchBgr.StateNum == 0).Select(a => a.lbl_AchName.Text));

        // No stats server answers: the scoreboard still opens, with blank rows.
        Game.Do("tap btn_Back", "tap btn_Leaderboard", "wait 1");
        Assert.Equal("Scoreboard", Label("lbl_Lboard"));
        Game.Do("tap btn_Back", "tap btn_Back");
        Assert.Equal("MainMenu", Engine.CurrentScene);
    }

    [Fact]
    public void AnAppliedVolumeIsStoredAndShownAgainAndACancelledOneIsRestored()
    {
        Game.Start("MainMenu");
        // Known start values make the steps exact: one plus tap moves 0.52 to 0.53, and two minus
        // taps move 0.8 to 0.78.
        SoundManager.Instance.EffectsVolume = 0.52f;
        SoundManager.Instance.MusicVolume = 0.8f;
        Game.Do("tap btn_Settings", "tap btn_EffPlus", "tap btn_Apply", "wait 2");
        Assert.Equal("MainMenu", Engine.CurrentScene);
        Assert.Equal(0.53f, PlayerPrefs.GetFloat("EffectsVolume"));

        Game.Do("tap btn_Settings");
        // The stored fraction is shown as a whole percentage, so 0.53 reads "53%".
        Assert.Equal("53%", Label("lbl_EffectsVal"));
        Game.Do("tap btn_MisucMinus", "tap btn_MisucMinus");
        Assert.Equal("78%", Label("lbl_MusicVal"));
        // The music source changes while the screen is open, before anything is applied.
        Assert.Equal(0.78f, SoundManager.Instance.MusicSource.volume);
        Game.Do("tap btn_Back");
        Assert.Equal("MainMenu", Engine.CurrentScene);
        // Back without Apply leaves the stored value at 0.8 and sets the live source back to it.
        Assert.Equal(0.8f, PlayerPrefs.GetFloat("MusicVolume"));
        Assert.Equal(0.8f, SoundManager.Instance.MusicSource.volume);
        // Escape leaves as Back does.
        Game.Do("tap btn_Settings", "tap btn_MisucMinus", "key Escape");
        Assert.Equal("MainMenu", Engine.CurrentScene);
        Assert.Equal(0.8f, PlayerPrefs.GetFloat("MusicVolume"));
    }

    [Fact]
    public void TheLanguageBarSwitchesEveryTextToGermanAndTheShadowsBarIsStored()
    {
        Game.Start("MainMenu");
        // Kept so the toggle can be checked against it and restored at the end, since GfxSettings
        // outlives this test.
        bool shadows = GfxSettings.Shadows;
        Game.Do("tap btn_Settings");
        // Two Next taps on the language row move English to German, but only Apply switches
        // Localizer.Current.
        TapRow("Language", "btn_Next");
        TapRow("Language", "btn_Next");
        TapRow("Shadows", "btn_Next");
        Assert.Equal(Localizer.Locals.English, Localizer.Current);
        Game.Do("tap btn_Apply", "wait 2");
        Assert.Equal(Localizer.Locals.German, Localizer.Current);
        Assert.Equal((int)Localizer.Locals.German, PlayerPrefs.GetInt("Local"));
        Assert.Equal("Kampagne", Game.Text("btn_Campaign"));
        Assert.Equal(!shadows, GfxSettings.Shadows);
        // Shadows are stored as 1 when on and 0 when off.
        Assert.Equal(shadows ? 0 : 1, PlayerPrefs.GetInt("GfxShadows"));

        Game.Do("tap btn_Settings");
        Assert.Equal("Einstellungen", Label("lbl_Settings"));
        Assert.Contains(Shown(), t => t.Text == "Deutsch");
        // A missing string-table key would show as a "Localization not found" text.
        Assert.DoesNotContain(Shown(), t => t.Text.StartsWith("Localization not found"));
        GfxSettings.Shadows = shadows;
    }

    [Fact]
    public void TheHowToPlayTabsTheTileOptionsAndTheCreditsShowAndBackReturnsToTheMenu()
    {
        Game.Start("MainMenu");
        // Tab 2 fills lbl_Info with the victory conditions text; tab 1 empties it and shows the
        // controls prefab instead.
        Game.Do("tap btn_HowToPlay", "tap btn_GeneralInfo", "tap rBtn_2");
        Assert.Equal(Localizer.Localize("Desc_VictoryConditions"), Label("lbl_Info"));
        Game.Do("tap rBtn_1");
        Assert.Equal("", Label("lbl_Info"));
        Assert.NotNull(Game.Find("ControlsHowTo(Clone)"));

        Game.Do("tap btn_Back", "tap btn_TileOptions");
        // The tile options open on the harvester's commands. Tab 4 replaces them with the armory's
        // commands and the barrack description, destroying the earlier clone.
        Assert.NotNull(Game.Find("Commands_HarvesterPC(Clone)"));
        Game.Do("tap rBtn_4");
        Assert.Equal(Localizer.Localize("Desc_Barrack"), Label("lbl_Info"));
        Assert.NotNull(Game.Find("Commands_ArmoryPC(Clone)"));
        Assert.Null(Game.Find("Commands_HarvesterPC(Clone)"));
        Assert.DoesNotContain(Shown(), t => t.Text.StartsWith("Localization not found"));
        Game.Do("tap btn_Back", "tap btn_Back");
        Assert.Equal("MainMenu", Engine.CurrentScene);

        Game.Do("tap btn_Credits");
        Assert.Equal("Credits", Engine.CurrentScene);
        Game.Do("tap btn_Back");
        Assert.Equal("MainMenu", Engine.CurrentScene);
    }
}
