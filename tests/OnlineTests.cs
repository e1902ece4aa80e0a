using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;
using static Game;
using Object = UnityEngine.Object;

/// <summary>The online battle and its ranked results: this test process is the game that creates
/// the room; a second host process (typed input on its standard input) finds and joins it. Both
/// use one servers' stand-in, whose master server listens on 23466, the port that
/// PlayerCommon.SetupNetwork fixes.</summary>
public sealed class OnlineTests : IDisposable
{
    private const int MasterPort = 23466;
    private static readonly string Output = AppContext.BaseDirectory;
    private readonly List<Process> processes = new List<Process>();
    private readonly List<string> peerLines = new List<string>();
    private Process peer;
    private StandIn servers;
    private int port, waitsSent, waitsRun;

    public void Dispose()
    {
        Network.Disconnect();
        FindBattleGui.DestroyMaker();
        CreateBattle.LastRoomSettings = null;
        foreach (Process p in processes)
        {
            if (!p.HasExited)
                p.Kill(true);
            p.WaitForExit();
        }
        servers?.Dispose();
    }

    private Process Start(string dll, IEnumerable<string> args, Action<string> line)
    {
        Process p = new Process { StartInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardInput = true, UseShellExecute = false } };
        p.StartInfo.ArgumentList.Add(dll);
        foreach (string a in args)
            p.StartInfo.ArgumentList.Add(a);
        p.OutputDataReceived += (s, e) =>
        {
            if (e.Data != null)
                line(e.Data);
        };
        p.Start();
        p.BeginOutputReadLine();
        processes.Add(p);
        return p;
    }

    /// <summary>The servers' stand-in, its master server on 23466 too unless a stand-in already
    /// holds that port.</summary>
    private void StartServers()
    {
        servers = new StandIn(masterPort: MasterPort);
        port = servers.Port;
    }

    /// <summary>The servers' stand-in, this game in the create battle screen (after its name
    /// check), and the other game, named Bobby, in the join screen.</summary>
    private void StartBoth(string name)
    {
        StartServers();

        string local = "http://127.0.0.1:" + port;
        peer = Start(Path.Combine(Output, "Host.dll"), new[] { "--scene", "MainMenu", "--prefs", Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")),
            "--frame-ms", "0", "--stats-url", local + "/commands.php", "--news-url", local + "/news", "--promo-url", local + "/promo" }, l =>
        {
            lock (peerLines)
                peerLines.Add(l);
            if (l == "> wait 0.2")
                Interlocked.Increment(ref waitsRun);
        });
        Crosspromo.startCount = 1;
        // A rating that an earlier test left in this process is not this new device's.
        if (SystemPlayer.PlayerRatingUpToDate)
            SystemPlayer.Rating = new RatingGroup { Ratings = new[] { new PlayerRating(), new PlayerRating(), new PlayerRating() } };
        Game.Start("MainMenu", port, null);
        GfxSettings.HudMode = eHudMode.touch;
        Game.Do("tap tF_Input", "type " + name, "tap btn_Ok", "tap btn_CreateBattle");
        Peer("tap tF_Input", "type Bobby", "tap btn_Ok", "tap btn_JoinBattle");
        Until(() => Engine.CurrentScene == "CreateBattleScreen" && PeerSaid(l => l == "[scene] JoinBattleScene"));
    }

    private void Peer(params string[] commands)
    {
        foreach (string c in commands)
            peer.StandardInput.WriteLine(c);
        peer.StandardInput.Flush();
    }

    private int PeerMark
    {
        get
        {
            lock (peerLines)
                return peerLines.Count;
        }
    }

    private bool PeerSaid(Func<string, bool> match, int from = 0)
    {
        lock (peerLines)
            return peerLines.Skip(from).Any(match);
    }

    /// <summary>Runs both games until the condition holds. The other game only runs frames while
    /// it reads commands: it gets a short wait whenever it has run the one before.</summary>
    private void Until(Func<bool> condition, int seconds = 60)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out; the other game said:\n" + string.Join("\n", peerLines.Skip(Math.Max(0, PeerMark - 40))));
            if (waitsSent == Volatile.Read(ref waitsRun))
            {
                waitsSent++;
                Peer("wait 0.2");
            }
            Program.Frames(6);
        }
    }

    /// <summary>The other game's `show` lines about the map tile.</summary>
    private string PeerTile(int index)
    {
        int mark = PeerMark;
        Peer("show");
        Until(() => PeerSaid(l => l.StartsWith("camera:"), mark));
        lock (peerLines)
            return peerLines.Skip(mark).LastOrDefault(l => l.StartsWith("  tile " + index + " ")) ?? "";
    }

    /// <summary>Creates a two-seat online room on the first two-player map, which the other game
    /// finds with Join Battle; both ready and wait for the game to start.</summary>
    private void JoinedAndLoaded()
    {
        Game.Do("tap Slot2/BigState(Clone)/btn_BigState", "tap rBtn_Online", "tap rBtn_Map1", "tap btn_JoinQueue");
        Until(() => Network.isServer && Game.Find("BattleGui") != null);
        Peer("tap btn_JoinQueue");
        Until(() => BattleGui.Settings.Players.Any(p => p != null && p.HasPlayer && p.Name == "Bobby") && PeerSaid(l => l == "[RPC] SetMap - players: 2 map: 2p_04"));
        Assert.Single(Network.connections);
        Until(() => Game.Find("tBtn_Ready").GetComponent<UIStateToggleBtn>().controlIsEnabled && PeerSaid(l => l.Contains("Found my player")));
        Game.Do("tap tBtn_Ready");
        Peer("tap tBtn_Ready");
        Until(() => Engine.CurrentScene == "CampaignInGame" && Map.actualMap != null && Map.actualMap.IsLoaded() && PeerSaid(l => l.Contains("All Player Loaded")));
        Assert.Equal("2p_04", TileLoader.SelectedMapInfo.Level);
    }

    /// <summary>Waits for this game's turn; the other game ends its own once its turn has begun
    /// there (after the peer's line <paramref name="mark"/>).</summary>
    private void MyTurn(int mark = 0)
    {
        Until(() => !Map.actionManager.IsRunning && WorldState.GetActivePlayerIndex() > 0);
        if (WorldState.GetActivePlayerIndex() != Me)
        {
            Until(() => PeerSaid(l => l.StartsWith("OnEndTurnExecuted - activePlayerIdx: " + (3 - Me)), mark));
            Peer("tap btn_EndTurn", "tap btn_Ok");
            Until(() => WorldState.GetActivePlayerIndex() == Me && !Map.actionManager.IsRunning);
        }
    }

    [Fact]
    public void ARoomOneGameRegistersIsJoinedByTheOtherItsActionsShowOnBothAndALeaverBecomesAComputerSeat()
    {
        StartBoth("Alice");
        JoinedAndLoaded();
        int other = 3 - Me;
        Assert.True(PlayerInfos.Players[other].IsNetwork && !PlayerInfos.Players[other].IsAi);

        MyTurn();
        Tile site = Tiles(Me).OrderByDescending(t => t.layers).First();
        Assert.DoesNotContain("harvester", PeerTile(site.TileIndex));
        Game.Do("tile " + site.TileIndex, "tap BuildHarvester(Clone)", "tile " + site.TileIndex, "wait 1");
        Assert.True(site.hasHarvester);
        Until(() => PeerTile(site.TileIndex).Contains("harvester (inactive)"));

        // The other player quits to the main menu: its seat plays on here as a computer.
        Peer("tap btn_Pause", "tap btn_Quit", "tap Cp_Confirm(Clone)/btn_Ok");
        Until(() => Network.connections.Length == 0 && PlayerInfos.Players[other].IsAi);
        Assert.Equal(DifficultyLevel.Skilled, PlayerInfos.Players[other].Difficulty);
        Game.Do("tap endTurn/btn_EndTurn", "tap endTurn/btn_Ok");
        Until(() => WorldState.GetActivePlayerIndex() == Me && !Map.actionManager.IsRunning);
    }

    [Fact]
    public void WhenTheRoomsCreatorClosesItsGameTheOtherPlaysOnWithThatSeatAsAComputer()
    {
        StartBoth("Alice");
        JoinedAndLoaded();
        Game.Do("quit");
        Until(() => PeerSaid(l => l.StartsWith("[RPC] Remove Player")));
        int mark = PeerMark;
        Peer("show");
        Until(() => PeerSaid(l => l.StartsWith("camera:"), mark));
        Assert.True(PeerSaid(l => l.Contains("\"Alice\" computer Skilled"), mark));
        Assert.False(PeerSaid(l => l.Contains("Lost connection")));
    }

    [Fact]
    public void WhenARankedGameEndsBothGamesSaveTheirNewRatings()
    {
        StartBoth("Alice");
        JoinedAndLoaded();
        Assert.Equal(PlayerRatingType.TwoPlayer, BattleGui.Settings.RatingType);

        // Alice harvests her own land away: a harvester on each tile, then power harvests.
        MyTurn();
        foreach (Tile t in Tiles(Me))
            Game.Do("tile " + t.TileIndex, "tap BuildHarvester(Clone)", "tile " + t.TileIndex, "wait 1");
        int mark = PeerMark;
        Game.Do("tap endTurn/btn_EndTurn", "tap endTurn/btn_Ok");
        MyTurn(mark);
        while (Tiles(Me).Count > 0)
        {
            Tile t = Tiles(Me).First(x => x.activeHarvester);
            Game.Do("tile " + t.TileIndex, "tap PowerHarvest(Clone)", "tile " + t.TileIndex, "wait 1");
            Until(() => !Map.actionManager.IsRunning);
        }

        SCR_ListMatchStats list = null;
        Until(() =>
        {
            if (list != null && list.results.Count == 2)
                return true;
            SystemPlayer.Communicator.ListMatchStats(SystemPlayer.GetUniqueId(), PlayerRatingType.TwoPlayer, 0, (r, e) => list = (SCR_ListMatchStats)r);
            Program.Frames(30);
            return false;
        });
        Assert.Equal(new[] { "1 Bobby 1010 81 1", "2 Alice 990 81 1" }, list.results.Select(r => r.rank + " " + r.name + " " + r.elo + " " + r.conf + " " + r.cnt));
    }

    /// <summary>Hears this process's requests over HTTP, for the game type of the master server's list.</summary>
    private sealed class Requests : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>, IDisposable
    {
        private readonly List<IDisposable> subscriptions = new List<IDisposable>();
        private volatile string gameType;

        public Requests()
        {
            subscriptions.Add(DiagnosticListener.AllListeners.Subscribe(this));
        }

        public string GameType()
        {
            return gameType;
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                lock (subscriptions)
                    subscriptions.Add(listener.Subscribe(this));
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            Uri uri = (e.Value?.GetType().GetProperty("Request")?.GetValue(e.Value) as HttpRequestMessage)?.RequestUri;
            if (uri != null && uri.AbsolutePath == "/master/list")
                gameType = Uri.UnescapeDataString(uri.Query.Substring("?gameType=".Length));
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }

        public void Dispose()
        {
            lock (subscriptions)
                subscriptions.ForEach(s => s.Dispose());
        }
    }

    /// <summary>Registers the rooms (gameName, players joined of 2, whether it listens) under the game
    /// type that the search, started in the join screen with the taps given, asks the master server
    /// for; returns the index of the first listening room that the search connects to.</summary>
    private int FirstTried(string[] taps, params (string name, int joined, bool listens)[] rooms)
    {
        StartServers();
        TcpListener[] open = rooms.Select(r => r.listens ? new TcpListener(IPAddress.Loopback, 0) : null).ToArray();
        Array.ForEach(open, l => l?.Start());
        int[] ports = open.Select(l => l == null ? StandIn.FreePort() : ((IPEndPoint)l.LocalEndpoint).Port).ToArray();
        using HttpClient http = new HttpClient();
        Requests requests = new Requests();
        try
        {
            // The rooms are registered under the game type that the search asks the master server for.
            Game.Start("JoinBattleScene", port);
            Game.Do(taps);
            Game.Do("tap btn_JoinQueue");
            Stopwatch watch = Stopwatch.StartNew();
            string gameType;
            while ((gameType = requests.GameType()) == null)
            {
                Assert.True(watch.Elapsed.TotalSeconds < 20, "the search never asked for the rooms");
                Program.Frames(6);
            }
            for (int i = 0; i < rooms.Length; i++)
                http.PostAsync("http://127.0.0.1:" + MasterPort + "/master/register", new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "gameType", gameType }, { "gameName", rooms[i].name }, { "ip", "127.0.0.1" }, { "port", ports[i].ToString() },
                    { "connectedPlayers", rooms[i].joined.ToString() }, { "playerLimit", "2" }
                })).Result.EnsureSuccessStatusCode();
            int tried;
            while ((tried = Array.FindIndex(open, l => l != null && l.Pending())) < 0)
            {
                Assert.True(watch.Elapsed.TotalSeconds < 20, "no listening room was tried");
                Program.Frames(6);
            }
            return tried;
        }
        finally
        {
            requests.Dispose();
            Array.ForEach(open, l => l?.Stop());
            foreach (int at in ports)
                http.PostAsync("http://127.0.0.1:" + MasterPort + "/master/unregister", new FormUrlEncodedContent(new Dictionary<string, string> { { "guid", "127.0.0.1:" + at } })).Wait();
        }
    }

    [Fact]
    public void ARoomThatCouldNotBeJoinedIsTriedAfterTheOthers()
    {
        // Two rooms: the fuller one refuses connections, the other one listens.
        Assert.Equal(1, FirstTried(new string[0], ("2p_04;2;friendly;1000;1", 1, false), ("2p_04;2;friendly;1000;1", 0, true)));
    }

    [Fact]
    public void ARankedSearchAmongRoomsWellBelowItsRatingTriesTheClosestFirst()
    {
        // A new player's rating is 1000: both rooms are more than 100 below it.
        Assert.Equal(0, FirstTried(new[] { "tap btn_MatchType", "tap rBtn_R" }, ("2p_04;2;ranked;850;1", 1, true), ("2p_04;2;ranked;500;1", 1, true)));
    }

    /// <summary>This game alone in the create battle screen: the taps given, then Join Queue; waits
    /// for its room.</summary>
    private void RoomFrom(params string[] taps)
    {
        StartServers();
        Game.Start("CreateBattleScreen", port);
        Game.Do(taps);
        Game.Do("tap btn_JoinQueue");
        Game.Until(() => Network.isServer && Game.Find("BattleGui") != null);
    }

    [Fact]
    public void AnOnlineSeatReopenedAndLeftHalfChangedJoinsTheRoomOnline()
    {
        RoomFrom("tap Slot2/BigState(Clone)/btn_BigState", "tap rBtn_Online", "tap rBtn_Map1", "tap Slot2/BigState(Clone)/btn_BigState", "tap rBtn_Comp");
        Assert.True(BattleGui.Settings.Players[3 - Me].IsNetwork && !BattleGui.Settings.Players[3 - Me].IsAi);
    }

    [Fact]
    public void AnOnlineSeatGetsNoFactionThatAHalfEditedSeatStillHolds()
    {
        // The host takes Cartel, then reopens its side picker (Cartel free to pick again) as the room is made.
        RoomFrom("tap Slot1/BigState(Clone)/btn_BigState", "tap btn_C", "tap Slot2/BigState(Clone)/btn_BigState", "tap rBtn_Online", "tap rBtn_Map1",
            "tap Slot1/BigState(Clone)/btn_BigState");
        Assert.Equal(Factions.Cartel, BattleGui.Settings.Players[Me].Faction);
        Assert.NotEqual(Factions.Cartel, BattleGui.Settings.Players[3 - Me].Faction);
    }
}
