using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>The servers' stand-in (stubs/Servers, built beside the tests) as a process on a free
/// port, with an optional data file; stopped on Dispose.</summary>
public sealed class StandIn : IDisposable
{
    private readonly Process process;
    private readonly ManualResetEventSlim ready = new ManualResetEventSlim();
    private readonly string data = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N") + ".json");
    private int handled;

    public int Port { get; }

    /// <summary>Requests answered so far (each answer is logged after its change is stored).</summary>
    public int Handled => Volatile.Read(ref handled);

    public StandIn(string json = null)
    {
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        Port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        if (json != null)
            File.WriteAllText(data, json);
        DirectoryInfo output = new DirectoryInfo(AppContext.BaseDirectory);
        string dll = Path.Combine(output.Parent.Parent.Parent.Parent.FullName, "stubs", "Servers", "bin", output.Parent.Name, output.Name, "Servers.dll");
        Assert.True(File.Exists(dll), "build stubs/Servers first: " + dll);
        process = new Process { StartInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false } };
        foreach (string a in new[] { dll, "--port", Port.ToString(), "--data", data })
            process.StartInfo.ArgumentList.Add(a);
        process.OutputDataReceived += (s, e) =>
        {
            if (e.Data == null)
                return;
            if (e.Data.Contains("listening"))
                ready.Set();
            else if (e.Data.Contains(" -> "))
                Interlocked.Increment(ref handled);
        };
        process.Start();
        process.BeginOutputReadLine();
        Assert.True(ready.Wait(TimeSpan.FromSeconds(30)), "the servers' stand-in did not start");
    }

    public void Dispose()
    {
        process.Kill(true);
        process.WaitForExit();
        File.Delete(data);
    }

    /// <summary>Runs frames until the condition holds (10 s at most).</summary>
    public static void Until(Func<bool> condition)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed.TotalSeconds < 10, "timed out");
            Program.Frames(1);
        }
    }

    /// <summary>A stats row for the data file.</summary>
    public static string Row(string dev, int mt, string name, int elo, int cnt)
    {
        return "{\"devID\":\"" + dev + "\",\"mt\":" + mt + ",\"name\":\"" + name + "\",\"elo\":" + elo + ",\"conf\":80,\"cnt\":" + cnt + "}";
    }
}

public class StatsTests
{
    [Fact]
    public void ASavedRatingComesBackRankedAndANameAnotherDeviceSavedIsRefused()
    {
        using StandIn servers = new StandIn("{\"stats\":[" + StandIn.Row("other", 0, "Player", 1200, 5) + "]}");
        Crosspromo.startCount = 1;
        Game.Start("MainMenu", servers.Port, null);
        Game.Do("tap btn_Cancel", "tap btn_CreateBattle");
        StandIn.Until(() => Game.Find("Cp_Error(Clone)") != null);
        Assert.StartsWith("This name is too short or already taken", Game.Find("lbl_Desc").GetComponent<SpriteText>().Text);
        Assert.Null(Game.Find("Cp_BuyThis(Clone)"));
        Assert.False(PlayerPrefs.HasKey("Name"));
        Game.Do("tap btn_Ok");

        SystemPlayer.SetName("Alice");
        int before = servers.Handled;
        SystemPlayer.UpdateRating(PlayerRatingType.TwoPlayer, new PlayerRating(1100, 75, 3));
        StandIn.Until(() => servers.Handled > before);
        SCR_ListMatchStats list = null;
        SystemPlayer.Communicator.ListMatchStats(SystemPlayer.GetUniqueId(), PlayerRatingType.TwoPlayer, 0, (r, e) => list = (SCR_ListMatchStats)r);
        StandIn.Until(() => list != null);
        Assert.Equal(2, list.results.Count);
        SCR_SingleStat mine = list.results[1];
        Assert.Equal((2, "Alice", 1100, 75, 1, SystemPlayer.GetUniqueId()), (mine.rank, mine.name, mine.elo, mine.conf, mine.cnt, mine.devID));
        Assert.Equal((1, "Player"), (list.results[0].rank, list.results[0].name));
    }

    private static string Line(int i)
    {
        LboardInfoLine line = Game.Find("LboardInfoLine" + i).GetComponent<LboardInfoLine>();
        return line.lbl_No.Text + " " + line.lbl_Name.Text + " " + line.lbl_SP.Text + " " + line.lbl_Matches.Text;
    }

    private static bool Enabled(string button)
    {
        return Game.Find(button).GetComponent<UIButton>().controlIsEnabled;
    }

    [Fact]
    public void TheScoreboardsPageByTenThroughTopNextPrevAndTheFilter()
    {
        StringBuilder rows = new StringBuilder();
        for (int i = 0; i < 20; i++)
            rows.Append(StandIn.Row("dev" + i, 4, "Cmdr" + i, 1500 - i * 10, i + 1)).Append(',');
        for (int i = 0; i < 3; i++)
            rows.Append(StandIn.Row("dev" + i, 0, "Cmdr" + i, 1100 + i * 50, 2)).Append(',');
        using StandIn servers = new StandIn("{\"stats\":[" + rows.ToString().TrimEnd(',') + "]}");
        Game.Start("ProgressScene", servers.Port);
        Game.Do("tap btn_Leaderboard");
        StandIn.Until(() => Line(0) == "1 Cmdr0 1500 1");
        Assert.Equal("10 Cmdr9 1410 10", Line(9));
        Assert.False(Enabled("btn_Prev"));
        // A full page may be the last: the next one is asked ahead, and Next turns off when it is empty.
        Game.Do("tap btn_Next");
        StandIn.Until(() => Line(0) == "11 Cmdr10 1400 11" && !Enabled("btn_Next"));
        Assert.Equal("20 Cmdr19 1310 20", Line(9));
        Assert.True(Enabled("btn_Prev"));
        Game.Do("tap btn_Prev");
        StandIn.Until(() => Line(0) == "1 Cmdr0 1500 1" && Enabled("btn_Next"));
        Game.Do("tap btn_Next");
        StandIn.Until(() => Line(0) == "11 Cmdr10 1400 11");
        Game.Do("tap btn_Top");
        StandIn.Until(() => Line(0) == "1 Cmdr0 1500 1" && !Enabled("btn_Prev"));
        Game.Do("tap rBtn_2P");
        StandIn.Until(() => Line(0) == "1 Cmdr2 1200 2");
        Assert.Equal(("3 Cmdr0 1100 2", "   "), (Line(2), Line(3)));
        Assert.False(Enabled("btn_Next"));
    }
}
