using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the game as the host starts it, with typed commands, in a fresh prefs folder.</summary>
public static class Game
{
    private static bool registered;

    /// <summary>Port 1 refuses at once: no outside server answers unless a test starts one.</summary>
    public static void Start(string scene, int serversPort = 1)
    {
        if (!registered)
        {
            Scenes.Register();
            registered = true;
        }
        Program.UseLocalServers(serversPort);
        PlayerPrefs.Folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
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
}
