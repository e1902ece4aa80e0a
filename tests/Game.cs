using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the game as the host starts it, with typed commands, in a fresh prefs folder.</summary>
public static class Game
{
    private static bool registered;

    /// <summary>Port 1 refuses at once: no outside server answers unless a test starts one. The
    /// player has a stored name unless name is null, so the first run's name popup stays away.</summary>
    public static void Start(string scene, int serversPort = 1, string name = "Alice")
    {
        if (!registered)
        {
            Scenes.Register();
            registered = true;
        }
        Program.UseLocalServers(serversPort);
        PlayerPrefs.Folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        if (name != null)
            PlayerPrefs.SetString("Name", name);
        Engine.LoadScene(scene, false);
        Program.Frames(1);
    }

    public static void Do(params string[] commands)
    {
        foreach (string c in commands)
            Program.Run(c);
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

    /// <summary>The seat's tiles, by index.</summary>
    public static List<Tile> Tiles(int seat)
    {
        return Object.FindObjectsOfType<Tile>().Where(t => t.FactionIndex == Map.actualMap.factionAssignments[seat]).OrderBy(t => t.TileIndex).ToList();
    }
}
