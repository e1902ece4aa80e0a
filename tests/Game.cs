using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the game as the host starts it, with typed commands, in a fresh prefs folder.</summary>
public static class Game
{
    private static bool registered;

    /// <summary>Port 1 refuses at once: no outside server answers unless a test starts one. The
    /// player has a stored name unless name is null, so the first run's name popup stays away. As
    /// in a new run, the HUD is the pc one.</summary>
    public static void Start(string scene, int serversPort = 1, string name = "Alice")
    {
        if (!registered)
        {
            Scenes.Register();
            registered = true;
        }
        Program.UseLocalServers(serversPort);
        PlayerPrefs.Folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        GfxSettings.HudMode = eHudMode.pc;
        if (name != null)
            PlayerPrefs.SetString("Name", name);
        Engine.LoadScene(scene, false);
        Program.Frames(1);
    }

    /// <summary>Alice (Freemen) against a computer seat (Cartel, expert) on the map slot and time
    /// limit given, started from the main menu; waits through the fly-over.</summary>
    public static void StartBattle(eHudMode hud, string map = "rBtn_Map1", string time = "rBtn_60")
    {
        Start("MainMenu");
        GfxSettings.HudMode = hud;
        Do("tap btn_CreateBattle",
            "tap Slot2/BigState(Clone)/btn_BigState", "tap rBtn_Comp", "tap rBtn_Expert", "tap btn_C",
            "tap " + map, "tap " + time, "tap btn_JoinQueue", "wait 8");
    }

    public static void Do(params string[] commands)
    {
        foreach (string c in commands)
            Program.Run(c);
    }

    /// <summary>Runs frames until the condition holds; fails once both the game's time and the
    /// clock's have run the seconds given (the game's for what it plays, the clock's for what a
    /// server answers).</summary>
    public static void Until(Func<bool> condition, float seconds = 10)
    {
        Stopwatch watch = Stopwatch.StartNew();
        for (int frames = 0; !condition(); frames++)
        {
            Assert.True(frames * Time.FrameStep < seconds || watch.Elapsed.TotalSeconds < seconds, "timed out");
            Program.Frames(1);
        }
    }

    /// <summary>The newest active object so named.</summary>
    public static GameObject Find(string name)
    {
        var all = Engine.Objects();
        for (int i = all.Count - 1; i >= 0; i--)
            if (all[i].name == name && all[i].activeInHierarchy)
                return all[i];
        return null;
    }

    public static string Text(string name)
    {
        return Find(name).GetComponent<AutoSpriteControlBase>().Text;
    }

    /// <summary>The text of the newest active label so named, or whose path ends so.</summary>
    public static string Label(string path)
    {
        GameObject go = Engine.Objects().LastOrDefault(o => o.activeInHierarchy && (o.name == path || Program.Path(o).EndsWith("/" + path)));
        return go == null ? null : go.GetComponent<SpriteText>().Text;
    }

    public static bool Enabled(string control)
    {
        return Find(control).GetComponent<UIButton>().controlIsEnabled;
    }

    /// <summary>The local player's seat.</summary>
    public static int Me
    {
        get { return SystemPlayer.PlayerId; }
    }

    /// <summary>Waits until the seat plays and no action is being played back.</summary>
    public static void WaitForTurn(int seat)
    {
        for (int i = 0; i < 120 && (WorldState.GetActivePlayerIndex() != seat || Map.actionManager.IsRunning); i++)
            Do("wait 1");
        Assert.Equal(seat, WorldState.GetActivePlayerIndex());
    }

    /// <summary>Ends the local player's turn and waits until it comes round again.</summary>
    public static void EndTurn()
    {
        Do("tap endTurn/btn_EndTurn", "tap endTurn/btn_Ok", "wait 3");
        WaitForTurn(Me);
    }

    /// <summary>The seat's tiles, by index.</summary>
    public static List<Tile> Tiles(int seat)
    {
        return Object.FindObjectsOfType<Tile>().Where(t => t.FactionIndex == Map.actualMap.factionAssignments[seat]).OrderBy(t => t.TileIndex).ToList();
    }
}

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

    /// <summary>The stand-in on a free port; with masterPort, its master server listens there too
    /// unless that port is taken (by another stand-in, whose rooms are then the ones listed).</summary>
    public StandIn(string json = null, int masterPort = 0)
    {
        Port = FreePort();
        if (json != null)
            File.WriteAllText(data, json);
        DirectoryInfo output = new DirectoryInfo(AppContext.BaseDirectory);
        string dll = Path.Combine(output.Parent.Parent.Parent.Parent.FullName, "stubs", "Servers", "bin", output.Parent.Name, output.Name, "Servers.dll");
        Assert.True(File.Exists(dll), "build stubs/Servers first: " + dll);
        process = new Process { StartInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false } };
        foreach (string a in new[] { dll, "--port", Port.ToString(), "--data", data })
            process.StartInfo.ArgumentList.Add(a);
        if (masterPort != 0 && Free(masterPort))
            foreach (string a in new[] { "--master-port", masterPort.ToString() })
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

    public static int FreePort()
    {
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        return port;
    }

    private static bool Free(int port)
    {
        try
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, port);
            l.Start();
            l.Stop();
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    public void Dispose()
    {
        process.Kill(true);
        process.WaitForExit();
        File.Delete(data);
    }
}
