// Host: the custom battle screen (CreateBattleScreen), the game scene (CampaignInGame: the map, the
// camera rig, the turn timer, the HUD layouts, the in-game menu, the sun and the clouds), the
// in-game sound scene (IngamePlayerScene) and the prefabs that Map and the HUD instantiate, as the
// built game holds them. Art and sound are blank placeholders; each animation clip the game waits
// for has a length and its end event. `show` prints the game's state from ShowGame below.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class Scenes
{
    /// <summary>
    /// This order fixes the order of the per-faction shake clips and of each side list in the pc
    /// command panel.
    /// </summary>
    private static readonly string[] FactionNames = { "Freemen", "Empire", "Pirates", "Cartel" };

    static partial void RegisterGame()
    {
        Scene("CreateBattleScreen", CreateBattleScene);
        Scene("CampaignInGame", GameScene);
        Scene("IngamePlayerScene", SoundScene);
        Build.Asset("MultiResults", MultiResultsPrefab);
    }

    // ---------------------------------------------------------------- small parts

    private static GameObject Child(string name, Transform parent, params Type[] components)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        foreach (Type t in components)
            go.AddComponent(t);
        return go;
    }

    private static T Part<T>(string name, Transform parent) where T : Component
    {
        return Child(name, parent, typeof(MeshRenderer), typeof(T)).GetComponent<T>();
    }

    private static SpriteText Label(string name, Transform parent)
    {
        return Part<SpriteText>(name, parent);
    }

    private static Material Blank()
    {
        return new Material((Shader)null);
    }

    /// <summary>An animation whose clips each send the given event when they end (none for null).</summary>
    private static Animation Anim(GameObject go, string endEvent, WrapMode wrap, params object[] nameAndLength)
    {
        // Each name/length pair becomes one clip on the object's Animation.
        Animation a = Build.Clips(go, endEvent, nameAndLength);
        foreach (AnimationState s in a)
            s.wrapMode = s.clip.wrapMode = wrap;
        return a;
    }

    /// <summary>A button prefab the game instantiates into a slot.</summary>
    private static GameObject ButtonPrefab(string name)
    {
        return Build.Prefab(name, go => go.AddComponent<UIButton>(), typeof(MeshRenderer));
    }

    private static GameObject SpritePrefab(string name)
    {
        return Build.Prefab(name, typeof(MeshRenderer), typeof(PackedSprite));
    }

    private static GameObject LabelPrefab(string name)
    {
        return Build.Prefab(name, typeof(MeshRenderer), typeof(SpriteText));
    }

    private static List<GameObject> Children(Transform parent, string prefix, int count)
    {
        List<GameObject> list = new List<GameObject>();
        for (int i = 0; i < count; i++)
            list.Add(Child(prefix + i, parent));
        return list;
    }

    // ---------------------------------------------------------------- CreateBattleScreen

    private static void CreateBattleScene()
    {
        GameObject gui = GuiRig();
        Build.Add<GuiManagerExtra>(gui);
        Transform root = Child("CreateBattleScreen", gui.transform).transform;
        // The time limit and the map list wake before CreateBattle, whose Awake fills them.
        TimeLimit time = Build.Go("TimeLimit", root, typeof(TimeLimit)).GetComponent<TimeLimit>();
        GameObject mapGo = Child("MapSelect", root);
        MapSelect maps = mapGo.AddComponent<MapSelect>();
        maps.lbl_Maps = Label("lbl_Maps", mapGo.transform);
        maps.lRBtn_MapSlots = new List<UIRadioBtn>();
        // Four radio slots, rBtn_Map1 to rBtn_Map4, match the four previews given for each player
        // count.
        for (int i = 1; i <= 4; i++)
            maps.lRBtn_MapSlots.Add(Part<UIRadioBtn>("rBtn_Map" + i, mapGo.transform));
        // The previews are named after the levels: the chosen one's name is the map to load.
        maps.lPpS_2p = Previews("2p_04", "2p_20", "2p_21", "2p_23");
        maps.lPpS_3p = Previews("3p_03", "3p_05", "3p_15", "3p_16");
        maps.lPpS_4p = Previews("4p_01", "4p_20", "4p_21", "4p_22");

        GameObject battleGo = Child("CreateBattle", root);
        CreateBattle battle = battleGo.AddComponent<CreateBattle>();
        battle.timeLimitSelector = time;
        battle.mapSelector = maps;
        battle.aSlotParents = new GameObject[4];
        // The array is zero-based and the names are one-based, so index 0 is Slot1. `show` prints
        // i + 1.
        for (int i = 0; i < 4; i++)
            battle.aSlotParents[i] = Child("Slot" + (i + 1), root);
        battle.pBigState = Build.Prefab("BigState", go =>
        {
            BigState b = go.AddComponent<BigState>();
            b.lbl_Name = LabelPrefab("lbl_Name");
            b.lbl_Title = LabelPrefab("lbl_Title");
            b.lbl_TitleMobile = LabelPrefab("lbl_TitleMobile");
            // The slot's look: named after what it shows, so `show` can tell the slots apart.
            b.pLoadingAnim = SpritePrefab("Loading");
            b.pPS_NothingSelected = SpritePrefab("Empty");
            b.pPS_C = SpritePrefab("Cartel");
            b.pPS_F = SpritePrefab("Freemen");
            b.pPS_E = SpritePrefab("Empire");
            b.pPS_P = SpritePrefab("Pirates");
            b.pPS_Cpu = SpritePrefab("Computer");
            b.pPS_Local = SpritePrefab("Local");
            b.pPS_Online = SpritePrefab("Online");
            Build.Fill(b, 0);
        });
        battle.pSelectCpuLvl = Build.Prefab("SelectCpuLvl", typeof(SelectCpuStrenght));
        battle.pSideSelect = Build.Prefab("SideSelect", typeof(SideSelect));
        battle.pPlayerTypeSelect = Build.Prefab("PlayerTypeSelect", typeof(PlayerTypeSelectState));
        Build.Fill(battle, 0);
    }

    private static List<GameObject> Previews(params string[] levels)
    {
        return levels.Select(SpritePrefab).ToList();
    }

    // ---------------------------------------------------------------- IngamePlayerScene

    private static void SoundScene()
    {
        IngameSoundManager sounds = Build.Go("IngameSoundManager", typeof(IngameSoundManager)).GetComponent<IngameSoundManager>();
        // There are three music clips, where the other lists are sized by their enums.
        sounds.IngameMusics = Clips(3);
        // One clip per enum value, so every value of these enums has a clip.
        sounds.AmbientSounds = Clips(Enum.GetValues(typeof(Ambients)).Length);
        sounds.InterfaceSounds = Clips(Enum.GetValues(typeof(IngameGUISounds)).Length);
        sounds.IngameSounds = Clips(Enum.GetValues(typeof(IngameEffectSounds)).Length);
        // The list has at least four clips, even if Ingame1DSounds has fewer values.
        sounds.Ingame1DSounds = Clips(Math.Max(4, Enum.GetValues(typeof(Ingame1DSounds)).Length));
    }

    // ---------------------------------------------------------------- CampaignInGame

    private static void GameScene()
    {
        // The GUI camera with the EZ GUI manager; the main camera is on the rig below.
        GameObject gui = Child("_GuiCam", null, typeof(Camera), typeof(UIManager), typeof(GuiManagerExtra));
        Camera guiCam = gui.GetComponent<Camera>();
        guiCam.orthographic = true;
        // The orthographic size is half the view height, so the GUI camera shows 768 units top to
        // bottom.
        guiCam.orthographicSize = 384f;

        // The sun, and the clouds that the map, the sun and the camera find by name.
        Child("Sun", null, typeof(Light), typeof(TimeOfDay));
        foreach (string cloud in new[] { "Clouds_layer_l1", "Clouds_layer_l2", "Clouds_layer_l3", "Clouds_layer_l4", "Clouds_layer_l5",
            "Clouds_layer_middle1", "Clouds_layer_bottom", "additional_cloud_ipad1", "Clouds_high", "Clouds_highlower" })
            Child(cloud, null, typeof(MeshRenderer)).renderer.sharedMaterial = Blank();

        GameObject timer = Child("TurnTimer", null, typeof(AudioSource), typeof(TurnTimer));
        // Each clock sound gets its own one-clip list.
        timer.GetComponent<TurnTimer>().Clock10To0Sound = Clips(1)[0];
        timer.GetComponent<TurnTimer>().ClockReached20Sound = Clips(1)[0];

        // The camera rig: the node that pans, the main camera on it, the shakes, and the two
        // camera paths (each a root animation with its child "Camera").
        GameObject rig = Child("CameraNode", null);
        rig.transform.position = new Vector3(151f, 0f, 151f);
        GameObject cam = Child("Main Camera", rig.transform, typeof(Camera), typeof(AudioListener));
        cam.tag = "MainCamera";
        // This offset must match the camera_startgame path's camera below.
        cam.transform.localPosition = new Vector3(0f, 150f, -120f);
        // The shakes move this node about the origin; the rig adds its position as the offset.
        GameObject shake = Child("CameraShake", null);
        // Three shared shakes plus three per faction make 3 + 4 × 3 = 15 clips, for example
        // "pirates_camshake_takeover" at 0.6 s. The list alternates names and lengths in seconds,
        // the pairs Anim expects.
        List<object> shakes = new List<object> { "camshake_sequenced_collapse", 2f, "camshake_canon_fire", 0.5f, "camshake_canon_impact", 0.8f };
        foreach (string f in FactionNames)
            shakes.AddRange(new object[] { f.ToLower() + "_camshake_harvest", 1f, f.ToLower() + "_camshake_powerharvest", 1f, f.ToLower() + "_camshake_takeover", 0.6f });
        Anim(shake, null, WrapMode.Default, shakes.ToArray());
        CameraAnimControl camControl = cam.AddComponent<CameraAnimControl>();
        camControl.animationsNode = shake.transform;
        cam.AddComponent<GUIScript>().DeltaMultiplier = 1f;
        // The start flight has the same camera offset as the main camera, so the flight ends where
        // the rig's camera stands.
        CameraPath("camera_startgame", 4f, WrapMode.Once, new Vector3(0f, 150f, -120f));
        // The zoomed-out path doubles that offset, (0, 300, -240) against (0, 150, -120).
        // ClampForever holds its last frame after the 1 s clip ends.
        CameraPath("camera_out", 1f, WrapMode.ClampForever, new Vector3(0f, 300f, -240f));

        // The hardware HUD that ActionHudPc looks up by name.
        HardwareHud();

        // The HUD under the GUI camera, in the nodes VisibilityManager finds by name.
        Transform screen = Child("IngameScreen", gui.transform).transform;
        Transform windows = Child("CampaignWindowsNode", gui.transform).transform;
        Child("TutorialNode", gui.transform);
        Child("MultiResultsNode", gui.transform);
        TileInfosModule labels = Child("TileInfosModule", screen, typeof(TileInfosModule)).GetComponent<TileInfosModule>();
        // The labels render through the GUI camera; the icons below use the main camera.
        labels.rendererCam = guiCam;
        labels.pTileInfo = TileInfoPrefab();
        labels.pFlyingMoney = Build.Prefab("FlyingMoney", go =>
        {
            go.AddComponent<AnimKiller>();
            Label("lbl_Money", go.transform);
            // It plays on its own (as playAutomatically does) and ends with AnimKiller.AnimFinished.
            Anim(go, "AnimFinished", WrapMode.Once, "Anim_FlyingMoney", 1.5f).Play();
        });
        GameObject hudGo = Child("IngameHud", screen);
        IngameHud hud = hudGo.AddComponent<IngameHud>();
        hud.campaignWindows = new List<GameObject>();
        hud.campaignEndWindows = new List<GameObject>();
        hud.CamapaignWindowsNode = windows.gameObject;
        hud.labelModule = labels;
        hud.pTouchBased = HudLayout("TouchBased", true);
        hud.pPcBased = HudLayout("PcBased", false);
        // The mobile layout is built exactly like PcBased, with the pc panels and the PcBased
        // component; only its name differs.
        hud.pMobileBased = HudLayout("MobileBased", false);
        IngameMenu menu = Build.Go("IngameMenu", gui.transform).AddComponent<IngameMenu>();
        menu.GuiCam = guiCam;
        menu.pSettings = SettingsPrefab();
        menu.pHtp = HowToPlayPrefab();
        menu.pProgress = ProgressPrefab();
        Build.Fill(menu, 0);

        // The icons float above the tiles, in the map's space.
        IconModule icons = Child("IconModule", null, typeof(IconModule)).GetComponent<IconModule>();
        icons.rendererCam = cam.GetComponent<Camera>();
        // One sprite per eIcons name, listed in the order Enum.GetNames returns, which is by
        // value.
        icons.iconPrefabs = Enum.GetNames(typeof(eIcons)).Select(SpritePrefab).ToList();
        hud.iconPanels = icons;

        CameraMoveControl move = Child("CameraMoveControl", null, typeof(CameraMoveControl)).GetComponent<CameraMoveControl>();
        move.tim = labels;
        move.CameraNode = rig.transform;
        move.MainCamTransform = cam.transform;
        move.UIManager = gui.GetComponent<UIManager>();

        MapObject();
    }

    private static void CameraPath(string name, float length, WrapMode wrap, Vector3 camera)
    {
        GameObject path = Child(name, null);
        Anim(path, null, wrap, name, length);
        Child("Camera", path.transform).transform.localPosition = camera;
    }

    private static void HardwareHud()
    {
        GameObject cam = Child("_HardwareHUDCam", null, typeof(Camera), typeof(MobileHUDScaler));
        cam.GetComponent<Camera>().orthographic = true;
        // The HUD camera is disabled, so it does not render each frame.
        cam.GetComponent<Camera>().enabled = false;
        GameObject panel = Child("ActionPC", cam.transform);
        Child("Label", panel.transform, typeof(MeshRenderer));
        // There are twelve numbered buttons, button0 to button11, plus four state buttons: sixteen
        // in all, each with a collider and a Button child.
        List<string> names = Enumerable.Range(0, 12).Select(i => "button" + i).ToList();
        names.AddRange(new[] { "enabled", "inactive", "unavailable", "selected" });
        foreach (string n in names)
        {
            GameObject b = Child(n, panel.transform, typeof(MeshRenderer));
            Child("_Collider_Action", b.transform, typeof(BoxCollider));
            Child("Button", b.transform, typeof(MeshRenderer));
        }
    }

    private static GameObject TileInfoPrefab()
    {
        return Build.Prefab("TileInfo", go =>
        {
            TileInfo info = go.AddComponent<TileInfo>();
            info.lbl_WalkerInfo = Label("lbl_WalkerInfo", go.transform);
            info.lbl_ShellInfo = Label("lbl_ShellInfo", go.transform);
            foreach (SpriteText l in new[] { info.lbl_WalkerInfo, info.lbl_ShellInfo })
                Anim(l.gameObject, null, WrapMode.Once, "Anim_LblScale", 0.5f, "Anim_LblScaleBig", 0.5f);
            info.pS_Crown = Part<PackedSprite>("pS_Crown", go.transform);
            info.pS_TileHeight = Part<PackedSprite>("pS_TileHeight", go.transform);
            info.FlyingMoneyContainer = Child("FlyingMoneyContainer", go.transform);
        });
    }

    // ---------------------------------------------------------------- the HUD layouts

    /// <summary>The touch layout (TouchBased) or the pc/mobile layout (PcBased), with its controls.</summary>
    private static GameObject HudLayout(string name, bool touch)
    {
        return Build.Prefab(name, go =>
        {
            Transform t = go.transform;
            // The panels are built first. The pc branch casts them to PlayerPanelsPc to reach
            // lootPc, and that holds only because touch false always builds PcPanels.
            PlayerPanelsBase panels = touch ? TouchPanels(t) : PcPanels(t);
            FloatingNumberPicker picker = Picker(t);
            Cancel cancel = Build.Go("cancel", t, typeof(Cancel)).GetComponent<Cancel>();
            GameObject buyTaxi = BuyTaxi(t);
            GameObject endTurn = Build.Go("endTurn", t, typeof(EndTurn));
            EndTurn confirm = endTurn.GetComponent<EndTurn>();
            Anim(confirm.OkCancel, null, WrapMode.Once, "Anim_EndTurnOkCancelSlide", 0.3f);
            // The confirm waits, out of play, until End Turn slides it in and enables it.
            confirm.btn_Ok.SetControlState(UIButton.CONTROL_STATE.DISABLED);
            confirm.btn_Cancel.SetControlState(UIButton.CONTROL_STATE.DISABLED);
            GameObject pause = Build.Go("pause", t, typeof(Pause));
            if (touch)
            {
                TouchBased layout = go.AddComponent<TouchBased>();
                layout.actionModule = ActionModulePart(t);
                layout.playerPanels = panels;
                layout.LootPanel = Loot("LootPanel", t, "Anim_LootPanel");
                layout.actionInfo = Build.Go("actionInfo", t, typeof(ActionInfo)).GetComponent<ActionInfo>();
                layout.picker = picker;
                layout.cancel = cancel;
                layout.buyTaxi = buyTaxi;
                layout.endTurn = endTurn;
                layout.pause = pause;
            }
            else
            {
                PcBased layout = go.AddComponent<PcBased>();
                layout.hudPc = HudPc(t);
                layout.picker = picker;
                layout.playerPanels = panels;
                // The pc layout shares the loot panel made under its player panels, where the
                // touch layout makes its own.
                layout.LootPanel = ((PlayerPanelsPc)panels).lootPc.GetComponent<LootPanel>();
                layout.cancel = cancel;
                layout.buyTaxi = buyTaxi;
                layout.endTurn = endTurn;
                layout.pause = pause;
            }
        });
    }

    private static LootPanel Loot(string name, Transform parent, string anim)
    {
        LootPanel loot = Child(name, parent).AddComponent<LootPanel>();
        loot.animName = anim;
        // The background sprite gets the slide clip, and animName holds the same string, so the
        // panel finds the clip by that name.
        loot.pS_Bgr = Child("pS_Bgr", loot.transform, typeof(MeshRenderer), typeof(PackedSprite));
        Build.Fill(loot, 0);
        Anim(loot.pS_Bgr, null, WrapMode.Once, anim, 0.5f);
        return loot;
    }

    private static FloatingNumberPicker Picker(Transform parent)
    {
        FloatingNumberPicker picker = Child("picker", parent).AddComponent<FloatingNumberPicker>();
        picker.sL_Picker = Child("sL_Picker", picker.transform, typeof(UIScrollList)).GetComponent<UIScrollList>();
        // Three numbers, 50 units each, show at a time: a drag of 50 moves the count by one.
        picker.sL_Picker.viewableArea = new Vector2(150f, 50f);
        // The 50-unit item width matches the picker's step: 150 / 50 = 3 items in view.
        picker.pPickerItem = Build.Prefab("PickerItem", go => go.AddComponent<UIListItem>().width = 50f, typeof(MeshRenderer));
        // The empty item has the same 50-unit width as a number item.
        picker.pPickerItemEmpty = Build.Prefab("PickerItemEmpty", go => go.AddComponent<PackedSprite>().width = 50f, typeof(MeshRenderer));
        return picker;
    }

    private static GameObject BuyTaxi(Transform parent)
    {
        GameObject go = Build.Go("buyTaxi", parent, typeof(TaxiCannonTileMenu));
        TaxiCannonTileMenu menu = go.GetComponent<TaxiCannonTileMenu>();
        menu.pBtn_BuyTaxi_Freemen = ButtonPrefab("btn_BuyTaxi_Freemen");
        menu.pBtn_BuyTaxi_Pirate = ButtonPrefab("btn_BuyTaxi_Pirates");
        menu.pBtn_BuyTaxi_Cartel = ButtonPrefab("btn_BuyTaxi_Cartel");
        menu.pBtn_BuyTaxi_Empire = ButtonPrefab("btn_BuyTaxi_Empire");
        Anim(menu.OkCancel, null, WrapMode.Once, "Anim_OkCancelSlide", 0.3f);
        return go;
    }

    /// <summary>The touch layout's action module: six slots that clone one button a turn from the templates.</summary>
    private static ActionModule ActionModulePart(Transform parent)
    {
        // Each list holds one button per eCampaign name, all from the same prefab name n.
        Func<string, List<UIButton>> sides = n => Enum.GetNames(typeof(eCampaign)).Select(s => ButtonPrefab(n).GetComponent<UIButton>()).ToList();
        Func<string, UIButton> one = n => ButtonPrefab(n).GetComponent<UIButton>();
        List<UIButton> harvester = sides("BuildHarvester"), powerHarvest = sides("PowerHarvest"), cannon = sides("BuildCannon");
        List<UIButton> barrack = sides("BuildBarrack"), walker = sides("BuildSoldiers"), move = sides("MoveSoldiers");
        // All six slots share these same templates and lists; no slot has a copy of its own.
        UIButton ammo = one("BuildShells"), shoot = one("UseShells"), cancel = one("Cancel"), add = one("Add"), rem = one("Rem"), max = one("Max"), min = one("Min"), ok = one("OK");
        GameObject go = Child("actionModule", parent);
        ActionModule module = go.AddComponent<ActionModule>();
        module.pS_Bgr = Part<PackedSprite>("pS_Bgr", go.transform);
        module.actions = new List<ActionBtn>();
        for (int i = 0; i < 6; i++)
        {
            ActionBtn b = Child("action" + i, go.transform).AddComponent<ActionBtn>();
            b.actions_Harverster = harvester;
            b.actions_PowerHarvest = powerHarvest;
            b.actions_Cannon = cannon;
            b.actions_Barrack = barrack;
            b.actions_Walker = walker;
            b.actions_MoveWalker = move;
            b.action_Ammo = ammo;
            b.action_Shoot = shoot;
            b.btn_Cancel = cancel;
            b.btn_Add = add;
            b.btn_Rem = rem;
            b.btn_Max = max;
            b.btn_Min = min;
            b.btn_OK = ok;
            b.lbl_Price = Label("lbl_Price", b.transform);
            module.actions.Add(b);
        }
        return module;
    }

    /// <summary>The pc layout's command panel: eight slots, a button per command and side.</summary>
    private static ActionHudPc HudPc(Transform parent)
    {
        // There is one button per faction name, four in all, all from the same prefab name.
        Func<string, List<GameObject>> sides = n => FactionNames.Select(s => ButtonPrefab(n)).ToList();
        GameObject go = Child("hudPc", parent);
        ActionHudPc hud = go.AddComponent<ActionHudPc>();
        hud.lComm_BuildHarvester = sides("cmd_BuildHarvester");
        // The self-destruct list holds the PowerHarvest command buttons.
        hud.lComm_SelfDestruct = sides("cmd_PowerHarvest");
        hud.lComm_BuildBarrack = sides("cmd_BuildBarrack");
        hud.lComm_BuyWalker = sides("cmd_BuildSoldiers");
        hud.lComm_BuyTaxi = sides("cmd_BuildTaxies");
        hud.lComm_BuildCannon = sides("cmd_BuildCannon");
        hud.comm_BuyAmmo = ButtonPrefab("cmd_BuildShells");
        hud.comm_FireAmmo = ButtonPrefab("cmd_UseShells");
        hud.parent = Child("parent", go.transform);
        hud.lSlots = Children(hud.parent.transform, "slot", 8);
        Build.Fill(hud, 0);
        return hud;
    }

    private static PlayerPanelsTouch TouchPanels(Transform parent)
    {
        PlayerPanelsTouch panels = Child("playerPanels", parent).AddComponent<PlayerPanelsTouch>();
        PanelPrefabs(panels, name => Build.Prefab(name, go =>
        {
            PlayerPanelTouch p = go.AddComponent<PlayerPanelTouch>();
            // Each panel has three carrier holders, taxiHolder0 to taxiHolder2.
            p.lTaxiHolders = Children(go.transform, "taxiHolder", 3);
            Build.Fill(p, 0);
            // Each panel animation reports its first and its last frame to AnimUtil.
            foreach (KeyValuePair<GameObject, string> a in new Dictionary<GameObject, string> { { p.full, "Anim_PlayerPanelFull" }, { p.small, "Anim_PlayerPanelSimple" } })
            {
                a.Key.AddComponent<AnimUtil>();
                // Anim puts the end event on the clip; the start event at time 0 is added here, so
                // the clip reports both ends.
                Anim(a.Key, "AnimFrameLast", WrapMode.Once, a.Value, 0.4f)[a.Value].clip.AddEvent(new AnimationEvent { functionName = "AnimFrameZero", time = 0f });
            }
            Anim(p.TaxiesBase, null, WrapMode.Once, "Anim_TaxiPanelFull", 0.4f, "Anim_TaxiPanelSimple", 0.4f);
        }), "Anim_SlideInTaxiIndicator");
        return panels;
    }

    private static PlayerPanelsPc PcPanels(Transform parent)
    {
        PlayerPanelsPc panels = Child("playerPanels", parent).AddComponent<PlayerPanelsPc>();
        panels.lootPc = Loot("lootPc", panels.transform, "Anim_LootPanelPc").gameObject;
        PanelPrefabs(panels, name => Build.Prefab(name, go =>
        {
            PlayerPanelPc p = go.AddComponent<PlayerPanelPc>();
            p.lTaxiHolders = Children(go.transform, "taxiHolder", 3);
            Build.Fill(p, 0);
        }), "Anim_SlideInTaxiIndicatorPc");
        return panels;
    }

    private static void PanelPrefabs(PlayerPanelsBase panels, Func<string, GameObject> panel, string taxiAnim)
    {
        panels.pFreemen = panel("PlayerPanelFreemen");
        panels.pPirates = panel("PlayerPanelPirates");
        panels.pCartel = panel("PlayerPanelCartel");
        panels.pEmpire = panel("PlayerPanelEmpire");
        // The active and the inactive carrier play the same slide-in clip.
        panels.pActiveTaxi = Build.Prefab("ActiveTaxi", go => Anim(go, null, WrapMode.Once, taxiAnim, 0.3f), typeof(MeshRenderer));
        panels.pInactiveTaxi = Build.Prefab("InactiveTaxi", go => Anim(go, null, WrapMode.Once, taxiAnim, 0.3f), typeof(MeshRenderer));
        Build.Fill(panels, 0);
    }

    // ---------------------------------------------------------------- the end of a game

    /// <summary>The results of a custom or online game (IngameHud.createMultiResults): return to
    /// menu, play again (or spectate), four slots for a MultiResultElement each.</summary>
    private static GameObject MultiResultsPrefab()
    {
        return Build.Prefab("MultiResults", go =>
        {
            MultiResults results = go.GetComponent<MultiResults>();
            results.lSlots = Children(go.transform, "slot", 4);
            results.pMRE = Build.Prefab("MultiResultElement", e =>
            {
                MultiResultElement element = e.GetComponent<MultiResultElement>();
                element.pPs_Winner = SpritePrefab("Winner");
                element.pPs_SideCartel = SpritePrefab("Cartel");
                element.pPs_SideEmpire = SpritePrefab("Empire");
                element.pPs_SideFreemen = SpritePrefab("Freemen");
                element.pPs_SidePirates = SpritePrefab("Pirates");
            }, typeof(MultiResultElement));
        }, typeof(MultiResults));
    }

    // ---------------------------------------------------------------- the map and its prefabs

    private static void MapObject()
    {
        GameObject go = Child("Map", null, typeof(MeshFilter), typeof(MeshRenderer));
        Map map = go.AddComponent<Map>();
        Mesh hex = HexMesh();
        map.NeutralTiles = TilePrefabs("neutral", hex);
        map.CartelTiles = TilePrefabs("cartel", hex);
        map.EmpireTiles = TilePrefabs("empire", hex);
        // The Kangaroo set holds the freemen tiles.
        map.KangarooTiles = TilePrefabs("freemen", hex);
        map.PiratesTiles = TilePrefabs("pirates", hex);
        // Two materials (whole, cracked) for each visual theme.
        map.tileMaterials = Enumerable.Range(0, 2 * Enum.GetValues(typeof(VisualThemes)).Length).Select(i => Blank()).ToArray();
        map.inactiveMaterial = Blank();
        map.tileColliderMesh = hex;
        // These arrays are indexed in this order, which differs from FactionNames (Freemen,
        // Empire, Pirates, Cartel).
        string[] sides = { "cartel", "empire", "freemen", "pirates" };
        map.Barracks = sides.Select(s => Model("armory_" + s)).ToArray();
        map.Cannons = sides.Select(s => CannonPrefab("cannon_" + s, false)).ToArray();
        map.CannonBarracks = sides.Select(s => CannonPrefab("cannon_armory_" + s, true)).ToArray();
        map.Harvesters = sides.Select(s => Model("harvester_" + s, "harvester_idle_anim", -1f, "harvester_harvest_anim", 3f, "harvester_powerharvest_anim", 1.5f)).ToArray();
        map.Walkers = sides.Select(s => Model("walker_" + s, "walker_idle_anim", -1f, "walker_active_anim", -1f)).ToArray();
        map.Taxies = sides.Select(CarrierPrefab).ToArray();
        map.shell = Model("shell");
        map.taxiArrow = Model("carrier_arrow");
        map.trees = Vegetation("tree");
        map.rocks = Vegetation("rock");
        map.plants = Vegetation("plant");
        map.flowers = Vegetation("flower");
        // Drops: AnimationCurve.length is the key count, which the map reads as seconds.
        map.tileDrop = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1.5f, 2f), new Keyframe(3f, -6f));
        // This curve has the same timing as the drop, but the neighbour rises only to 1.
        map.tileDropNeighbour = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1.5f, 1f), new Keyframe(3f, -6f));
        // Two keys are read as 2 seconds. The tile falls straight from 0 to -6, and its neighbour
        // below does the same.
        map.tilePowerharvest = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, -6f));
        map.tilePowerharvestNeighbour = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, -6f));
        go.AddComponent<TileLoader>();
        ParticleManager particles = go.AddComponent<ParticleManager>();
        Func<string, GameObject> fx = n => Build.Prefab(n, typeof(ParticleEmitter));
        // There are five entries, with neutral first and then the sides in the same order as the
        // tile and model arrays.
        particles.factionParticles = new[] { "neutral", "cartel", "empire", "freemen", "pirates" }.Select(s => fx("build_" + s)).ToArray();
        particles.tileTakeovers = new[] { "neutral", "cartel", "empire", "freemen", "pirates" }.Select(s => fx("takeover_" + s)).ToArray();
        // This runs after the two arrays are set, and it touches only fields typed exactly
        // GameObject, so the GameObject[] fields keep their build and takeover entries. Each
        // single field gets an emitter prefab named after the field itself.
        foreach (FieldInfo f in typeof(ParticleManager).GetFields().Where(f => f.FieldType == typeof(GameObject)))
            f.SetValue(particles, fx(f.Name));
    }

    /// <summary>A flat hexagon: a centre and six corners.</summary>
    private static Mesh HexMesh()
    {
        Mesh mesh = new Mesh();
        // Vertex 0 is the centre and vertices 1 to 6 are the corners, 15 units out and 60 degrees
        // apart about Y, starting on +Z. Corner 1 is (0, 0, 15) and corner 2 is about (12.99, 0,
        // 7.5).
        mesh.vertices = new[] { Vector3.zero }.Concat(Enumerable.Range(0, 6).Select(i => Quaternion.AngleAxis(60f * i, Vector3.up) * new Vector3(0f, 0f, 15f))).ToArray();
        mesh.normals = mesh.vertices.Select(v => Vector3.up).ToArray();
        // The UVs map the 30-unit width onto 0..1: x = 15 gives u = 1, x = -15 gives u = 0, and
        // corner 1 lands at (0.5, 1).
        mesh.uv = mesh.vertices.Select(v => new Vector2(0.5f + v.x / 30f, 0.5f + v.z / 30f)).ToArray();
        mesh.tangents = mesh.vertices.Select(v => new Vector4(1f, 0f, 0f, -1f)).ToArray();
        // Six triangles fan out from the centre vertex. The modulo closes the ring: i = 5 gives 0,
        // 6, 1. Seen from above, each triangle runs clockwise, the front-face order for Unity, so
        // the faces point up like the normals.
        mesh.triangles = Enumerable.Range(0, 6).SelectMany(i => new[] { 0, i + 1, (i + 1) % 6 + 1 }).ToArray();
        return mesh;
    }

    /// <summary>A faction's tiles: normal, cracked and broken. Each holds its mesh and the tile
    /// object with the named spots for buildings, walkers and vegetation; the broken one plays a
    /// collapse and then destroys itself.</summary>
    private static Transform[] TilePrefabs(string side, Mesh hex)
    {
        string[] collapses = { "1", "2", "3", "4", "_e", "_ne", "_nw", "_se", "_sw", "_w" };
        return new[] { "normal", "cracked", "broken" }.Select(state => Build.Prefab("tile_" + side + "_" + state, go =>
        {
            GameObject mesh = Child("mesh", go.transform, typeof(MeshFilter), typeof(MeshRenderer));
            mesh.GetComponent<MeshFilter>().sharedMesh = hex;
            mesh.renderer.sharedMaterial = Blank();
            Transform tile = Child("tile", go.transform).transform;
            // The three building spots come first. Then each vegetation kind gets ten spots
            // numbered with two digits, for example "tree_TRANSFORM07", 40 in all.
            foreach (string spot in new[] { "harvester_TRANSFORM", "cannonbarrack_TRANSFORM", "walker_TRANSFORM" })
                Child(spot, tile);
            foreach (string kind in new[] { "flower", "plant", "rock", "tree" })
                for (int i = 1; i <= 10; i++)
                    Child(kind + "_TRANSFORM" + i.ToString("D2"), tile);
            // Only the broken tile gets SelfDestruction and the collapse clips.
            if (state != "broken")
                return;
            go.AddComponent<SelfDestruction>();
            // Ten collapse clips of 2 s each end with SelfDestruct. The matching ten asset clips
            // below send no event.
            Anim(go, "SelfDestruct", WrapMode.Once, collapses.SelectMany(c => new object[] { "tile_broken_collapse" + c + "_anim", 2f }).ToArray());
            Anim(go, null, WrapMode.Once, collapses.SelectMany(c => new object[] { "tile_broken_collapse" + c + "_asset_anim", 2f }).ToArray());
        }).transform).ToArray();
    }

    /// <summary>A model: its mesh, its shadow blob, and the clips (a length of -1 loops).</summary>
    private static Transform Model(string name, params object[] clips)
    {
        return Build.Prefab(name, go =>
        {
            Child("model", go.transform, typeof(MeshRenderer)).renderer.sharedMaterial = Blank();
            Child("blob", go.transform, typeof(MeshRenderer)).renderer.sharedMaterial = Blank();
            // Clips come in name/length pairs. A trailing unpaired entry is never read.
            for (int i = 0; i + 1 < clips.Length; i += 2)
            {
                float length = Convert.ToSingle(clips[i + 1]);
                // A negative length gives a looping 1 s clip, and any other length gives a clip
                // that plays once.
                Anim(go, null, length < 0 ? WrapMode.Loop : WrapMode.Once, clips[i], length < 0 ? 1f : length);
            }
        }).transform;
    }

    /// <summary>A cannon (alone or with an armory): the turret and barrel it turns, the shell
    /// spots, and the fire clip that ends with CannonAnim.AnimEnd.</summary>
    private static Transform CannonPrefab(string name, bool armory)
    {
        Transform t = Model(name);
        Engine.Prefab(() =>
        {
            // The barrel hangs under the turret, so turning the turret carries the barrel with it.
            Transform barrel = Child("barrel_code_anim_MESH_ROTATE", Child("turret_code_anim_MESH_ROTATE", t).transform, typeof(MeshRenderer)).transform;
            // In barrel space, shells start at (0, 8, 2) and end at (0, 9, 8): 6 units forward and
            // 1 unit up.
            Child("shell_SPAWN_begin", barrel).transform.localPosition = new Vector3(0f, 8f, 2f);
            Child("shell_SPAWN_end", barrel).transform.localPosition = new Vector3(0f, 9f, 8f);
            if (armory)
                Child("armory", t, typeof(MeshRenderer)).renderer.sharedMaterial = Blank();
            t.gameObject.AddComponent<CannonAnim>();
            Anim(t.gameObject, "AnimEnd", WrapMode.Once, "fire_anim", 0.8f);
            return t.gameObject;
        });
        return t;
    }

    /// <summary>A carrier: the model it carries as child 0, the smoke spots, its flight loop and
    /// the pick-up clip that ends with TaxiAnim.AnimEnd.</summary>
    private static Transform CarrierPrefab(string side)
    {
        return Build.Prefab("carrier_" + side, go =>
        {
            // This child is created first, so it is child 0, the model the summary names.
            Child("carrier", go.transform, typeof(MeshRenderer)).renderer.sharedMaterial = Blank();
            TaxiAnim taxi = go.AddComponent<TaxiAnim>();
            taxi.particleSpawnPoints = new[] { Child("smoke_left", go.transform).transform, Child("smoke_right", go.transform).transform };
            Anim(go, null, WrapMode.Loop, "taxi_fly_anim", 1f);
            Anim(go, "AnimEnd", WrapMode.Once, "taxi_pickup_anim", 2f);
        }).transform;
    }

    /// <summary>Two of each kind (high and low detail) for each of the three themes.</summary>
    private static Transform[] Vegetation(string kind)
    {
        // This makes six prefabs, kind0 to kind5.
        return Enumerable.Range(0, 6).Select(i => Build.Prefab(kind + i, typeof(MeshRenderer)).transform).ToArray();
    }
}

public static partial class Program
{
    /// <summary>A drag by DX DY pixels: a press, the pointer moving over five frames, a release. On the
    /// map the press is on nothing; with `drag DX DY NAME` it is on the control NAME (one on the
    /// screen), which gets the drag's events as EZ GUI gives them to the control pressed, e.g. a
    /// picker's item that scrolls its list.</summary>
    private static void Drag(string arg)
    {
        // The string splits into at most three parts, so a control NAME may contain spaces.
        string[] p = arg.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        // Each of the five moves is one fifth of the drag. For example, `drag 100 0` moves 20
        // pixels per frame.
        Vector3 step = new Vector3(float.Parse(p[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture), 0f) / 5f;
        AutoSpriteControlBase control = p.Length > 2 ? Control(p[2]) : null;
        // A control 5000 or more units from the origin on x or y counts as not on the screen.
        if (p.Length > 2 && (control == null || Mathf.Abs(control.transform.position.x) >= 5000f || Mathf.Abs(control.transform.position.y) >= 5000f))
        {
            Console.WriteLine("(no control " + p[2] + " on the screen)");
            return;
        }
        if (UIManager.instance == null)
        {
            Console.WriteLine("(nothing to drag)");
            return;
        }
        // This is cleared before the press, so on the map the press is on nothing.
        Physics.PointerHit = null;
        POINTER_INFO ptr = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS, active = true, isTap = true, devicePos = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f) };
        System.Action<POINTER_INFO> send = e =>
        {
            if (control != null)
                control.OnInput(ref e);
            else
                UIManager.instance.DispatchPointer(e);
        };
        send(ptr);
        // The tap flag holds only for the press, so the moves and the release arrive as a drag.
        ptr.isTap = false;
        for (int i = 0; i < 5; i++)
        {
            // A frame passes before each move, so every drag event falls in a frame of its own.
            Frames(1);
            ptr.evt = POINTER_INFO.INPUT_EVENT.DRAG;
            ptr.inputDelta = step;
            // The position accumulates, so after five moves it sits at the screen centre plus (DX,
            // DY).
            ptr.devicePos += step;
            send(ptr);
        }
        Frames(1);
        ptr.evt = POINTER_INFO.INPUT_EVENT.RELEASE;
        ptr.active = false;
        // The release carries no movement.
        ptr.inputDelta = Vector3.zero;
        send(ptr);
    }

    private static object Hidden(object o, string name)
    {
        // A field missing under that name makes GetField return null and throws here.
        return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);
    }

    /// <summary>The order being given on the map: its kind, source and target, the count picker
    /// while it shows, the cannon-range view and the tapped tile's height.</summary>
    private static void ShowOrder(Map map)
    {
        // ActualAction is a non-public instance property, read by reflection.
        string line = "order: " + map.GetType().GetProperty("ActualAction", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(map);
        foreach (string end in new[] { "sourceTile", "targetTile" })
            if (Hidden(map, end) is Tile t && t)
                line += ", " + end.Replace("Tile", "") + " tile " + t.TileIndex;
        FloatingNumberPicker picker = map.IngameHUD.Picker;
        if (picker != null && (bool)Hidden(picker, "isVisible"))
            line += "; picker 1.." + (picker.sL_Picker.Count - 2) + " at " + picker.SelectedNumber;
        if ((bool)Hidden(map, "showCannonRange"))
            line += "; cannon range view";
        TaxiCannonTileMenu menu = map.buyTaxiButton;
        // A height index of 0 is never printed.
        if (menu != null && menu.pS_TileHeight.CurAnimIndex > 0)
            line += "; tile height " + menu.pS_TileHeight.CurAnimIndex;
        Console.WriteLine(line);
    }

    /// <summary>The battle setup's slots, map and time limit; in a game the seats with their credits
    /// and carriers (active/total), each standing Tile with its owner, layers, walkers (active/total),
    /// buildings, the HUD's walker and shell labels, the height it shows and the icon on it; the
    /// order being given; and the camera's node and zoom.</summary>
    static partial void ShowGame()
    {
        CreateBattle setup = Object.FindObjectOfType(typeof(CreateBattle)) as CreateBattle;
        if (setup != null)
        {
            Console.WriteLine("battle setup: map " + MapSelect.SELECTEDMAP + ", time limit " + TimeLimit.TIMELIMIT);
            for (int i = 0; i < setup.aSlotParents.Length; i++)
            {
                BigState slot = setup.aSlotParents[i].GetComponentInChildren<BigState>();
                if (slot == null)
                    continue;
                List<string> parts = new List<string>();
                for (int c = 0; c < slot.basicParent.transform.childCount; c++)
                {
                    GameObject part = slot.basicParent.transform.GetChild(c).gameObject;
                    SpriteText text = part.GetComponent<SpriteText>();
                    // Text parts print quoted; other parts print by name without "(Clone)", for
                    // example "Cartel".
                    parts.Add(text != null ? "\"" + text.Text + "\"" : part.name.Replace("(Clone)", ""));
                }
                Console.WriteLine("  slot " + (i + 1) + ": " + string.Join(" ", parts));
            }
        }
        Map map = Map.actualMap;
        // The test covers a null reference and also a Map whose object has been destroyed.
        if (map == null || !map || !map.gameObject.activeInHierarchy)
            return;
        int active = WorldState.GetActivePlayerIndex();
        // Remaining time rounds up: 9.2 s left prints 10.
        Console.WriteLine("game on " + TileLoader.SelectedMapInfo.Level + ": seat " + active + " plays; turn timer "
            + (TurnTimer.TargetTime == TimeLimits.Unlimited ? "unlimited" : Math.Ceiling(TurnTimer.RemainingTime) + " of " + (int)TurnTimer.TargetTime + " s") + (TurnTimer.IsPaused ? " (paused)" : "")
            + "; income of the seat " + WorldStateQuery.GetIncome() + (Time.timeScale == 0f ? "; time stopped" : ""));
        // Seat 0 is never listed.
        for (int i = 1; i < PlayerInfos.Players.Length; i++)
        {
            Player p = PlayerInfos.Players[i];
            if (p == null || !p.IsPlayed)
                continue;
            PlayerState s = WorldState.GetPlayerState(i);
            Console.WriteLine("  seat " + i + " " + p.Faction + " \"" + p.Name + "\" " + (p.IsAi ? "computer " + p.Difficulty : p.IsLocalPlayer() ? "local" : "remote")
                + (p.IsAlive ? "" : " (out)") + ": credits " + s.NumCredits + ", carriers " + s.NumActiveTaxies + "/" + s.NumTotalTaxies);
        }
        IDictionary<int, TileInfo> labels = map.IngameHUD.labelModule == null ? null
            : typeof(TileInfosModule).GetField("dTileInfos", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(map.IngameHUD.labelModule) as IDictionary<int, TileInfo>;
        IDictionary<int, GameObject> icons = map.IngameHUD.iconPanels == null ? null : Hidden(map.IngameHUD.iconPanels, "dIconInstances") as IDictionary<int, GameObject>;
        foreach (Tile t in Object.FindObjectsOfType(typeof(Tile)).Cast<Tile>().OrderBy(t => t.TileIndex))
        {
            // This is the seat whose faction index matches the tile's. When no seat matches, it is
            // 0 and the tile prints as neutral.
            int seat = map.factionAssignments.Where(a => a.Value == t.FactionIndex).Select(a => a.Key).DefaultIfEmpty(0).First();
            string line = "  tile " + t.TileIndex + " (" + t.Row + ":" + t.Column + ") " + (seat == 0 ? "neutral" : "seat " + seat + " " + t.Faction) + ", layers " + t.layers;
            if (t.walkers > 0)
                line += ", walkers " + t.activeWalkers + "/" + t.walkers;
            if (t.hasHarvester)
                line += ", harvester" + (t.activeHarvester ? "" : " (inactive)");
            if (t.hasBarrack)
                line += ", armory" + (t.activeBarrack ? "" : " (inactive)");
            if (t.hasCannon)
                line += ", cannon" + (t.activeCannon ? "" : " (inactive)") + " shells " + t.activeShells + "/" + t.shells;
            TileInfo info = null;
            // If there are no labels, info stays null, and the checks below skip the shell label
            // and height.
            if (labels != null && labels.TryGetValue(t.TileIndex, out info) && info && info.lbl_WalkerInfo.Text.Length > 0)
                line += "; label \"" + info.lbl_WalkerInfo.Text + "\"";
            if (info && info.lbl_ShellInfo.Text.Length > 0)
                line += "; shells label \"" + info.lbl_ShellInfo.Text + "\"";
            if (info && info.pS_TileHeight.gameObject.activeSelf)
                line += "; height " + info.pS_TileHeight.CurAnimIndex;
            GameObject icon;
            if (icons != null && icons.TryGetValue(t.TileIndex, out icon) && icon)
                line += "; icon " + icon.name.Replace("(Clone)", "");
            Console.WriteLine(Program.Shown(line));
        }
        ShowOrder(map);
        CameraAnimControl cam = CameraAnimControl.Instance;
        if (cam != null && cam)
            Console.WriteLine("camera: node at " + cam.transform.parent.position + ", zoom " + cam.ZoomLevel.ToString("0.00") + " of " + cam.ZoomAnimLength.ToString("0.00")
                + (cam.IsInStartCamAnim ? ", flying over the map" : "") + (cam.WholeSceneCamera ? ", zoomed out" : ""));
    }
}
