// Host: the main menu's news section (pNewsSection with NewsMain, its lines and article), the
// Resources prefabs that NewsService and NewsImageLoader are made from, and the LevelSelect scene
// (an OnGUI level picker over the multiplayer levels).
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    static partial void RegisterNews()
    {
        Build.Asset("NewsPrefab", () => Build.Prefab("NewsPrefab", typeof(NewsService)));
        Build.Asset("NewsImageLoaderPrefab", () => Build.Prefab("NewsImageLoaderPrefab", typeof(NewsImageLoader)));
        GameObject newsSection = null;
        System.Action mainMenu = Engine.Scenes["MainMenu"];
        Scene("MainMenu", () =>
        {
            mainMenu();
            newsSection = newsSection ?? NewsSection();
            Object.FindObjectOfType<MainMenu>().pNewsSection = newsSection;
        });
        Scene("LevelSelect", () =>
        {
            LevelSelect picker = Build.Go("LevelSelect", typeof(LevelSelect)).GetComponent<LevelSelect>();
            picker.Levels = new List<TextAsset>();
            foreach (string name in new[] { "2p_04", "2p_20", "2p_21", "2p_23", "3p_03", "3p_05", "3p_15", "3p_16", "4p_01", "4p_20", "4p_21", "4p_22" })
                picker.Levels.Add(Resources.Load<TextAsset>(name));
        });
    }

    /// <summary>The news panel: four headline lines and the article view.</summary>
    private static GameObject NewsSection()
    {
        return Build.Prefab("pNewsSection", go =>
        {
            NewsMain news = go.GetComponent<NewsMain>();
            news.lNewsLines = new List<NewsLine>();
            for (int i = 0; i < 4; i++)
                news.lNewsLines.Add(Build.Go("NewsLine" + i, go.transform, typeof(NewsLine)).GetComponent<NewsLine>());
        }, typeof(NewsMain));
    }
}
