// Host: the scene table and asset table, the way a built game holds its scenes and prefabs. Art,
// sound and movies are blank placeholders.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class Scenes
{
    public static void Register()
    {
        // The five start-up scenes go into the order first, so every scene that the Register calls
        // below add only appends after them.
        Engine.SceneOrder.AddRange(new[] { "Logo", "PreloadScene", "IntroVideo", "MainMenu", "LoadingScreen" });
        Scene("Logo", () => Build.Add<LogoScript>(Build.Go("Logo", typeof(Camera))).LogoTexture = new Texture2D(4, 4));
        Scene("PreloadScene", () => Build.Go("Preload", typeof(PreloadScript)).GetComponent<PreloadScript>().PreloadTextures = new Texture2D[0]);
        Scene("IntroVideo", () => Build.Go("IntroVideo", typeof(MovieTexturePlay)));
        Scene("LoadingScreen", () => Build.Go("LoadingScreen", typeof(LoadingScript)));
        // RegisterNews later reads this MainMenu builder and registers a wrapper that runs it and
        // then attaches the news section, so MainMenu must be registered before RegisterNews runs.
        Scene("MainMenu", MainMenuScene);
        Assets();
        RegisterGame();
        RegisterMenus();
        RegisterNews();
        RegisterCampaign();
        RegisterTutorials();
        RegisterOnline();
    }

    // Each part of the game registers its scenes and prefabs in its own file.
    static partial void RegisterGame();
    static partial void RegisterMenus();
    static partial void RegisterNews();
    static partial void RegisterCampaign();
    static partial void RegisterTutorials();
    static partial void RegisterOnline();

    /// <summary>
    /// A later call with the same name replaces the builder, while the scene keeps the place in the
    /// order it got at its first registration.
    /// </summary>
    public static void Scene(string name, System.Action build)
    {
        Engine.Scenes[name] = build;
        // Without this check, the second MainMenu registration from RegisterNews would list
        // MainMenu twice in the order.
        if (!Engine.SceneOrder.Contains(name))
            Engine.SceneOrder.Add(name);
    }

    /// <summary>The GUI camera, the EZ GUI manager and the main camera that the menus use.</summary>
    public static GameObject GuiRig()
    {
        GameObject cam = Build.Go("Main Camera", typeof(Camera));
        // The tag lets Camera.main find this camera.
        cam.tag = "MainCamera";
        GameObject gui = Build.Go("_GuiCam", typeof(Camera), typeof(UIManager));
        gui.GetComponent<Camera>().orthographic = true;
        // An orthographic size is half the view height in world units, so 384 shows 768 units from
        // top to bottom.
        gui.GetComponent<Camera>().orthographicSize = 384f;
        return gui;
    }

    private static void MainMenuScene()
    {
        GameObject gui = GuiRig();
        Build.Add<GuiManagerExtra>(gui);
        GameObject menu = Build.Go("MainMenu", gui.transform);
        MainMenu mainMenu = Build.Add<MainMenu>(menu);
        MenuBgrMoveManger background = Build.Go("Background", menu.transform, typeof(MenuBgrMoveManger)).GetComponent<MenuBgrMoveManger>();
        // Loop wrap makes the background clip start over at its end instead of stopping.
        Build.Clips(background.pS_Bgr.gameObject, null, "MainMenuBg", 60f).wrapMode = WrapMode.Loop;
        Build.Go("Crosspromo", menu.transform, typeof(Crosspromo));
        mainMenu.newsParent.transform.parent = menu.transform;
    }

    private static void Assets()
    {
        Build.Asset("MusicPlayer", () => Build.Prefab("MusicPlayer", go =>
        {
            // There is one placeholder clip for each GeneralGUISounds value, so an index taken
            // from any of its values stays inside the array.
            go.GetComponent<MusicPlayer>().InterfaceSounds = Clips(Enum.GetValues(typeof(GeneralGUISounds)).Length);
        }, typeof(MusicPlayer)));
        Build.Asset("ServerKommunikator", () => Build.Prefab("ServerKommunikator", typeof(ServerCommunication)));
        Build.Asset("CommonPopup", () => Build.Prefab("CommonPopup", typeof(CommonPopup)));
        Build.Asset("Cp_TextInput", () => Build.Prefab("Cp_TextInput", typeof(Cp_TextInput)));
        Build.Asset("Cp_SingleText", () => Build.Prefab("Cp_SingleText", typeof(Cp_SingleText)));
        Build.Asset("Cp_Error", () => Build.Prefab("Cp_Error", typeof(Cp_Error)));
        Build.Asset("Cp_Confirm", () => Build.Prefab("Cp_Confirm", typeof(Cp_Confirm)));
        // The buy popup uses the Cp_Confirm script but is registered under its own prefab name.
        Build.Asset("Cp_BuyThis", () => Build.Prefab("Cp_BuyThis", typeof(Cp_Confirm)));
        Build.Asset("CrossPromo", () => Build.Prefab("CrossPromo", go =>
        {
            // The close button sits at the right end of the header bar.
            CrossPromo promo = go.GetComponent<CrossPromo>();
            promo.btn_Close.transform.parent = promo.btn_Line.transform;
        }, typeof(CrossPromo)));
    }

    /// <summary>Blank sound placeholders.</summary>
    public static AudioClip[] Clips(int count)
    {
        // A count of 0 gives an empty array; a count of 3 gives clip0, clip1 and clip2, each 0.5
        // long.
        AudioClip[] clips = new AudioClip[count];
        for (int i = 0; i < count; i++)
            clips[i] = new AudioClip { name = "clip" + i, length = 0.5f };
        return clips;
    }
}
