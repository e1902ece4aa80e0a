using System;
using System.IO;
using UnityEngine;
using Xunit;
using static Game;

public class NewsTests
{
    /// <summary>The main menu with the servers' stand-in; what the game prints goes to the returned
    /// writer.</summary>
    private static StringWriter MainMenu(StandIn servers)
    {
        Crosspromo.startCount = 1;
        StringWriter log = new StringWriter();
        // Redirected before Game.Start so that output printed during startup is captured too.
        Console.SetOut(log);
        Game.Start("MainMenu", servers.Port);
        return log;
    }

    private static float Z(string name)
    {
        return Game.Find(name).transform.localPosition.z;
    }

    [Fact]
    public void TheNewsListLoadsFromTheFeedAndAnArticleOpensItsLink()
    {
        TextWriter console = Console.Out;
        using StandIn servers = new StandIn();
        try
        {
            StringWriter log = MainMenu(servers);
            Game.Do("tap btn_News");
            // The third line getting a headline shows that the feed has been loaded.
            Until(() => !string.IsNullOrEmpty(Game.Find("NewsLine2").GetComponent<NewsLine>().lbl_HeadLine.Text));
            Assert.Equal("New maps for online battles", Game.Find("NewsLine0").GetComponent<NewsLine>().lbl_HeadLine.Text);
            // The test expects a shown line at z -0.01 and one pushed back at z 1. An open article
            // takes the front place and the list lines move back, and Exit swaps them again.
            Assert.Equal((-0.01f, 1f), (Z("NewsLine2"), Z("NewsLine3")));
            Game.Do("tap NewsLine1/btn_Forward");
            NewsArticle article = Game.Find("article").GetComponent<NewsArticle>();
            Assert.Equal(("Scoreboards reset", "See the winners", -0.01f), (article.lbl_Title.Text, article.btn_ForwardLink.Text, Z("article")));
            Assert.Equal(1f, Z("NewsLine0"));
            Game.Do("tap btn_ForwardLink");
            Assert.Contains("[OpenURL] http://127.0.0.1:" + servers.Port + "/page/news-2", log.ToString());
            Game.Do("tap btn_Exit");
            Assert.Equal((1f, -0.01f), (Z("article"), Z("NewsLine0")));
        }
        finally
        {
            Console.SetOut(console);
        }
    }

    [Fact]
    public void TheWebViewOpensAtThePromotionsAddressUntilClosed()
    {
        TextWriter console = Console.Out;
        using StandIn servers = new StandIn();
        try
        {
            StringWriter log = MainMenu(servers);
            // The promotions reply must appear in the log before the button is tapped.
            Until(() => log.ToString().Contains("</success>"));
            Game.Do("tap btn_Crosspromo");
            WebViewObject web = Game.Find("WebViewObject").GetComponent<WebViewObject>();
            // While the web view is open, game time is paused at timeScale 0.
            Assert.Equal((true, 0f), (web.Visibility, Time.timeScale));
            Assert.StartsWith("http://127.0.0.1:" + servers.Port + "/promo/show/game/1/device/", web.Url);
            Assert.NotNull(Game.Find("CrossPromo(Clone)"));
            Game.Do("tap btn_Close");
            Assert.Equal((1f, false), (Time.timeScale, CommonPopupManager.Instance.IsPopupOpen));
            Assert.Null(Game.Find("WebViewObject"));
        }
        finally
        {
            // Reset here as well, so that a failed assertion does not leave time paused for later
            // tests.
            Time.timeScale = 1f;
            Console.SetOut(console);
        }
    }

    [Fact]
    public void PickingALevelStartsAGameOnItWithItsSeats()
    {
        NativeWrapper.CurrentGameType = GameType.Unknown;   // as when the picker is started directly
        Game.Start("LevelSelect");
        LevelSelect picker = UnityEngine.Object.FindObjectOfType<LevelSelect>();
        try
        {
            Game.Do("frames 1");
            // GUI.LastFrame holds the text of the last drawn GUI frame; the picker lists 2p_04
            // before the pick and no longer does after it.
            Assert.Contains("grid: 2p_04", GUI.LastFrame);
            Game.Do("gui 2p_04", "wait 10");
            Assert.Equal(("2p_04", "CampaignInGame", 46), (picker.level.name, Engine.CurrentScene, UnityEngine.Object.FindObjectsOfType<Tile>().Length));
            Assert.Equal("2p_04", Map.actualMap.GetComponent<TileLoader>().LevelInfo.Name);
            Assert.DoesNotContain("grid: 2p_04", GUI.LastFrame);
            Player seat = PlayerInfos.GetCurrentPlayer();
            // The current seat is this device's player, local and human, while seat 2 is a
            // computer.
            Assert.Equal((SystemPlayer.PlayerId, true, false, true), (seat.Id, seat.IsLocal, seat.IsAi, PlayerInfos.Players[2].IsAi));
        }
        finally
        {
            // Destroyed even on failure, so that a later FindObjectOfType does not find this
            // picker.
            UnityEngine.Object.DestroyImmediate(picker.gameObject);
        }
    }
}
