// Host: the progress, settings, how-to-play and credits scenes and their prefabs, as the built
// game holds them. Icons, images and the credits roll are blank placeholders.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    static partial void RegisterMenus()
    {
        Scene("ProgressScene", () => MenuBase<ProgressBase>("pProgress", ProgressPrefab()));
        Scene("OptionsScene", () => MenuBase<SettingsBase>("pSettings", SettingsPrefab()));
        Scene("HowToPlay", () => MenuBase<HowToPlayBase>("pHTP", HowToPlayPrefab()));
        // The tile options load their commands images by name, PC or touch.
        foreach (string tile in new[] { "Ammo", "Armory", "Cannon", "Carrier", "Harvester", "PowerHarvest", "Walker" })
        {
            string name = "Commands_" + tile;
            Build.Asset(name, () => Build.Prefab(name));
            Build.Asset(name + "PC", () => Build.Prefab(name + "PC"));
        }

        Scene("Credits", () =>
        {
            GuiRig();
            GameObject credits = Build.Go("Credits", typeof(Credits));
            Build.Go("CreditsRoll", credits.transform, typeof(SpriteText)).GetComponent<SpriteText>().Text = "(credits roll)";
            // The roll plays on its own (as playAutomatically does) and ends with the event that returns to the menu.
            Build.Clips(credits, "CreditsFinshed", "CreditsRoll", 40f).Play();
        });
    }

    // The panels, also opened by the in-game menu (its pProgress, pSettings and pHtp).
    public static GameObject ProgressPrefab()
    {
        return Build.Prefab("Progress", go =>
        {
            Progress p = go.GetComponent<Progress>();
            p.pTitlesMenu = Build.Prefab("TitlesMenu", t => t.GetComponent<TitlesMenu>().pTitleItem = Build.Prefab("TitleItem", i =>
            {
                // One radio group over the whole list, as each item's button sits under its own container.
                UIRadioBtn radio = i.GetComponent<TitleItem>().rBtn_Item;
                radio.useParentForGrouping = false;
                radio.radioGroup = 1;
            }, typeof(UIListItemContainer), typeof(TitleItem)), typeof(TitlesMenu));
            p.pAchievmentsMenu = Build.Prefab("AchievmentsMenu", a =>
            {
                AchievmentsMenu m = a.GetComponent<AchievmentsMenu>();
                m.pAchItem = Build.Prefab("AchItem", typeof(AchItem));
                for (int n = 0; n <= 12; n++)
                    Build.Set(m, "pS_Ach_" + (n < 12 ? n.ToString() : "Unknown"), Build.Prefab("S_Ach_" + n));
            }, typeof(AchievmentsMenu));
            p.pLeaderboardsMenu = Build.Prefab("LeaderboardsMenu", l =>
            {
                LeaderboardsMenu m = l.GetComponent<LeaderboardsMenu>();
                m.lLboardInfoLines = new List<LboardInfoLine>();
                for (int n = 0; n < 10; n++)
                    m.lLboardInfoLines.Add(Build.Go("LboardInfoLine" + n, l.transform, typeof(LboardInfoLine)).GetComponent<LboardInfoLine>());
            }, typeof(LeaderboardsMenu));
        }, typeof(Progress));
    }

    public static GameObject SettingsPrefab()
    {
        return Build.Prefab("Settings",
            go => go.GetComponent<Settings>().videoSettings.pVideoSettingsBar = Build.Prefab("VideoSettingsBar", typeof(VideoSettingsBar)),
            typeof(Settings));
    }

    public static GameObject HowToPlayPrefab()
    {
        return Build.Prefab("HowToPlay", go =>
        {
            HowToPlay h = go.GetComponent<HowToPlay>();
            h.pGeneralInfoMenu = Build.Prefab("GeneralInfoMenu",
                g => g.GetComponent<GeneralInfoMenu>().pControlsHowTo = Build.Prefab("ControlsHowTo", typeof(ControlsHowTo)), typeof(GeneralInfoMenu));
            h.pTileOptionsMenu = Build.Prefab("TileOptionsMenu", typeof(TileOptionsMenu));
        }, typeof(HowToPlay));
    }

    /// <summary>A menu scene: the GUI rig and the base script that puts its panel under the GUI camera.</summary>
    private static void MenuBase<T>(string prefabField, GameObject prefab) where T : MonoBehaviour
    {
        GameObject gui = GuiRig();
        T menu = new GameObject(typeof(T).Name).AddComponent<T>();
        Build.Set(menu, prefabField, prefab);
        Build.Set(menu, "GuiCam", gui);
    }
}
