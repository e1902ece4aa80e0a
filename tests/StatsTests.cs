/*
 * Feeds the game stats rows as JSON through a local HTTP object and checks two flows: choosing a
 * name and uploading a rating against an existing row, and paging the leaderboard. Row builds one
 * stats entry, and Line reads a shown leaderboard row back from its labels. Asynchronous results
 * are polled with Until.
 */
using System.Text;
using UnityEngine;
using Xunit;
using static Game;

public class StatsTests
{
    /// <summary>A stats row for the data file.</summary>
    private static string Row(string dev, int mt, string name, int elo, int cnt)
    {
        // conf is fixed at 80; mt picks the rating list, since rows with mt 0 come back for the
        // two-player type and rows with mt 4 fill the leaderboard's first view.
        return "{\"devID\":\"" + dev + "\",\"mt\":" + mt + ",\"name\":\"" + name + "\",\"elo\":" + elo + ",\"conf\":80,\"cnt\":" + cnt + "}";
    }

    [Fact]
    public void ASavedRatingComesBackRankedAndANameAnotherDeviceSavedIsRefused()
    {
        using StandIn servers = new StandIn("{\"stats\":[" + Row("other", 0, "Player", 1200, 5) + "]}");
        Crosspromo.startCount = 1;
        Game.Start("MainMenu", servers.Port, null);
        // The seeded row holds the name Player for device other, and the assertions below expect
        // the name check to fail with the error popup.
        Game.Do("tap btn_Cancel", "tap btn_CreateBattle");
        Until(() => Game.Find("Cp_Error(Clone)") != null);
        Assert.StartsWith("This name is too short or already taken", Label("lbl_Desc"));
        Assert.Null(Game.Find("Cp_BuyThis(Clone)"));
        Assert.False(PlayerPrefs.HasKey("Name"));
        // The name input opens again; a free name is checked, stored and leads on to the setup.
        Game.Do("tap btn_Ok", "tap tF_Input", "type Carol", "tap btn_Ok");
        Until(() => Engine.CurrentScene == "CreateBattleScreen");
        Assert.Equal("Carol", PlayerPrefs.GetString("Name"));

        SystemPlayer.SetName("Alice");
        int before = servers.Handled;
        // Handled rising shows that the upload reached the server before the list is queried.
        SystemPlayer.UpdateRating(PlayerRatingType.TwoPlayer, new PlayerRating(1100, 75, 3));
        Until(() => servers.Handled > before);
        SCR_ListMatchStats list = null;
        SystemPlayer.Communicator.ListMatchStats(SystemPlayer.GetUniqueId(), PlayerRatingType.TwoPlayer, 0, (r, e) => list = (SCR_ListMatchStats)r);
        Until(() => list != null);
        // Ranked by elo, Player (1200) comes first and Alice (1100) second; the stored cnt reads 1
        // while the uploaded rating carried 3.
        Assert.Equal(2, list.results.Count);
        SCR_SingleStat mine = list.results[1];
        Assert.Equal((2, "Alice", 1100, 75, 1, SystemPlayer.GetUniqueId()), (mine.rank, mine.name, mine.elo, mine.conf, mine.cnt, mine.devID));
        Assert.Equal((1, "Player"), (list.results[0].rank, list.results[0].name));
    }

    private static string Line(int i)
    {
        // Rows are found by the names LboardInfoLine0 to LboardInfoLine9, and the text joins rank,
        // name, elo and matches with spaces, so an empty row reads as three spaces.
        LboardInfoLine line = Game.Find("LboardInfoLine" + i).GetComponent<LboardInfoLine>();
        return line.lbl_No.Text + " " + line.lbl_Name.Text + " " + line.lbl_SP.Text + " " + line.lbl_Matches.Text;
    }

    [Fact]
    public void TheScoreboardsPageByTenThroughTopNextPrevAndTheFilter()
    {
        StringBuilder rows = new StringBuilder();
        // Twenty mt 4 rows, with elo from 1500 down to 1310 in steps of 10, fill exactly two pages
        // of ten.
        for (int i = 0; i < 20; i++)
            rows.Append(Row("dev" + i, 4, "Cmdr" + i, 1500 - i * 10, i + 1)).Append(',');
        // Three mt 0 rows with elo 1100, 1150 and 1200 feed the 2P filter, which ranks them Cmdr2,
        // Cmdr1, Cmdr0.
        for (int i = 0; i < 3; i++)
            rows.Append(Row("dev" + i, 0, "Cmdr" + i, 1100 + i * 50, 2)).Append(',');
        using StandIn servers = new StandIn("{\"stats\":[" + rows.ToString().TrimEnd(',') + "]}");
        Game.Start("ProgressScene", servers.Port);
        Game.Do("tap btn_Leaderboard");
        Until(() => Line(0) == "1 Cmdr0 1500 1");
        Assert.Equal("10 Cmdr9 1410 10", Line(9));
        Assert.False(Enabled("btn_Prev"));
        // A full page may be the last: the next one is asked ahead, and Next turns off when it is empty.
        Game.Do("tap btn_Next");
        Until(() => Line(0) == "11 Cmdr10 1400 11" && !Enabled("btn_Next"));
        Assert.Equal("20 Cmdr19 1310 20", Line(9));
        Assert.True(Enabled("btn_Prev"));
        Game.Do("tap btn_Prev");
        Until(() => Line(0) == "1 Cmdr0 1500 1" && Enabled("btn_Next"));
        Game.Do("tap btn_Next");
        Until(() => Line(0) == "11 Cmdr10 1400 11");
        Game.Do("tap btn_Top");
        Until(() => Line(0) == "1 Cmdr0 1500 1" && !Enabled("btn_Prev"));
        // A query that fails keeps the page shown: Top fails on the first page, then Next shows the second.
        string url = ServerCommunication.URL;
        // The /down path makes the Top query fail; the old URL is restored before Next, so the
        // second page must still follow the first.
        ServerCommunication.URL = "http://127.0.0.1:" + servers.Port + "/down";
        Game.Do("wait 1");
        int before = servers.Handled;
        Game.Do("tap btn_Top");
        Until(() => servers.Handled > before);
        Game.Do("wait 1");
        ServerCommunication.URL = url;
        Game.Do("tap btn_Next");
        Until(() => Line(0) == "11 Cmdr10 1400 11");
        Game.Do("tap rBtn_2P");
        Until(() => Line(0) == "1 Cmdr2 1200 2");
        // With only three two-player rows, the fourth line is blank and Next stays off.
        Assert.Equal(("3 Cmdr0 1100 2", "   "), (Line(2), Line(3)));
        Assert.False(Enabled("btn_Next"));
    }
}
