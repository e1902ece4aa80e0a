/*
 * Builds the hex board as one combined mesh from template tile meshes and keeps a Dictionary of
 * Tile components keyed by tile index. It mirrors the native game state (WorldState,
 * WorldStateQuery) into visuals: ownership through atlas UVs, buildings, walkers, label texts, and
 * layer drops and collapse animations. Player input from the touch action module, the PC action
 * bar, hover and clicks is turned, through ActualAction, sourceTile and targetTile, into Action
 * objects for ExecuteAction. ExecuteAction either queues them on the ActionManager or broadcasts
 * an RPC in multiplayer. The expected order is Awake (cache templates), CreateMap (build the
 * board), InitHUD (wire the HUD). After that, OnEndTurnExecuted resynchronises tiles and players
 * each turn, starts the AI or enables local input, and UpdateAlives drives the elimination and
 * result screens. The file also handles multiplayer loading, player removal and host migration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using UnityEngine;

using Random = UnityEngine.Random;

/// <summary>
/// The board is drawn through this object's MeshFilter and renderer, so both components must be
/// present.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class Map : MonoBehaviour
{
    /// <summary>
    /// Raised by AnimateHarvest with the indexes of tiles that had exactly one layer before the
    /// harvest drop.
    /// </summary>
    public delegate void dOnTileHarvested(int[] tiles);

    public static event dOnTileHarvested OnTileHarvested;

    /// <summary>
    /// Indexes into the per-faction tile prefab arrays and into the per-type template lists.
    /// loadUVs fills UVs only for NORMAL and CRACKED. The BROKEN prefab is used only as the
    /// collapse object.
    /// </summary>
    public const int TILE_NORMAL = 0;
    public const int TILE_CRACKED = 1;
    public const int TILE_BROKEN = 2;
    public const int TILE_SIZE = 3;

    /// <summary>
    /// Faction indexes used by Tile.FactionIndex and the UV tables. Building prefab arrays hold no
    /// neutral entry, so they are indexed with FactionIndex - 1.
    /// </summary>
    public const int FACTION_NEUTRAL = 0;
    public const int FACTION_CARTEL = 1;
    public const int FACTION_EMPIRE = 2;
    public const int FACTION_KANGAROO = 3;
    public const int FACTION_PIRATES = 4;
    public const int FACTION_SIZE = 5;

    /// <summary>
    /// Credit prices used to enable menu items, size the quantity pickers and show price labels.
    /// For example, with 9 credits at walkerPrice 2, at most 4 walkers can be chosen.
    /// </summary>
    private const int harvesterPrice = 5;
    private const int barrackPrice = 10;
    private const int cannonPrice = 25;
    private const int walkerPrice = 2;
    private const int shellPrice = 20;
    private const int taxiPrice = 50;

    /// <summary>
    /// Number of half-second host list polls in RefreshHostList before it moves to the next
    /// candidate host, about 5 seconds in all.
    /// </summary>
    private const int MaxIterations = 10;

    /// <summary>
    /// Flag mask of the action menu items the player may use, tested with a bitwise AND in
    /// IsActionUseableInMenu.
    /// </summary>
    public static UseableActionMenuItems UseableActionMenus = UseableActionMenuItems.All;

    /// <summary>
    /// World-space extent of the placed tiles. AddTile only widens these values, starting from
    /// whatever they held before.
    /// </summary>
    public static float BoundsMinX;
    public static float BoundsMaxX;
    public static float BoundsMinZ;
    public static float BoundsMaxZ;

    private Mesh mapMesh;
    private Mesh mapMeshCracked;
    private MeshFilter meshFilter;
    private MeshFilter meshFilterCracked;
    public Transform birds;
    public Transform[] flowers;
    public Transform[] plants;
    public Transform[] rocks;
    public Transform[] trees;

    /// <summary>
    /// One prefab per tile type for each faction, indexed by TILE_NORMAL, TILE_CRACKED and
    /// TILE_BROKEN.
    /// </summary>
    public Transform[] NeutralTiles = new Transform[3];
    public Transform[] CartelTiles = new Transform[3];
    public Transform[] EmpireTiles = new Transform[3];
    public Transform[] KangarooTiles = new Transform[3];
    public Transform[] PiratesTiles = new Transform[3];

    public Material[] tileMaterials;
    public Material inactiveMaterial;
    public Mesh tileColliderMesh;

    /// <summary>
    /// Building, walker and taxi prefabs for the four non-neutral factions, indexed by FactionIndex
    /// - 1. Taxies is indexed directly by the faction passed to GetTaxiInstance.
    /// </summary>
    public Transform[] Barracks = new Transform[4];
    public Transform[] Cannons = new Transform[4];
    public Transform[] CannonBarracks = new Transform[4];
    public Transform[] Harvesters = new Transform[4];
    public Transform[] Walkers = new Transform[4];
    public Transform[] Taxies = new Transform[4];
    public Transform shell;

    /// <summary>
    /// Filled in Awake with each faction's TILE_BROKEN prefab and indexed by FactionIndex when a
    /// tile collapses.
    /// </summary>
    private Transform[] BrokenTiles = new Transform[5];
    public Transform taxiArrow;
    /// <summary>
    /// The single taxi arrow instance. SetupArrow reuses it and HideArrow destroys it.
    /// </summary>
    private Transform currentTaxiArrow;


    /// <summary>
    /// Running layer-drop animations, advanced every frame in Update until PlayTileAnim returns
    /// false.
    /// </summary>
    private List<TileAnim> tileAnims = new List<TileAnim>();
    /// <summary>
    /// Per-tile-type template geometry copied in Awake from the neutral prefabs. AddTile uses only
    /// the TILE_NORMAL geometry for every tile; cracked tiles differ only in the UVs taken from
    /// tileUVs[type][faction, vertex].
    /// </summary>
    private GameObject[] tileObjects = new GameObject[3];
    private List<Vector3[]> tileVertices;
    private List<Vector3[]> tileNormals;
    private List<Vector2[,]> tileUVs;
    private List<Color[]> tileColors;
    private List<int[]> tileTriangles;
    private List<Vector4[]> tileTangents;

    private ActionTypes actualAction;
    /// <summary>
    /// Setting MoveSoldiers with no source tile chosen, once the HUD is ready, first highlights the
    /// active player's tiles that have movable walkers. On the PC HUD it also shows the move
    /// tooltip. This runs on every such assignment, even when the value is unchanged.
    /// </summary>
    private ActionTypes ActualAction
    {
        get
        {
            return actualAction;
        }
        set
        {
            if (hudInited && value == ActionTypes.MoveSoldiers && sourceTile == null)
            {
                ShowActiveWalkers(WorldState.GetActivePlayerIndex());

                if (HudMode != eHudMode.touch)
                    IngameHUD.ActionPc.setCommandText("Label_TooltipMoveWalker");
            }

            actualAction = value;
        }
    }
    /// <summary>
    /// Action restored after cancel or execution. It stays EnumEnd on the touch HUD; InitHUD sets
    /// it to MoveSoldiers for the PC HUD.
    /// </summary>
    public ActionTypes defaultAction = ActionTypes.EnumEnd;
    public Tile activeTile;

    /// <summary>
    /// Gate for OnEndTurn, so one turn is ended only once. OnEndTurnExecuted reopens it; a forced
    /// OnEndTurn(true) bypasses it.
    /// </summary>
    bool endTurnEnabled = true;

    /// <summary>
    /// Live tiles keyed by tile index. Collapsed tiles are removed, so lookups must use TryGetValue
    /// or ContainsKey.
    /// </summary>
    private Dictionary<int, Tile> map;
    private Vector3 mapCenter;
    public AnimationCurve tileDrop;
    public AnimationCurve tileDropNeighbour;
    public AnimationCurve tilePowerharvest;
    public AnimationCurve tilePowerharvestNeighbour;
    /// <summary>
    /// World height of one tile layer. A tile with 3 layers sits at y = 18 with the default 6.
    /// </summary>
    public int SizeY = 6;
    /// <summary>
    /// Dirty flags for the combined mesh arrays. Update uploads the flagged arrays at most once per
    /// meshUpdateTime.
    /// </summary>
    private bool updateVertices;
    private bool updateTriangles;
    private bool updateUVs;

    /// <summary>
    /// Queue of eliminated player indexes. The head is always the player being presented, and the
    /// result and close handlers remove index 0.
    /// </summary>
    private List<int> killedPlayers = new List<int>();
    /// <summary>
    /// Player state snapshot taken at elimination, so the loot panel can show the eliminated
    /// player's numbers later.
    /// </summary>
    private Dictionary<int, PlayerState> killedPlayersStates = new Dictionary<int, PlayerState>();
    /// <summary>
    /// Last alive snapshot indexed by player id (1 is alive, 0 is dead). UpdateAlives compares it
    /// with the native state to find new eliminations.
    /// </summary>
    private int[] alives;
    /// <summary>
    /// Cached player states for indexes 0 to 4, refreshed after turns and actions and read by the
    /// HUD money panels.
    /// </summary>
    private PlayerState[] PlayerStates = new PlayerState[5];
    public bool eliminatedWindowOn = false;
    /// <summary>
    /// Campaign-only list of cannon tiles the system player took while they still had shells; feeds
    /// the WithCannonYouCan achievement.
    /// </summary>
    private List<int> capturedCannons = new List<int>();
    /// <summary>
    /// Player index to faction index. CreateMap maps key 0 to neutral and keys 1 and up from the
    /// map's faction list; lookups throw for players not in the map.
    /// </summary>
    public Dictionary<int, int> factionAssignments = new Dictionary<int, int>();

    /// <summary>
    /// Counters passed as negative values to achievements when the player wins.
    /// </summary>
    private int usedTaxies = 0;
    private int runOutOfTime = 0;

    private IngameHud ingameHUD;
    /// <summary>
    /// Looks up the scene's first IngameHud on first use. Code that reads the ingameHUD field
    /// directly relies on this getter or InitHUD having run first, or the field is still null.
    /// </summary>
    public IngameHud IngameHUD
    {
        get
        {
            if (ingameHUD == null)
                ingameHUD = FindSceneObjectsOfType(typeof(IngameHud))[0] as IngameHud;

            return ingameHUD;
        }
        private set
        {
            ingameHUD = value;
        }
    }

    public eHudMode HudMode
    {
        get
        {
            return IngameHUD.mode;
        }
    }

    private CameraMoveControl cameraMoveControl;
    public static ActionManager actionManager;
    public static ParticleManager particleManager;
    public static CameraAnimControl cameraControl;
    /// <summary>
    /// Static references set in Awake. The most recent Map to wake replaces earlier values.
    /// </summary>
    public static Map actualMap;

    public static TimeOfDay TOD;

    private Vector3[] vertices;
    private Vector3[] normals;
    private Vector4[] tangents;
    private int[] triangles;
    private Vector2[] uvs;

    /// <summary>
    /// Clip name suffixes matched by PlayAnimation with EndsWith, so clip names only need to end
    /// with these strings.
    /// </summary>
    private static string ANIM_WALKER_IDLE = "walker_idle_anim";
    private static string ANIM_WALKER_ACTIVE = "walker_active_anim";
    private static string ANIM_HARVESTER_IDLE = "harvester_idle_anim";
    private static string ANIM_HARVESTER_HARVEST = "harvester_harvest_anim";
    private static string ANIM_HARVESTER_POWERHARVEST = "harvester_powerharvest_anim";

    /// <summary>
    /// Game type captured at Awake. The network callbacks check this value, not the current game
    /// type, to decide whether they apply.
    /// </summary>
    private GameType OriginalGameType;

    private BaseMapInfo currentMapInfo;

    public TaxiCannonTileMenu buyTaxiButton;
    private EndTurn endTurnButton;

    /// <summary>
    /// Static flag set by InitHUD and cleared in OnDisable. Most HUD-updating methods return early
    /// while it is false.
    /// </summary>
    public static bool hudInited = false;

    /// <summary>
    /// Adds a NetworkView in multiplayer so this object can send and receive the RPCs below. It
    /// removes PreloadScript objects and caches template geometry and UVs before any board is
    /// built. It also resolves the camera, action and particle helpers that later methods use
    /// without checks.
    /// </summary>
    void Awake()
    {
        OriginalGameType = NativeWrapper.CurrentGameType;
        if (OriginalGameType == GameType.Multi)
            gameObject.AddComponent("NetworkView");

        var preloadScripts = FindObjectsOfType(typeof(PreloadScript));
        if (preloadScripts != null && preloadScripts.Length > 0)
        {
            foreach (PreloadScript script in preloadScripts)
                Destroy(script.gameObject);
        }

        tileVertices = new List<Vector3[]>(TILE_SIZE);
        tileNormals = new List<Vector3[]>(TILE_SIZE);
        tileUVs = new List<Vector2[,]>(TILE_SIZE);
        tileColors = new List<Color[]>(TILE_SIZE);
        tileTriangles = new List<int[]>(TILE_SIZE);
        tileTangents = new List<Vector4[]>(TILE_SIZE);
        // For each of the three neutral templates: instantiate it, copy its mesh data into the
        // template lists, keep another child as the tile object template, and destroy the
        // instance. tileUVs entries are sized [FACTION_SIZE, vertexCount] so loadUVs can fill one
        // row per faction.
        for (int i = 0; i < NeutralTiles.Length; ++i)
        {
            Transform tr = Instantiate(NeutralTiles[i]) as Transform;
            GameObject tempTile = tr.gameObject;
            MeshFilter mf = tempTile.GetComponentInChildren(typeof(MeshFilter)) as MeshFilter;
            Mesh mesh = mf.mesh;
            // The mesh child is detached before being destroyed, so GetChild(0) below returns a
            // different child of the instance.
            mf.gameObject.transform.parent = null;
            Destroy(mf.gameObject);
            tileVertices.Add(new Vector3[mesh.vertexCount]);
            tileNormals.Add(new Vector3[mesh.vertexCount]);
            tileUVs.Add(new Vector2[FACTION_SIZE, mesh.vertexCount]);
            tileColors.Add(new Color[mesh.vertexCount]);
            for (int v = 0; v < mesh.vertexCount; ++v)
            {
                tileVertices[i][v] = mesh.vertices[v];
                tileNormals[i][v] = mesh.normals[v];
            }

            tileTriangles.Add(new int[mesh.triangles.Length]);
            for (int tIdx = 0; tIdx < mesh.triangles.Length; ++tIdx)
                tileTriangles[i][tIdx] = mesh.triangles[tIdx];

            tileTangents.Add(new Vector4[mesh.tangents.Length]);
            for (int t = 0; t < mesh.tangents.Length; ++t)
                tileTangents[i][t] = mesh.tangents[t];

            tileObjects[i] = tr.GetChild(0).gameObject;
            Destroy(tempTile);
        }

        // Every faction's normal prefab must have no more vertices than the neutral template,
        // because loadUVs writes into arrays sized from the neutral meshes.
        loadUVs(NeutralTiles, FACTION_NEUTRAL);
        loadUVs(CartelTiles, FACTION_CARTEL);
        loadUVs(EmpireTiles, FACTION_EMPIRE);
        loadUVs(KangarooTiles, FACTION_KANGAROO);
        loadUVs(PiratesTiles, FACTION_PIRATES);

        BrokenTiles[FACTION_NEUTRAL] = NeutralTiles[TILE_BROKEN];
        BrokenTiles[FACTION_CARTEL] = CartelTiles[TILE_BROKEN];
        BrokenTiles[FACTION_EMPIRE] = EmpireTiles[TILE_BROKEN];
        BrokenTiles[FACTION_KANGAROO] = KangarooTiles[TILE_BROKEN];
        BrokenTiles[FACTION_PIRATES] = PiratesTiles[TILE_BROKEN];

        meshFilter = GetComponent<MeshFilter>();
        mapMesh = meshFilter.mesh;
        cameraMoveControl = FindObjectsOfType(typeof(CameraMoveControl))[0] as CameraMoveControl;
        cameraMoveControl.OnClickedOnObject += OnClickedOnObject;
        actionManager = gameObject.AddComponent<ActionManager>();
        particleManager = GetComponent<ParticleManager>();
        cameraControl = FindObjectsOfType(typeof(CameraAnimControl))[0] as CameraAnimControl;

        SetFogMode(GfxSettings.DetailedFog);

        actualMap = this;

    }

    /// <summary>
    /// Multiplayer start check. On the server, if the configured net player count differs from the
    /// connection count minus one, each networked player other than the system player who has no
    /// live connection is removed locally. A client without any connection goes straight to the
    /// lost-connection handling.
    /// </summary>
    void Start()
    {
        PlayerCommon.RemoveTokenCounter();

        if (NativeWrapper.CurrentGameType == GameType.Multi)
        {
            if (Network.isServer)
            {
                int targetCount = BattleGui.Settings.GetNetPlayerCount();
                int connCount = Network.connections.Length;
                Debug.Log(string.Format("Map Start - Server - Cheking connections. TargetCount: {0} connections: {1}", targetCount, connCount));
                if (targetCount != connCount - 1)
                {
                    foreach (Player p in PlayerInfos.Players)
                    {
                        if (p != null && p.IsNetwork && p.HasPlayer && p.Id != SystemPlayer.PlayerId)
                        {
                            if (!HasConnection(p.NetPlayer))
                            {
                                RemovePlayer(p.NetPlayer, false);
                            }
                        }
                    }
                }
            }
            else if (Network.connections.Length == 0)
            {
                Debug.Log(string.Format("Map Start - Client - No Connection to the server!"));
                OnDisconnectedFromServer(NetworkDisconnection.LostConnection);
            }
        }
    }

    /// <summary>
    /// Linear search of the current connections for the given peer.
    /// </summary>
    private bool HasConnection(NetworkPlayer conn)
    {
        foreach (NetworkPlayer c in Network.connections)
        {
            if (c == conn)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Fills UV rows for tile types NORMAL and CRACKED from the faction's normal mesh, packing both
    /// into one texture. Normal tiles use the right half (u * 0.5 + 0.5) and cracked tiles the left
    /// half (u * 0.5). For example, a template u of 0.2 becomes 0.6 for a normal tile and 0.1 for a
    /// cracked one, while v is unchanged.
    /// </summary>
    void loadUVs(Transform[] tiles, int faction)
    {
        float newOffsetX = 0f;
        Transform tr = Instantiate(tiles[TILE_NORMAL]) as Transform;
        GameObject tempTile = tr.gameObject;
        MeshFilter mf = tempTile.GetComponentInChildren(typeof(MeshFilter)) as MeshFilter;
        Mesh mesh = mf.mesh;

        for (int i = 0; i < tiles.Length && i < 2; ++i)
        {
            if (i == TILE_NORMAL)
                newOffsetX = 0.5f;
            else
                newOffsetX = 0f;
            for (int v = 0; v < mesh.vertexCount; ++v)
            {
                tileUVs[i][faction, v] = new Vector2(mesh.uv[v].x * 0.5f + newOffsetX, mesh.uv[v].y);
            }
        }
        Destroy(tempTile);
    }

    /// <summary>
    /// Ipad1 and AndroidLow get the Mobile/Diffuse shader on the board and every tile material;
    /// other presets get TileFogShadow. It also sets the first cloud layer's shader and destroys
    /// cloud layers by preset. Each named cloud object that is dereferenced must exist in the
    /// scene.
    /// </summary>
    public void SetFogMode(bool detailed)
    {
        Shader sh;
        if (GfxSettings.CurrentGfxSettings == eGfxPreset.Ipad1 || GfxSettings.CurrentGfxSettings == eGfxPreset.AndroidLow)
            sh = Shader.Find("Mobile/Diffuse");
        else
            sh = Shader.Find("TileFogShadow");

         GameObject.Find("Clouds_layer_l1").renderer.sharedMaterial.shader = Shader.Find("Mobile/Particles/VertexLit Blended2");

        foreach (var tileMat in tileMaterials)
        {
            tileMat.shader = sh;
        }

        renderer.material.shader = sh;

        if (GfxSettings.CurrentGfxSettings == eGfxPreset.Ipad1 || GfxSettings.CurrentGfxSettings == eGfxPreset.AndroidLow)
        {
            Destroy(GameObject.Find("Clouds_layer_l2"));
            Destroy(GameObject.Find("Clouds_layer_l3"));
            GameObject.Find("Clouds_layer_middle1").renderer.sharedMaterial.shader = Shader.Find("Mobile/Particles/VertexLit Blended2");
            Destroy(GameObject.Find("additional_cloud_ipad1"));
        }
        else
        {
            Destroy(GameObject.Find("additional_cloud_ipad1"));
            Destroy(GameObject.Find("Clouds_layer_bottom"));
        }
    }

    /// <summary>
    /// Runs once per scene, guarded by the static hudInited. It builds player panels for players 1
    /// to 4 still alive, then wires either the PC action bar or the touch action info, the cancel,
    /// taxi, end-turn and player-won events, and per-tile labels.
    /// </summary>
    public void InitHUD()
    {
        if (hudInited)
            return;

        VisibilityManager.Instance.VisibilityMask = VisibilityManager.vINGAME_HUD;
        IngameHUD = FindSceneObjectsOfType(typeof(IngameHud))[0] as IngameHud;

        // The local array named alives shadows the field, so the field's snapshot is not changed
        // here.
        List<sPlayerPanelInfo> panels = new List<sPlayerPanelInfo>();
        int[] alives = WorldStateQuery.GetAlivePlayers();
        for (int i = 1; i < Map.FACTION_SIZE; ++i)
        {
            if (alives[i] > 0)
            {
                Player p = PlayerInfos.Players[i];
                panels.Add(new sPlayerPanelInfo(p.Faction, p.Name, p.Title));
            }
        }
        IngameHUD.PlayerPanels.initPanels(panels);
        if (HudMode != eHudMode.touch)
        {
            IngameHUD.SetSide(SystemPlayer.Faction);
            IngameHUD.ActionPc.OnActionSelected += OnActionSelected;
            defaultAction = ActionTypes.MoveSoldiers;
            IngameHUD.ActionPc.setVisibility(false);
            if (NativeWrapper.CurrentGameType == GameType.Tutorial)
                TutorialManager.CurrentDetector.Manager.tutModule.setVisibility(false);
        }
        else if (HudMode == eHudMode.touch)
        {
            IngameHUD.ActionInfo.setVisibility(false);
        }
        HideSlider();
        IngameHUD.Cancel.OnCancelTapped += OnCancelTapped;
        IngameHUD.Cancel.showCancel(false);

        buyTaxiButton = IngameHUD.BuyTaxi.GetComponent<TaxiCannonTileMenu>();
        buyTaxiButton.setBuySide(SystemPlayer.Faction);
        buyTaxiButton.OnBuyTaxi += OnBuyTaxi;
        buyTaxiButton.OnCannonRangeTapped += OnCannonRangeTapped;
        buyTaxiButton.OnShowTileHeight += OnShowTileHeight;
        buyTaxiButton.setBuyTaxiButtonState(CanBuyTaxi());

        endTurnButton = IngameHUD.EndTurn.GetComponent<EndTurn>();
        endTurnButton.OnEndTurn += OnEndTurn;
        endTurnButton.OnSpeedUp += OnSpeedUp;

        NativeWrapper.OnPlayerWon += OnPlayerWonOrDied;

        // hudInited is set before the tile loop because UpdateWalkerLabel and UpdateShellModule
        // return early while it is false.
        hudInited = true;

        Player nextLocalPlayer = PlayerInfos.GetNextAliveLocalPlayer();
        foreach (Tile tile in map.Values)
        {
            IngameHUD.labelModule.addTileInfo(tile.TileIndex, tile.position, tile.walkerTransform.position, tile.cannonbarrackTransform.position);
            UpdateWalkerLabel(tile, nextLocalPlayer, false);
            UpdateShellModule(tile, nextLocalPlayer);
        }

        UpdatePlayersHUD();

        // Taxi, cannon range and end turn all start disabled. OnEndTurnExecuted enables them when
        // a local player becomes active.
        buyTaxiButton.setBuyTaxiButtonState(false);
        buyTaxiButton.setCannonRangeState(false);
        endTurnButton.setEndTurnButtonState(false);
        endTurnEnabled = false;
    }

    public void DeinitHUD()
    {
        if (HudMode != eHudMode.touch)
            IngameHUD.ActionPc.OnActionSelected -= OnActionSelected;

        IngameHUD.Cancel.OnCancelTapped -= OnCancelTapped;
    }

    /// <summary>
    /// Buys one taxi at the current player's first active barrack reported by the native query.
    /// Nothing happens when there is no barrack or the action is not allowed. The touch action
    /// module closes either way.
    /// </summary>
    private void OnBuyTaxi()
    {
        Player p = PlayerInfos.GetCurrentPlayer();
        ResultSet set = WorldTopoQuery.GetQueryResult(ConstructableType.ActiveBarracks, p.Id);
        if (set.Size > 0)
        {
            Action a = Action.CreateActionBuildTaxies(1, set.Results[0]);
            if (Action.CanExecuteAction(a))
            {
                ExecuteAction(a);
                IngameSoundManager.Instance.PlayGUI(IngameGUISounds.BuildMenu_Buy_Taxy);
            }
        }

        if (HudMode == eHudMode.touch)
            HideActionModule();
    }

    /// <summary>
    /// Toggles cannon-range view mode. Entering it clears every selection, icon, arrow and slider,
    /// sets ActualAction to EnumEnd and deselects the menus. Leaving it restores defaultAction and
    /// re-enables the cannon range button. OnCancelTapped calls this to switch the mode off.
    /// </summary>
    private void OnCannonRangeTapped()
    {
        IngameSoundManager.Instance.PlayGUI(IngameGUISounds.CannonMode_Select);
        HideActionModule();
        targetTile = lastHoveredTile = sourceTile = null;
        showCannonRange = !showCannonRange;
        ClearIcons();
        HideArrow();
        HideSlider();
        IngameHUD.Cancel.showCancel(showCannonRange);
        if (showCannonRange)
        {
            ActualAction = ActionTypes.EnumEnd;
            if (HudMode != eHudMode.touch)
                ingameHUD.ActionPc.Deselect();
            else
                ingameHUD.ActionInfo.Deselect();
        }
        else
        {
            ActualAction = defaultAction;
            buyTaxiButton.setCannonRangeState(true);
        }
        buyTaxiButton.setTileHeight(0);
    }


    bool showCannonRange = false;
    bool showTileHeight = false;
    /// <summary>
    /// Shows each live tile's layer count on its label, or passes -1 for every tile when isShow is
    /// false.
    /// </summary>
    private void OnShowTileHeight(bool isShow)
    {
        showTileHeight = isShow;
        if (isShow)
            foreach (Tile tile in map.Values)
                ingameHUD.labelModule.setTileHeight(tile.TileIndex, tile.layers);
        else
            foreach (Tile tile in map.Values)
                ingameHUD.labelModule.setTileHeight(tile.TileIndex, -1);
    }

    /// <summary>
    /// force opens the end-turn gate even after OnEndTurn already closed it. A forced end during
    /// the system player's own turn is counted in runOutOfTime, which HandleOnPlayerWonOrDied
    /// passes negated to the DaylightSaving achievement.
    /// </summary>
    public void OnEndTurn(bool force)
    {
        endTurnEnabled = endTurnEnabled || force;

        if (force && SystemPlayer.PlayerId == WorldState.GetActivePlayerIndex())
            runOutOfTime++;

        OnEndTurn();
    }

    /// <summary>
    /// Closes the gate first, so a second call in the same turn returns at once. Only a local
    /// current player pauses the turn timer and sends EndTurn; for others just the HUD is reset. It
    /// then disables the buttons, cancels any selection and hides the action menus until
    /// OnEndTurnExecuted.
    /// </summary>
    public void OnEndTurn()
    {
        if (!endTurnEnabled)
            return;

        endTurnEnabled = false;
        IngameSoundManager.Instance.PlayGUI(IngameGUISounds.Confirm_EndTurn);
        if (PlayerInfos.IsCurrentPlayerLocal())
        {
            TurnTimer.IsPaused = true;
            ExecuteAction(Action.CreateActionEndTurn());
        }

        UpdatePlayersHUD();

        endTurnButton.setWarFounds(WorldStateQuery.GetIncome());
        endTurnButton.setEndTurnButtonState(false);
        buyTaxiButton.setCannonRangeState(false);

        OnCancelTapped();

        if (HudMode != eHudMode.touch)
        {
            IngameHUD.ActionPc.setVisibility(false);
            if (NativeWrapper.CurrentGameType == GameType.Tutorial)
                TutorialManager.CurrentDetector.Manager.tutModule.setVisibility(false);
        }
        else
        {
            HideActionModule();
            IngameHUD.ActionInfo.setVisibility(false);
        }

        ActualAction = ActionTypes.EnumEnd;
        showCannonRange = false;
        ClearIcons();

        Debug.Log("OnEndTurn - Player: " + WorldState.GetActivePlayerIndex());
    }

    private void OnSpeedUp()
    {
    }

    /// <summary>
    /// Compares the previous alive snapshot with the native one and returns how many players died
    /// since the last call. It returns 0 without changes while the elimination window is running or
    /// a winner is known. The first call, and every call in a tutorial, only stores the snapshot.
    /// </summary>
    public int UpdateAlives()
    {
        int eliminated = 0;
        if (eliminatedWindowOn || winner > 0)
            return eliminated;

        // winner is reset to -1 and set again below only when the game ends. aliveCount counts
        // players alive in both snapshots.
        winner = -1;
        aliveCount = 0;
        if (alives != null && NativeWrapper.CurrentGameType != GameType.Tutorial)
        {
            int[] actAlives = WorldStateQuery.GetAlivePlayers();
            for (int i = 1; i < actAlives.Length; ++i)
            {
                if (alives[i] == 1)
                {
                    if (actAlives[i] == 0)
                    {
                        // The dead player's remaining tiles go to the current player's faction
                        // when the current player is alive. The looted tile count is stored in the
                        // dead player's NumActiveTaxies, which the loot panel later shows.
                        killedPlayers.Add(i);
                        if (actAlives[PlayerInfos.GetCurrentPlayer().Id] != 0)
                            PlayerStates[i].NumActiveTaxies = LootTiles(factionAssignments[PlayerInfos.GetCurrentPlayer().Id], factionAssignments[i]);
                        killedPlayersStates.Add(i, PlayerStates[i]);
                        eliminated++;
                    }
                    else
                    {
                        aliveCount++;
                    }
                }
            }

            // Example: old {_,1,1,1,0} and new {_,1,0,1,0} queue player 2, with eliminated 1 and
            // aliveCount 2. That case takes the branch below and starts the elimination sequence.
            alives = actAlives;

            // Exactly one survivor makes the first nonzero entry the winner. Zero survivors means
            // everyone died at once, so the native winner is taken out of the queue and marked
            // alive again before the result screen.
            if (eliminated > 0 && aliveCount > 1 && !eliminatedWindowOn)
            {
                EliminatePlayers();
                StartCoroutine(StartKilledPlayersSequence());
            }
            else if (eliminated > 0 && aliveCount == 1)
            {
                EliminatePlayers();
                for (int i = 1; i < alives.Length; ++i)
                {
                    if (alives[i] != 0)
                    {
                        winner = i;
                        break;
                    }
                }
                HandleOnPlayerWonOrDied(winner, false);
            }
            else if (eliminated > 0 && aliveCount == 0)
            {
                winner = WorldStateQuery.GetWinnerPlayerIndex();
                killedPlayers.Remove(winner);
                if (killedPlayersStates.ContainsKey(winner))
                    killedPlayersStates.Remove(winner);

                PlayerInfos.Players[winner].IsAlive = true;
                alives[winner] = 1;
                EliminatePlayers();
                HandleOnPlayerWonOrDied(winner, false);
            }
        }
        else
        {
            alives = WorldStateQuery.GetAlivePlayers();
        }

        return eliminated;
    }

    /// <summary>
    /// Marks each queued player dead once: the IsAlive check skips players already handled. Rank
    /// comes from the current alive snapshot, and the panel shows zero taxis and the eliminated
    /// state.
    /// </summary>
    void EliminatePlayers()
    {
        foreach (int idx in killedPlayers)
        {
            if (PlayerInfos.Players[idx].IsAlive)
            {
                ingameHUD.PlayerPanels.setPlayerTaxies(PlayerInfos.Players[idx].Faction, 0, 0);
                ingameHUD.PlayerPanels.playerEliminated(PlayerInfos.Players[idx].Faction);
                PlayerInfos.Players[idx].IsAlive = false;
                PlayerInfos.Players[idx].Rank = PlayerCommon.GetPosition(alives, idx);
            }
        }
    }

    /// <summary>
    /// Shows one eliminated player at a time from the queue head, waiting CampaignResult.Duration,
    /// plus LootPanel.Duration when a loot panel follows, between players. The head must be removed
    /// before the wait ends, either here, in HandleOnPlayerWonOrDied or in
    /// EliminatedWindowOnResultsClose; otherwise the next pass shows the same player again. The
    /// finally block clears eliminatedWindowOn when the loop ends.
    /// </summary>
    private IEnumerator StartKilledPlayersSequence()
    {
        eliminatedWindowOn = true;
        try
        {
            TurnTimer.IsPaused = true;

            int currentPlayerIdx = WorldState.GetActivePlayerIndex();
            while (killedPlayers.Count > 0)
            {
                int playerId = killedPlayers[0];
                float duration = CampaignResult.Duration;

                Player killedPlayer = PlayerInfos.Players[playerId];
                bool showWindow = true;
                // A loot panel is offered only when the dead player is not the one whose turn it
                // is.
                bool showLootPanel = playerId != currentPlayerIdx;

                // When one player remains, a winner who is the system player, or a local player in
                // a multiplayer game this peer hosts, gets the winner screen.
                // HandleOnPlayerWonOrDied returns false in every path, so the generic eliminated
                // window is then skipped.
                if (aliveCount == 1)
                {
                    PlayerInfos.Players[winner].Rank = PlayerCommon.GetPosition(alives, winner);

                    if (winner == SystemPlayer.PlayerId || (winner > 0 && PlayerInfos.Players[winner].IsLocal
                            && NativeWrapper.CurrentGameType == GameType.Multi && Network.isServer))
                    {
                        showWindow = HandleOnPlayerWonOrDied(winner, showLootPanel);
                    }
                }
                else if (killedPlayer.Id == SystemPlayer.PlayerId
                            || (killedPlayer.IsLocal && NativeWrapper.CurrentGameType == GameType.Multi && Network.isServer))
                {
                    showWindow = HandleOnPlayerWonOrDied(-1, showLootPanel);
                }

                // Without a loot panel the queue head is handled and removed at once; with one,
                // removal waits for the window's close event.
                if (showWindow)
                {
                    string title = killedPlayer.Title;
                    CampaignResult eliminatedWindow = ingameHUD.showResult(false, killedPlayer.Name, title, PlayerCommon.FactionToCampaign(killedPlayer.Faction)).GetComponent<CampaignResult>();
                    IngameSoundManager.Instance.PlayGUI(IngameGUISounds.Lose);
                    if (showLootPanel)
                        eliminatedWindow.OnResultsClose += new CampaignResult.dOnResultsClose(EliminatedWindowOnResultsClose);
                    else
                    {
                        if (killedPlayer.IsLocalPlayer())
                            OnLocalPlayerKilled(killedPlayer);

                        if (killedPlayersStates.ContainsKey(killedPlayers[0]))
                            killedPlayersStates.Remove(killedPlayers[0]);

                        killedPlayers.RemoveAt(0);
                    }
                }
                if (showLootPanel)
                    duration += LootPanel.Duration;

                yield return new WaitForSeconds(duration);
            }
        }
        finally
        {
            eliminatedWindowOn = false;
        }
    }

    /// <summary>
    /// Close handler for the eliminated window, working on the queue head. It prefers the snapshot
    /// taken at elimination over the cached state. Without a winner it plays the loot panel, and in
    /// Custom games it awards UseItWisely when the dead player had credits, taxis and looted tiles
    /// during the system player's turn. With a winner it moves on to the result flow. It then
    /// dequeues the head.
    /// </summary>
    private void EliminatedWindowOnResultsClose()
    {
        PlayerState killedState;
        if (killedPlayersStates.ContainsKey(killedPlayers[0]))
            killedState = killedPlayersStates[killedPlayers[0]];
        else
            killedState = PlayerStates[killedPlayers[0]];

        Player killedPlayer = PlayerInfos.Players[killedPlayers[0]];

        if (killedPlayer.IsLocalPlayer())
            OnLocalPlayerKilled(killedPlayer);

        if (winner <= 0)
        {
            ingameHUD.LootPanel.setInfosAndPLay(killedState.NumCredits, killedState.NumTotalTaxies, killedState.NumActiveTaxies);
            if (NativeWrapper.CurrentGameType == GameType.Custom
                && SystemPlayer.PlayerId == WorldState.GetActivePlayerIndex()
                && killedState.NumCredits > 0
                && killedState.NumTotalTaxies > 0
                && killedState.NumActiveTaxies > 0)
            {
                Achievements.TestAchievement(eAchievementType.UseItWisely, 1);
            }
        }
        else if (winner > 0)
        {
            OnResultScreenClosed();
        }
        if (killedPlayersStates.ContainsKey(killedPlayers[0]))
            killedPlayersStates.Remove(killedPlayers[0]);

        killedPlayers.RemoveAt(0);
    }

    /// <summary>
    /// UpdateAlives runs first, so alives is filled before the loop below reads it. Money is shown
    /// only for players 1 to 4 still alive; only a local current player's cached state is refreshed
    /// from the native side.
    /// </summary>
    public void UpdatePlayersHUD()
    {
        UpdateAlives();
        if (PlayerInfos.IsCurrentPlayerLocal())
            PlayerStates[PlayerInfos.GetCurrentPlayer().Id] = WorldState.GetPlayerStateForCurrentPlayer();
        for (int i = 1; i < 5; ++i)
        {
            if (alives[i] == 0)
                continue;
            ingameHUD.PlayerPanels.setMoney(PlayerInfos.Players[i].Faction, PlayerStates[i].NumCredits);
        }
        endTurnButton.setWarFounds(WorldStateQuery.GetIncome());
    }

    /// <summary>
    /// Outside the campaign it just unpauses the camera. In the campaign the intro text key uses
    /// the map index modulo 6 plus 1, so index 7 gives intro 2. Pirates use the prefix "Pirate"
    /// rather than the enum name. Without selected map info it continues at once.
    /// </summary>
    public void ShowStoryIntroWindow()
    {
        if (NativeWrapper.CurrentGameType != GameType.Campaign)
        {
            cameraControl.IsPaused = false;
            IngameSoundManager.Instance.PlayGUI(IngameGUISounds.Level_Entry);
            return;
        }

        VisibilityManager.Instance.VisibilityMask = VisibilityManager.vCAMPAIGN_WINDOWS;

        if (TileLoader.SelectedMapInfo != null)
        {
            string factionName = SystemPlayer.Faction == Factions.Pirates ? "Pirate" : SystemPlayer.Faction.ToString();
            GameObject window = IngameHUD.showCampaignWindow(
                    PlayerCommon.FactionToCampaign(SystemPlayer.Faction),
                    Localizer.Localize(string.Format("Level_{0}", TileLoader.SelectedMapInfo.Level)),
                    Localizer.Localize(string.Format("Campaign_{0}Intro_{1}", factionName, (TileLoader.SelectedMapInfo.Index % 6) + 1)));

            window.GetComponent<CampaignWindow>().OnContinuePressed += OnStoryIntroContinue;
        }
        else
            OnStoryIntroContinue();
    }

    /// <summary>
    /// Switching the GUI camera's object off and on again, before the camera is unpaused and the
    /// entry sound plays.
    /// </summary>
    private void OnStoryIntroContinue()
    {
        //Dirty hack to work aroud the hud broken touch issue
        GameObject cam = GameObject.Find("_GuiCam");
        if (cam != null)
        {
            cam.active = false;
            cam.active = true;
        }
        cameraControl.IsPaused = false;
        IngameSoundManager.Instance.PlayGUI(IngameGUISounds.Level_Entry);
    }

    /// <summary>
    /// hasWinner stops FinishAI from executing further AI actions. winner holds -1 when there is no
    /// winner, a player index when there is one, and 0 before UpdateAlives first runs.
    /// </summary>
    private bool hasWinner;
    private int aliveCount;
    private int winner;

    /// <summary>
    /// Shows the win or defeat screen. playerIdx is the winning player, or -1 when the system or
    /// local player lost. Tutorial games only dequeue the head. The close handler chosen depends on
    /// mode: a campaign win goes to the outro and then the match result, a campaign loss goes to
    /// the match result, and other modes go to OnResultScreenClosed. It returns false in every
    /// path.
    /// </summary>
    private bool HandleOnPlayerWonOrDied(int playerIdx, bool showLootPanel)
    {
        if (NativeWrapper.CurrentGameType == GameType.Tutorial)
        {
            if (killedPlayersStates.ContainsKey(killedPlayers[0]))
                killedPlayersStates.Remove(killedPlayers[0]);

            killedPlayers.RemoveAt(0);

            return false;
        }

        if (NativeWrapper.CurrentGameType == GameType.Campaign)
            TurnTimer.IsPaused = true;

        // A playerIdx of -1 falls back to the system player, so the defeat screen shows the system
        // player's own name and faction.
        Player winningPlayer = PlayerInfos.Players[(playerIdx != -1) ? playerIdx : SystemPlayer.PlayerId];
        VisibilityManager.Instance.VisibilityMask = VisibilityManager.vINGAME_HUD;
        // Counts as a win when the system player won or another local player won (hot-seat). A
        // loss is never counted as a win.
        bool playerWon = (SystemPlayer.PlayerId == playerIdx || (winningPlayer.IsLocalPlayer() && (playerIdx != -1)));

        //We are in campaign and laser or pirate nuke killed us
        if (NativeWrapper.CurrentGameType == GameType.Campaign && playerIdx != -1 && playerIdx != SystemPlayer.PlayerId)
            winningPlayer = SystemPlayer.GetPlayerInfo();

        if (NativeWrapper.CurrentGameType == GameType.Campaign && playerIdx == SystemPlayer.PlayerId)
            Achievements.TestAchievement(eAchievementType.FearOfFlying, -usedTaxies);

        if (NativeWrapper.CurrentGameType == GameType.Custom && playerIdx == SystemPlayer.PlayerId)
        {
            Achievements.TestAchievement(eAchievementType.DaylightSaving, -runOutOfTime);
            Achievements.TestAchievement(eAchievementType.FinanciallyIndependent, -WorldStateQuery.GetIncome());
        }

        if (NativeWrapper.CurrentGameType == GameType.Multi && playerIdx == SystemPlayer.PlayerId)
            Titles.updateLeaderboardTitles();

        CampaignResult result;
        result = ingameHUD.showResult(playerWon, winningPlayer.Name, winningPlayer.Title, PlayerCommon.FactionToCampaign(winningPlayer.Faction)).GetComponent<CampaignResult>();
        if (playerWon)
        {
            particleManager.PlayVictoryParticle();
            IngameSoundManager.Instance.PlayGUI(IngameGUISounds.Win);
            if (NativeWrapper.CurrentGameType == GameType.Campaign)
                result.OnResultsClose += new CampaignResult.dOnResultsClose(ShowStoryOutroWindow);
            else
                result.OnResultsClose += new CampaignResult.dOnResultsClose(this.OnResultScreenClosed);
        }
        else
        {
            IngameSoundManager.Instance.PlayGUI(IngameGUISounds.Lose);
            if (NativeWrapper.CurrentGameType == GameType.Campaign)
                result.OnResultsClose += new CampaignResult.dOnResultsClose(ShowMatchResult);
            else
                result.OnResultsClose += new CampaignResult.dOnResultsClose(this.OnResultScreenClosed);
        }

        if (NativeWrapper.CurrentGameType == GameType.Multi)
            (new RatingUpdater()).PlayerRatingUpdate();

        // Without a loot panel the queue head is finished here. With one and no winner yet, the
        // loot handler is chained to the result window's close event instead.
        if (!showLootPanel)
        {
            Player killedPlayer = PlayerInfos.Players[killedPlayers[0]];
            if (killedPlayer.IsLocalPlayer())
                OnLocalPlayerKilled(killedPlayer);

            if (killedPlayersStates.ContainsKey(killedPlayers[0]))
                killedPlayersStates.Remove(killedPlayers[0]);

            killedPlayers.RemoveAt(0);
        }
        else if (winner <= 0)
        {
            result.OnResultsClose += new CampaignResult.dOnResultsClose(EliminatedWindowOnResultsClose);
        }
        return false;
    }

    /// <summary>
    /// Campaign win path: shows the outro text for the same map number as the intro (index modulo 6
    /// plus 1) and then the match result.
    /// </summary>
    private void ShowStoryOutroWindow()
    {
        VisibilityManager.Instance.VisibilityMask = VisibilityManager.vCAMPAIGN_WINDOWS;
        string factionName = SystemPlayer.Faction == Factions.Pirates ? "Pirate" : SystemPlayer.Faction.ToString();
        CampaignWindow window = ingameHUD.showCampaignEndWindow(
                PlayerCommon.FactionToCampaign(SystemPlayer.Faction),
                Localizer.Localize(string.Format("Level_{0}", TileLoader.SelectedMapInfo.Level)),
                Localizer.Localize(string.Format("Campaign_{0}Outro_{1}",
                        factionName, (TileLoader.SelectedMapInfo.Index % 6) + 1))).GetComponent<CampaignWindow>();

        window.OnContinuePressed += ShowMatchResult;
    }

    /// <summary>
    /// Awards points from the final position. The map keeps its best score, and the total grows
    /// only by the improvement. For example, a last score of 2 and a new one of 5 stores 5 and adds
    /// 3; a new score of 1 changes nothing. The window shows both scores out of 6 and the total,
    /// and closing it leads to OnResultScreenClosed.
    /// </summary>
    private void ShowMatchResult()
    {
        VisibilityManager.Instance.VisibilityMask = VisibilityManager.vCAMPAIGN_WINDOWS;
        int lastEmoPoint = SystemPlayer.GetEmoPointsForMap(TileLoader.SelectedMapInfo.Id);
        int position = PlayerCommon.GetPosition(WorldStateQuery.GetAlivePlayers(), SystemPlayer.PlayerId);
        int newEmoPoint = PlayerCommon.CalculateEmoReward(position, TileLoader.SelectedMapInfo.FactionAssignments.Count);
        if (newEmoPoint > lastEmoPoint)
        {
            SystemPlayer.SetEmoPointsForMap(TileLoader.SelectedMapInfo.Id, newEmoPoint);
            SystemPlayer.SetEmoPoints(SystemPlayer.GetEmoPoints() + (newEmoPoint - lastEmoPoint));
        }
        CampaignWindow window = ingameHUD.showCampaignResultsTriumphantWindow(
                        PlayerCommon.FactionToCampaign(SystemPlayer.Faction),
                        String.Format("{0}/6", lastEmoPoint),
                        String.Format("{0}/6", newEmoPoint), SystemPlayer.GetEmoPoints().ToString()).GetComponent<CampaignWindow>();

        window.OnContinuePressed += this.OnResultScreenClosed;

        // A native Java hook is called for one specific campaign level. Every campaign result also
        // records a page view with the faction, map number and position.
        if (NativeWrapper.CurrentGameType == GameType.Campaign
            && TileLoader.SelectedMapInfo.Level == "2p_27")
        {
            PlayerCommon.CallJavaFunction("TapJoyAction");
        }

        if (NativeWrapper.CurrentGameType == GameType.Campaign)
        {
            PlayerCommon.TrackPageView(string.Format("/Campaign/{0}/{1}. map/{2}",
                                        SystemPlayer.Faction,
                                        (TileLoader.SelectedMapInfo.Index % 6) + 1,
                                        string.Format("{0}. pos", position)));
        }
    }

    /// <summary>
    /// Acts only when the eliminated player is the active one. In Multi and Custom games with no
    /// winner it ends that turn, so play passes on.
    /// </summary>
    private void OnLocalPlayerKilled(Player killedPlayer)
    {
        if (killedPlayer.Id != WorldState.GetActivePlayerIndex())
            return;

        bool isMulti = NativeWrapper.CurrentGameType == GameType.Multi || NativeWrapper.CurrentGameType == GameType.Custom;

        if (isMulti && winner < 0)
            ExecuteAction(Action.CreateActionEndTurn());
    }

    /// <summary>
    /// In Multi and Custom games the results list opens only after the local game is over. It stays
    /// closed while more than one local player is alive, and while the system player is alive with
    /// no winner. It also stays closed while the system player is dead, another local player lives
    /// and there is no winner. With no winner the list offers spectating; with a winner in Custom
    /// games it offers playing again.
    /// </summary>
    private void OnResultScreenClosed()
    {
        bool isMulti = NativeWrapper.CurrentGameType == GameType.Multi || NativeWrapper.CurrentGameType == GameType.Custom;

        if (isMulti)
        {
            int aliveLocal = PlayerInfos.GetAliveLocalPlayerCount();
            Player currPlayer = SystemPlayer.GetPlayerInfo();

            Debug.Log(string.Format("OnResultScreenClosed - aliveLocalPlayers: {0} systemPlayer: {1} alive: {2}, winner: {3}", aliveLocal, currPlayer.Id, currPlayer.IsAlive, winner));

            if (aliveLocal >= 1 && !currPlayer.IsAlive && winner < 0)
                return;

            if (aliveLocal > 1 || (currPlayer.IsAlive && winner < 0))
                return;

            var multiResults = IngameHUD.createMultiResults();
            multiResults.setDataAndShow(GetPlayersSortedByGameOverRank());
            multiResults.OnSetup += delegate(MultiResults sender)
            {
                if (winner == -1)
                {
                    sender.setToSpectate();
                }
                else if (NativeWrapper.CurrentGameType == GameType.Custom)
                {
                    sender.setToPlayAgain();
                }
            };
        }
        else
        {
            // In this branch the game type is neither Multi nor Custom, so the scene loaded is
            // CampaignScreen.
            string sceneToLoadName = isMulti || NativeWrapper.CurrentGameType == GameType.Custom ? "MainMenu" : "CampaignScreen";
            Application.LoadLevel(sceneToLoadName);
        }
    }

    /// <summary>
    /// Lists every played player. The list is sorted with Player's own comparison only when a
    /// winner exists; otherwise it keeps the order of PlayerInfos.Players.
    /// </summary>
    private List<MultiResults.sResult> GetPlayersSortedByGameOverRank()
    {
        List<Player> players = new List<Player>(Array.FindAll(PlayerInfos.Players, p => p != null && p.IsPlayed));
        if (winner != -1)
            players.Sort();

        List<MultiResults.sResult> ranks = new List<MultiResults.sResult>();

        foreach (Player player in players)
        {
            if (player != null && player.IsPlayed)
            {
                ranks.Add(new MultiResults.sResult(player.Rank, player.Name, player.Title, player.Faction));
            }
        }

        return ranks;
    }

    /// <summary>
    /// Refreshes only the active player's cached state and money panel after an action. It takes
    /// the alive snapshot once if none exists yet.
    /// </summary>
    public void UpdateActivePlayersHUD()
    {
        if (!hudInited)
            return;

        if (alives == null)
            alives = WorldStateQuery.GetAlivePlayers();

        int currentPlayerIdx = WorldState.GetActivePlayerIndex();
        PlayerStates[currentPlayerIdx] = WorldState.GetPlayerStateForCurrentPlayer();
        ingameHUD.PlayerPanels.setMoney(PlayerInfos.Players[currentPlayerIdx].Faction, PlayerStates[currentPlayerIdx].NumCredits);
    }

    public void UpdateWalkerLabel(Tile tile)
    {
        UpdateWalkerLabel(tile, false);
    }

    public void UpdateWalkerLabel(Tile tile, bool pulse)
    {
        UpdateWalkerLabel(tile, PlayerInfos.GetNextAliveLocalPlayer(), pulse);
    }

    /// <summary>
    /// The colour prefix is added when the tile does not belong to the given player or no player is
    /// given. The text is "active / total" when some walkers can still act, for example "3 / 7",
    /// and just "7" otherwise. The flag tile.walkers == 16 marks a full tile. With no walkers the
    /// label is cleared.
    /// </summary>
    public void UpdateWalkerLabel(Tile tile, Player player, bool pulse)
    {
        if (!hudInited)
            return;

        bool ownTile = player != null && tile.FactionIndex == factionAssignments[player.Id];
        string strColor = ownTile ? string.Empty : Color.red.ToString();

        if (tile.walkers > 0)
        {
            ingameHUD.labelModule.setWalkerInfo(tile.TileIndex, strColor + ((tile.activeWalkers > 0 ? (tile.activeWalkers + " / ") : string.Empty) + tile.walkers), pulse, tile.walkers == 16, !ownTile);
        }
        else
        {
            IngameHUD.labelModule.setWalkerInfo(tile.TileIndex, string.Empty, false, false);
        }
    }

    public void UpdateShellModule(Tile tile)
    {
        UpdateShellModule(tile, PlayerInfos.GetNextAliveLocalPlayer());
    }

    /// <summary>
    /// Same format as the walker label, using shells. The label is cleared when the tile holds no
    /// shells.
    /// </summary>
    public void UpdateShellModule(Tile tile, Player player)
    {
        if (!hudInited)
            return;

        bool ownTile = player != null && tile.FactionIndex == factionAssignments[player.Id];
        string strColor = ownTile ? string.Empty : Color.red.ToString();

        if (tile.shells > 0)
        {
            IngameHUD.labelModule.setShellInfo(tile.TileIndex, strColor + ((tile.activeShells > 0 ? (tile.activeShells + " / ") : string.Empty) + tile.shells), true);
        }
        else
        {
            IngameHUD.labelModule.setShellInfo(tile.TileIndex, string.Empty, true);
        }
    }

    private void ClearIcon(Tile tile)
    {
        if (!hudInited || tile == null)
            return;

        IngameHUD.iconPanels.remIcon(tile.TileIndex);
    }

    private void ClearIcons()
    {
        if (!hudInited)
            return;

        IngameHUD.iconPanels.removeIcons();
    }

    /// <summary>
    /// Only tiles of the system player's faction get an icon: a move highlight when walkers can
    /// act, otherwise the plain highlight.
    /// </summary>
    private void updateTileIcon(Tile tile)
    {
        if (tile.FactionIndex == factionAssignments[SystemPlayer.PlayerId])
        {
            if (tile.activeWalkers > 0)
                ingameHUD.iconPanels.addIcon(eIcons.move_walker_highlight, tile.position, tile.TileIndex);
            else
                ingameHUD.iconPanels.addIcon(eIcons.enemy_highlight, tile.position, tile.TileIndex);
        }
    }

    private void ShowBuildBarrack(Tile tile, bool available)
    {
        IngameHUD.iconPanels.addIcon((available ? eIcons.build_armory_highlight : eIcons.build_armory_highlight_red), tile.position, tile.TileIndex, available);
    }

    private void ShowBuildAmmo(Tile tile, bool available)
    {
        IngameHUD.iconPanels.addIcon((available ? eIcons.build_ammo_highlight : eIcons.build_ammo_highlight_red), tile.position, tile.TileIndex, available);
    }

    private void ShowBuildWalker(Tile tile, bool available)
    {
        IngameHUD.iconPanels.addIcon((available ? eIcons.build_walker_highlight : eIcons.build_walker_highlight_red), tile.position, tile.TileIndex, available);
    }

    /// <summary>
    /// Clears all icons first, marks the tile and then every tile in the native cannon range that
    /// still exists. available selects the normal or the red icon set.
    /// </summary>
    private void ShowCannonRange(Tile tile, bool available)
    {
        IngameHUD.iconPanels.removeIcons();
        IngameHUD.iconPanels.addIcon((available ? eIcons.build_cannon_highlight : eIcons.build_cannon_highlight_red), tile.position, tile.TileIndex, available);

        ResultSet resultSet = WorldStateQuery.GetTilesInCannonRange(tile.TileIndex);
        foreach (int neighbour in resultSet.Results)
        {
            Tile neighbourTile;
            if (map.TryGetValue(neighbour, out neighbourTile))
            {
                IngameHUD.iconPanels.addIcon((available ? eIcons.build_cannon_range : eIcons.build_cannon_range_red), neighbourTile.position, neighbourTile.TileIndex);
            }
        }
    }

    /// <summary>
    /// Marks every live tile outside the cannon's range with the red out-of-range icon. No red
    /// marks are added when the range query is empty.
    /// </summary>
    private void ShowSelectedCannonRange(Tile tile)
    {
        IngameHUD.iconPanels.removeIcons();

        ResultSet resultSet = WorldStateQuery.GetTilesInCannonRange(tile.TileIndex);
        if (resultSet.Size > 0)
        {
            var list = new List<int>(resultSet.Results);
            foreach (Tile otherTile in map.Values)
            {
                if (!list.Contains(otherTile.TileIndex))
                    IngameHUD.iconPanels.addIcon(eIcons.out_of_range_red, otherTile.position, otherTile.TileIndex);
            }
        }
        IngameHUD.iconPanels.addIcon(eIcons.build_cannon_highlight, tile.position, tile.TileIndex);
    }

    /// <summary>
    /// Marks the tile and each live tile at hex distance 1, the tiles a harvester on this tile
    /// would drop.
    /// </summary>
    private void ShowHarvesterRange(Tile tile, bool available)
    {
        IngameHUD.iconPanels.addIcon(available ? eIcons.build_harvester_highlight : eIcons.build_harvester_highlight_red, tile.position, tile.TileIndex, available);
        List<Tile> neighbours = GetConnectedTiles(tile.TileIndex);
        foreach (Tile neighbour in neighbours)
        {
            IngameHUD.iconPanels.addIcon(available ? eIcons.build_harvester_range : eIcons.build_harvester_range_red, neighbour.position, neighbour.TileIndex);
        }
    }

    /// <summary>
    /// Marks the tiles that Chain predicts would collapse along with this tile.
    /// </summary>
    private void ShowChain(Tile tile)
    {
        List<Tile> results = Chain(tile);
        foreach (Tile neighbour in results)
        {
            IngameHUD.iconPanels.addIcon(eIcons.self_destruct_damage, neighbour.position, neighbour.TileIndex);
        }
    }

    /// <summary>
    /// The in-range set is the tiles reachable on foot plus the direct neighbours. Every other live
    /// tile gets the red out-of-range icon.
    /// </summary>
    private void ShowWalkerRange(Tile tile)
    {
        IngameHUD.iconPanels.removeIcons();

        ResultSet set = WorldTopoQuery.GetQueryResult(QueryTypePerTile.TilesReachableOnFoot, tile.TileIndex);
        var list = new List<int>(set.Results);
        list.AddRange(GetConnectedTileIndexes(tile.TileIndex));

        foreach (Tile otherTile in map.Values)
        {
            if (!list.Contains(otherTile.TileIndex))
                IngameHUD.iconPanels.addIcon(eIcons.out_of_range_red, otherTile.position, otherTile.TileIndex);
        }
        IngameHUD.iconPanels.addIcon(eIcons.move_walker_source, tile.position, tile.TileIndex);
    }

    private void ShowActiveWalker(Tile tile)
    {
        if (hudInited)
        {
            IngameHUD.iconPanels.addIcon(eIcons.move_walker_usable, tile.position, tile.TileIndex);
        }
    }

    private void ShowWalkerTarget(Tile tile, bool ownTile)
    {
        IngameHUD.iconPanels.addIcon(eIcons.move_walker_goal, tile.position, tile.TileIndex, true);
    }

    /// <summary>
    /// The next five methods mark candidate tiles for the chosen PC action. They use this class's
    /// own tile scans filtered by the player's faction and do nothing before the HUD is ready.
    /// </summary>
    private void ShowActiveHarvesters(int playerIndex)
    {
        if (!hudInited)
            return;

        List<Tile> results = GetQueryResultConstructableTypeActiveHarvesters(factionAssignments[playerIndex]);

        foreach (Tile result in results)
        {
            IngameHUD.iconPanels.addIcon(eIcons.self_destruct_usable, result.position, result.TileIndex);
        }
    }

    private void ShowActiveBarracks(int playerIndex)
    {
        if (!hudInited)
            return;

        List<Tile> results = GetQueryResultConstructableTypeUsableBarracks(factionAssignments[playerIndex]);

        foreach (Tile result in results)
        {
            IngameHUD.iconPanels.addIcon(eIcons.build_walker_usable, result.position, result.TileIndex);
        }
    }

    private void ShowActiveCannons(int playerIndex)
    {
        if (!hudInited)
            return;

        List<Tile> results = GetQueryResultConstructableTypeActiveCannons(factionAssignments[playerIndex]);

        foreach (Tile result in results)
        {
            IngameHUD.iconPanels.addIcon(eIcons.build_ammo_usable, result.position, result.TileIndex);
        }
    }

    private void ShowUsableCannons(int playerIndex)
    {
        if (!hudInited)
            return;

        List<Tile> results = GetQueryResultConstructableTypeActiveShells(factionAssignments[playerIndex]);

        foreach (Tile result in results)
        {
            IngameHUD.iconPanels.addIcon(eIcons.build_ammo_usable, result.position, result.TileIndex);
        }
    }

    public void ShowActiveWalkers(int playerIndex)
    {
        if (!hudInited)
            return;

        List<Tile> results = GetQueryResultConstructableTypeActiveWalkers(factionAssignments[playerIndex]);

        foreach (Tile result in results)
        {
            IngameHUD.iconPanels.addIcon(eIcons.move_walker_usable, result.position, result.TileIndex);
        }
    }

    public void HideArrow()
    {
        if (currentTaxiArrow != null)
            Destroy(currentTaxiArrow.gameObject);
        currentTaxiArrow = null;
    }

    /// <summary>
    /// Places the shared arrow 10 units above the source, stretches it along z by the distance
    /// divided by 27.5 and turns it toward a point 10 units above the target. A distance of 55
    /// gives a z scale of 2.
    /// </summary>
    public void SetupArrow(Tile sourceTile, Tile targetTile)
    {
        float distance = Vector3.Distance(sourceTile.position, targetTile.position) / 27.5f;

        if (currentTaxiArrow == null)
            currentTaxiArrow = Instantiate(taxiArrow) as Transform;
        currentTaxiArrow.position = sourceTile.position + (Vector3.up * 10);
        currentTaxiArrow.localScale = new Vector3(1, 1, distance);
        currentTaxiArrow.LookAt(targetTile.position + (Vector3.up * 10), Vector3.up);
    }

    /// <summary>
    /// Called after the native side finishes an end turn. It updates eliminations, resynchronises
    /// each tile index from 0 to 120 (missing indexes are skipped) and refreshes states for players
    /// 0 to 4. Without a HUD it stops there. Otherwise it starts the AI for a non-local player, or
    /// enables the action menus for a local one, reopens the end-turn gate and moves the camera to
    /// the new player's tile cluster.
    /// </summary>
    public void OnEndTurnExecuted()
    {
        UpdateAlives();
        Player nextLocalPlayer = PlayerInfos.GetNextAliveLocalPlayer();

        for (int i = 0; i < 121; ++i)
        {
            UpdateTile(i, nextLocalPlayer);
        }

        for (int i = 0; i < 5; ++i)
        {
            PlayerStates[i] = WorldState.GetPlayerState(i);
        }

        if (!hudInited)
            return;

        UpdatePlayersHUD();
        endTurnButton.setWarFounds(WorldStateQuery.GetIncome());

        int activePlayerIdx = WorldState.GetActivePlayerIndex();
        Player activePlayer = PlayerInfos.Players[activePlayerIdx];
        Debug.Log(string.Format("OnEndTurnExecuted - activePlayerIdx: {0} player - id: {1} name: {2}", activePlayerIdx, activePlayer.Id, activePlayer.Name));

        if (activePlayer.IsLocalPlayer() == false)
        {
            // Outside multiplayer every non-local player is run by the AI here. In multiplayer
            // only an AI player is, and only on the server or on a peer with no connections, so a
            // single peer computes its moves.
            if (NativeWrapper.CurrentGameType != GameType.Multi || (NativeWrapper.CurrentGameType == GameType.Multi && (Network.isServer || Network.connections.Length == 0) && activePlayer.IsAi))
                StartCoroutine(CalculateAI());

            buyTaxiButton.setBuyTaxiButtonState(false);
            buyTaxiButton.setCannonRangeState(false);
            endTurnButton.setEndTurnButtonState(false);
        }
        else
        {
            buyTaxiButton.setBuySide(activePlayer.Faction);
            buyTaxiButton.setBuyTaxiButtonState(CanBuyTaxi());
            endTurnButton.setEndTurnButtonState(true);
            buyTaxiButton.setCannonRangeState(true);
            ActualAction = defaultAction;
            if (HudMode != eHudMode.touch)
            {
                IngameHUD.ActionPc.setSide(activePlayer.Faction);
                SetupActionPcButtons();
                IngameHUD.ActionPc.setVisibility(true);
                if (NativeWrapper.CurrentGameType == GameType.Tutorial)
                    TutorialManager.CurrentDetector.Manager.tutModule.setVisibility(true);
            }
            else
            {
                IngameHUD.ActionInfo.setVisibility(true);
            }
        }
        endTurnEnabled = true;

        // The camera moves only when the player still owns tiles.
        Tile nextPlayerTile = GetPlayerTile(WorldState.GetActivePlayerIndex());
        if (nextPlayerTile != null)
            cameraControl.MoveToTile(nextPlayerTile.position);
    }

    /// <summary>
    /// Executes the computed AI actions in order, each followed by a Wait action of 150. It stops
    /// early once a winner is known or an EndTurn has been executed; an EndTurn that is not the
    /// last action is logged as an error. The thinking animation then stops and pausing is allowed
    /// again.
    /// </summary>
    private void FinishAI(int actionCount)
    {
        for (int i = 0; i < actionCount && !hasWinner; ++i)
        {
            Action action = NativeWrapper.GetNextAction(i);
            ExecuteAction(action);
            ExecuteAction(new Action(ActionTypes.Wait, 150));

            if (action.ActionType == ActionTypes.EndTurn)
            {
                if (i < actionCount - 1)
                {
                    Debug.LogError("AI action after EndTurn!");
                }
                break;
            }
        }

        IngameHUD.PlayerPanels.setAiThinkAnim(false);
        IngameHUD.Pause.GetComponent<Pause>().setPauseState(true);
    }

    /// <summary>
    /// Polls once per frame until the AI calculation reports ready, then plays the actions on the
    /// main thread.
    /// </summary>
    private IEnumerator Checker()
    {
        while (!AIThread.IsReady)
            yield return 0;

        FinishAI(AIThread.ActionCount);
    }

    /// <summary>
    /// Pausing is allowed unless an AI calculation is currently running.
    /// </summary>
    public bool IsPausable()
    {
        return AIThread == null || !AIThread.IsWorking;
    }

    private CalculateAIThread AIThread;

    /// <summary>
    /// Shows the thinking animation and blocks pausing, then waits one frame before starting the
    /// calculation. The same calculator object is reused for later turns.
    /// </summary>
    private IEnumerator CalculateAI()
    {
        IngameHUD.PlayerPanels.setAiThinkAnim(true);
        IngameHUD.Pause.GetComponent<Pause>().setPauseState(false);

        yield return 0;
        if (AIThread == null)
            AIThread = new CalculateAIThread();

        AIThread.Start();
        StartCoroutine(Checker());
    }

    /// <summary>
    /// Plays the buy sound only when prevPlayerIdx is 0 and actPlayerIdx is not, and the acting
    /// player is the system player or a local human.
    /// </summary>
    void OnAfterActionExecuted(Action action, int prevPlayerIdx, int actPlayerIdx, bool actionResult)
    {
        if (actPlayerIdx == 0 || prevPlayerIdx != 0)
            return;

        var actPlayer = PlayerInfos.Players[actPlayerIdx];
        if (actPlayer.Id == SystemPlayer.PlayerId || (actPlayer.IsLocalPlayer() && !actPlayer.IsAi))
            IngameSoundManager.Instance.PlayGUI(IngameGUISounds.BuildMenu_Buy_Unit);
    }

    /// <summary>
    /// Restores normal time scale, drops the visibility manager and hudInited, and unsubscribes
    /// from the camera, HUD and native events. In multiplayer it announces the host's removal when
    /// this peer is the server and then disconnects. Finally it loads the preload scene additively
    /// and shows the token counter again.
    /// </summary>
    void OnDisable()
    {
        Time.timeScale = 1;
        VisibilityManager.Instance.removeInstance();
        hudInited = false;
        cameraMoveControl.OnClickedOnObject -= OnClickedOnObject;
        if (buyTaxiButton)
            buyTaxiButton.OnBuyTaxi -= OnBuyTaxi;
        if (endTurnButton)
            endTurnButton.OnEndTurn -= OnEndTurn;
        if (endTurnButton)
            endTurnButton.OnSpeedUp -= OnSpeedUp;

        NativeWrapper.OnEndTurnExecuted -= OnEndTurnExecuted;
        NativeWrapper.OnAfterActionExecuted -= OnAfterActionExecuted;
        NativeWrapper.OnPlayerWon -= OnPlayerWonOrDied;

        if (OriginalGameType == GameType.Multi)
        {
            if (Network.isServer)
                RemoveMe();

            // This peer leaves: its own disconnect must not start the resync below.
            leaving = true;
            Network.Disconnect();
        }

        Application.LoadLevelAdditiveAsync("PreloadScene");
        PlayerCommon.DisplayTokenCounter();
    }

    /// <summary>
    /// hasWinner is set for any playerIdx other than -1. Only then is UpdateAlives run to start the
    /// result flow.
    /// </summary>
    private void OnPlayerWonOrDied(Action lastAction, int playerIdx)
    {
        hasWinner = playerIdx != -1;
        Debug.Log("OnPlayerWon - playerIdx: " + playerIdx + " hasWinner: " + hasWinner);

        if (playerIdx != -1)
            UpdateAlives();
    }

    /// <summary>
    /// Builds the board. Player i + 1 gets the faction of map slot i (Freemen uses the KANGAROO
    /// index) and player 0 is neutral. The mesh arrays are sized for VisibleTileCount tiles, each
    /// present grid cell with at least one layer is added with the next mesh slot, and the finished
    /// mesh is assigned. Duplicate factions in the map's list would make Add throw.
    /// </summary>
    public void CreateMap(LevelInfo levelInfo, BaseMapInfo mapInfo)
    {
        currentMapInfo = mapInfo;

        int numTiles = levelInfo.VisibleTileCount;

        map = new Dictionary<int, Tile>();
        Debug.Log("CreateMap - theme: " + currentMapInfo.VisualTheme);

        factionAssignments.Clear();
        factionAssignments.Add(0, Map.FACTION_NEUTRAL);

        for (int i = 0; i < mapInfo.FactionAssignments.Count; i++)
        {
            switch (mapInfo.FactionAssignments[i])
            {
                case Factions.Cartel:
                    factionAssignments.Add(i + 1, FACTION_CARTEL);
                    break;

                case Factions.Empire:
                    factionAssignments.Add(i + 1, FACTION_EMPIRE);
                    break;

                case Factions.Freemen:
                    factionAssignments.Add(i + 1, FACTION_KANGAROO);
                    break;

                case Factions.Pirates:
                    factionAssignments.Add(i + 1, FACTION_PIRATES);
                    break;
            }
        }

        // Center of the full grid, added to every tile position so the board is centered on the
        // map's origin.
        mapCenter = new Vector3((float)(LevelInfo.MaxColumns * levelInfo.TileDistance) / 2F, 0F, (float)(LevelInfo.MaxRows * levelInfo.TileDistance) / 2F);

        mapMesh = new Mesh();

        // Every tile uses the same template sizes, so tile n's vertices start at n times the
        // template vertex count.
        vertices = new Vector3[numTiles * tileVertices[TILE_NORMAL].Length];
        normals = new Vector3[numTiles * tileNormals[TILE_NORMAL].Length];
        triangles = new int[numTiles * tileTriangles[TILE_NORMAL].Length];
        uvs = new Vector2[numTiles * tileVertices[TILE_NORMAL].Length];

        // meshIndex counts only the tiles actually placed, and must stay below VisibleTileCount or
        // the array writes in AddTile overflow.
        int meshIndex = 0;
        for (int r = 0; r < levelInfo.Rows; ++r)
            for (int c = 0; c < levelInfo.Columns; ++c)
            {
                TileProperty tileProperty = levelInfo.TileProperties[r, c];
                if (tileProperty != null && tileProperty.Layers > 0)
                {
                    AddTile(tileProperty, meshIndex++, factionAssignments[tileProperty.Faction]);
                }
            }

        // Broken tile prefabs use the theme's second material; the board uses the first. Material
        // slots are theme * 2 and theme * 2 + 1.
        for (int i = 0; i < 5; ++i)
        {
            Renderer[] rend = BrokenTiles[i].gameObject.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in rend)
            {
                r.material = tileMaterials[((int)currentMapInfo.VisualTheme * 2) + 1];
            }
        }

        UpdateMap();

        // Material slots belonging to other themes are set to null. With theme 1, only slots 2 and
        // 3 are kept.
        int matIndex = ((int)currentMapInfo.VisualTheme * 2);
        for (int i = 0; i < tileMaterials.Length; i++)
        {
            if (i != matIndex && i != (matIndex + 1))
                tileMaterials[i] = null;
        }

        NativeWrapper.OnEndTurnExecuted += OnEndTurnExecuted;
        NativeWrapper.OnAfterActionExecuted += OnAfterActionExecuted;

        Achievements.InitIngameAchievements();
    }

    /// <summary>
    /// Places one tile: computes its position, writes its rotated template into the combined mesh
    /// arrays, and creates its collider object, Tile component, buildings, walkers and (on neutral
    /// tiles) vegetation. The tile is stored in map under its TileIndex, and a duplicate index
    /// makes Dictionary.Add throw.
    /// </summary>
    public Transform AddTile(TileProperty tileProperty, int meshIndex, int factionIndex)
    {
        // Grid coordinates are negated and scaled by 0.9424 in x and 1.00522 in z. The height is
        // layers times SizeY, so 3 layers at SizeY 6 give y = 18.
        Vector3 vTilePos = new Vector3(
            -tileProperty.Position.x * 0.9424F,
            tileProperty.Layers * SizeY,
             -tileProperty.Position.z * 1.00522F) + mapCenter;

        // The else-if means a single position updates at most one bound per axis.
        if (vTilePos.x < BoundsMinX)
            BoundsMinX = vTilePos.x;
        else if (vTilePos.x > BoundsMaxX)
            BoundsMaxX = vTilePos.x;

        if (vTilePos.z < BoundsMinZ)
            BoundsMinZ = vTilePos.z;
        else if (vTilePos.z > BoundsMaxZ)
            BoundsMaxZ = vTilePos.z;

        // A random rotation in 60-degree steps, 0 to 5. Tile.RotationCount keeps the step so
        // collapse animations can be turned back to the tile's frame.
        int rotationIndex = Random.Range(0, 6);

        float yRotation = rotationIndex * 60;
        Quaternion rotation = Quaternion.AngleAxis(yRotation, Vector3.up);

        // Tiles with one layer or fewer show the cracked half of the texture.
        int tileIndex = tileProperty.Layers <= 1 ? Map.TILE_CRACKED : Map.TILE_NORMAL;

        // Example: with a 24-vertex template, mesh slot 2 writes vertices 48 to 71. The triangle
        // indexes below are offset by the same 48.
        for (int v = 0; v < tileVertices[TILE_NORMAL].Length; ++v)
        {
            vertices[meshIndex * tileVertices[TILE_NORMAL].Length + v] = rotation * tileVertices[TILE_NORMAL][v] + vTilePos;
            normals[meshIndex * tileNormals[TILE_NORMAL].Length + v] = rotation * tileNormals[TILE_NORMAL][v];
            uvs[meshIndex * tileVertices[TILE_NORMAL].Length + v] = tileUVs[tileIndex][factionIndex, v];
        }

        for (int t = 0; t < tileTriangles[TILE_NORMAL].Length; ++t)
            triangles[meshIndex * tileTriangles[TILE_NORMAL].Length + t] = meshIndex * tileVertices[TILE_NORMAL].Length + tileTriangles[TILE_NORMAL][t];

        // The whole arrays are uploaded for every tile, so the mesh is always complete up to the
        // last tile added.
        mapMesh.vertices = vertices;
        mapMesh.normals = normals;
        mapMesh.triangles = triangles;
        mapMesh.uv = uvs;

        // Each tile gets its own object with a shared collider mesh; clicks and hovers resolve to
        // its Tile component.
        GameObject obj = Instantiate(tileObjects[0]) as GameObject;
        obj.transform.parent = transform;
        obj.transform.localPosition = vTilePos;

        MeshCollider mc = obj.gameObject.AddComponent("MeshCollider") as MeshCollider;
        mc.sharedMesh = tileColliderMesh;

        Tile tile = obj.gameObject.AddComponent("Tile") as Tile;
        tile.rotation = rotation;
        tile.position = vTilePos;
        tile.init(tileProperty, meshIndex);
        tile.FactionIndex = factionIndex;
        tile.RotationCount = rotationIndex;

        obj.name = "Tile " + tile.TileIndex + " (" + tile.Row + ":" + tile.Column + ")";

        // A tile with both barracks and cannons gets the combined building. All buildings created
        // here start active.
        if (tileProperty.TotalBaracks > 0 && tileProperty.TotalCannons > 0)
            AddCannonBarrack(tile, true, true);
        else if (tileProperty.TotalBaracks > 0)
            AddBarrack(tile, true);
        else if (tileProperty.TotalCannons > 0)
            AddCannon(tile, true);

        if (tileProperty.TotalHarvesters > 0)
            AddHarvester(tile, true);

        if (tileProperty.TotalSoldiers > 0)
            AddWalkers(tile, tileProperty.TotalSoldiers, true);

        if (factionIndex == 0)
            AddVegetation(tile, currentMapInfo.VisualTheme);

        map.Add(tileProperty.TileIndex, tile);
        return obj.transform;
    }

    /// <summary>
    /// This will give you the tile index of the specified neighbour
    /// </summary>
    public int GetNeighbourTileIndex(int tileIdx, Neighbour neighbour)
    {
        // Tile indexes run along columns: N and S are -1 and +1, and a step of rowLength moves to
        // the next or previous row. Even rows shift the diagonals by one. Example in a tutorial
        // (rowLength 10): tile 23 is in row 2, which is even, so NE = 32, SE = 33, SW = 13 and NW
        // = 12. There are no bounds checks; callers filter results with HasNeighbourTile.
        bool tutorial = TileLoader.SelectedMapInfo is TutorialMapInfo;
        int rowLength = (tutorial) ? 10 : LevelInfo.MaxColumns;
        int intRow = tileIdx / rowLength;
        int alternate = intRow % 2 == 0 ? 1 : 0;

        switch (neighbour)
        {
            case Neighbour.N:
                return tileIdx - 1;

            case Neighbour.NE:
                return tileIdx + rowLength - alternate;

            case Neighbour.SE:
                return tileIdx + rowLength + 1 - alternate;

            case Neighbour.S:
                return tileIdx + 1;

            case Neighbour.SW:
                return tileIdx - rowLength + 1 - alternate;

            case Neighbour.NW:
                return tileIdx - rowLength - alternate;

            default:
                return -1;
        }
    }

    /// <summary>
    /// True only when the index is still a live tile and appears in the given connected-tiles
    /// result.
    /// </summary>
    public bool HasNeighbourTile(ResultSet neighbours, int tileIdx)
    {
        if (!map.ContainsKey(tileIdx))
            return false;

        foreach (int tIdx in neighbours.Results)
        {
            if (tIdx == tileIdx)
                return true;
        }

        return false;
    }

    /// <summary>
    /// This function returns a list with an array of the tiles neighbour tiles
    /// </summary>
    public List<Tile> GetCollapseTileIdentifiersForCorner(Tile tile, TileCorner corner)
    {
        // For one corner, collects up to three tiles around it: the tile's two neighbours touching
        // that corner, plus the tile across the corner. The tile across is reached through the
        // first neighbour if it exists, otherwise through the second. Only live tiles that the
        // native side reports as connected are included. The corner pairs are NE (N, NE), E (NE,
        // SE), SE (S, SE), SW (S, SW), W (NW, SW) and NW (N, NW).
        List<Tile> result = new List<Tile>();
        ResultSet set = WorldStateQuery.GetConnectedTiles(tile.TileIndex);

        switch (corner)
        {
            case TileCorner.NE:
                {
                    int neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.N);
                    if (HasNeighbourTile(set, neighbourIdx))
                    {
                        result.Add(map[neighbourIdx]);
                    }
                    neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.NE);
                    if (HasNeighbourTile(set, neighbourIdx))
                    {
                        result.Add(map[neighbourIdx]);
                    }

                    neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.N);
                    if (HasNeighbourTile(set, neighbourIdx))
                    {
                        Tile nTile = map[neighbourIdx];
                        ResultSet nSet = WorldStateQuery.GetConnectedTiles(nTile.TileIndex);
                        neighbourIdx = GetNeighbourTileIndex(nTile.TileIndex, Neighbour.NE);
                        if (HasNeighbourTile(nSet, neighbourIdx))
                        {
                            result.Add(map[neighbourIdx]);
                        }
                    }
                    else
                    {
                        neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.NE);
                        if (HasNeighbourTile(set, neighbourIdx))
                        {
                            Tile nTile = map[neighbourIdx];
                            ResultSet nSet = WorldStateQuery.GetConnectedTiles(nTile.TileIndex);
                            neighbourIdx = GetNeighbourTileIndex(nTile.TileIndex, Neighbour.N);
                            if (HasNeighbourTile(nSet, neighbourIdx))
                            {
                                result.Add(map[neighbourIdx]);
                            }
                        }
                    }

                }
                break;

            case TileCorner.E:
                {
                    int neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.NE);
                    if (HasNeighbourTile(set, neighbourIdx))
                    {
                        result.Add(map[neighbourIdx]);
                    }
                    neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.SE);
                    if (HasNeighbourTile(set, neighbourIdx))
                    {
                        result.Add(map[neighbourIdx]);
                    }

                    neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.NE);
                    if (HasNeighbourTile(set, neighbourIdx))
                    {
                        Tile nTile = map[neighbourIdx];
                        ResultSet nSet = WorldStateQuery.GetConnectedTiles(nTile.TileIndex);
                        neighbourIdx = GetNeighbourTileIndex(nTile.TileIndex, Neighbour.SE);
                        if (HasNeighbourTile(nSet, neighbourIdx))
                        {
                            result.Add(map[neighbourIdx]);
                        }
                    }
                    else
                    {
                        neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.SE);
                        if (HasNeighbourTile(set, neighbourIdx))
                        {
                            Tile nTile = map[neighbourIdx];
                            ResultSet nSet = WorldStateQuery.GetConnectedTiles(nTile.TileIndex);
                            neighbourIdx = GetNeighbourTileIndex(nTile.TileIndex, Neighbour.NE);
                            if (HasNeighbourTile(nSet, neighbourIdx))
                            {
                                result.Add(map[neighbourIdx]);
                            }
                        }
                    }

                }
                break;

            case TileCorner.SE:
                {
                    int neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.S);
                    if (HasNeighbourTile(set, neighbourIdx))
                    {
                        result.Add(map[neighbourIdx]);
                    }
                    neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.SE);
                    if (HasNeighbourTile(set, neighbourIdx))
                    {
                        result.Add(map[neighbourIdx]);
                    }

                    neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.S);
                    if (HasNeighbourTile(set, neighbourIdx))
                    {
                        Tile nTile = map[neighbourIdx];
                        ResultSet nSet = WorldStateQuery.GetConnectedTiles(nTile.TileIndex);
                        neighbourIdx = GetNeighbourTileIndex(nTile.TileIndex, Neighbour.SE);
                        if (HasNeighbourTile(nSet, neighbourIdx))
                        {
                            result.Add(map[neighbourIdx]);
                        }
                    }
                    else
                    {
                        neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.SE);
                        if (HasNeighbourTile(set, neighbourIdx))
                        {
                            Tile nTile = map[neighbourIdx];
                            ResultSet nSet = WorldStateQuery.GetConnectedTiles(nTile.TileIndex);
                            neighbourIdx = GetNeighbourTileIndex(nTile.TileIndex, Neighbour.S);
                            if (HasNeighbourTile(nSet, neighbourIdx))
                            {
                                result.Add(map[neighbourIdx]);
                            }
                        }
                    }

                }
                break;

            case TileCorner.SW:
                {
                    int neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.S);
                    if (HasNeighbourTile(set, neighbourIdx))
                    {
                        result.Add(map[neighbourIdx]);
                    }
                    neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.SW);
                    if (HasNeighbourTile(set, neighbourIdx))
                    {
                        result.Add(map[neighbourIdx]);
                    }

                    neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.S);
                    if (HasNeighbourTile(set, neighbourIdx))
                    {
                        Tile nTile = map[neighbourIdx];
                        ResultSet nSet = WorldStateQuery.GetConnectedTiles(nTile.TileIndex);
                        neighbourIdx = GetNeighbourTileIndex(nTile.TileIndex, Neighbour.SW);
                        if (HasNeighbourTile(nSet, neighbourIdx))
                        {
                            result.Add(map[neighbourIdx]);
                        }
                    }
                    else
                    {
                        neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.SW);
                        if (HasNeighbourTile(set, neighbourIdx))
                        {
                            Tile nTile = map[neighbourIdx];
                            ResultSet nSet = WorldStateQuery.GetConnectedTiles(nTile.TileIndex);
                            neighbourIdx = GetNeighbourTileIndex(nTile.TileIndex, Neighbour.S);
                            if (HasNeighbourTile(nSet, neighbourIdx))
                            {
                                result.Add(map[neighbourIdx]);
                            }
                        }
                    }

                }
                break;

            case TileCorner.W:
                {
                    int neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.NW);
                    if (HasNeighbourTile(set, neighbourIdx))
                    {
                        result.Add(map[neighbourIdx]);
                    }
                    neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.SW);
                    if (HasNeighbourTile(set, neighbourIdx))
                    {
                        result.Add(map[neighbourIdx]);
                    }

                    neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.NW);
                    if (HasNeighbourTile(set, neighbourIdx))
                    {
                        Tile nTile = map[neighbourIdx];
                        ResultSet nSet = WorldStateQuery.GetConnectedTiles(nTile.TileIndex);
                        neighbourIdx = GetNeighbourTileIndex(nTile.TileIndex, Neighbour.SW);
                        if (HasNeighbourTile(nSet, neighbourIdx))
                        {
                            result.Add(map[neighbourIdx]);
                        }
                    }
                    else
                    {
                        neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.SW);
                        if (HasNeighbourTile(set, neighbourIdx))
                        {
                            Tile nTile = map[neighbourIdx];
                            ResultSet nSet = WorldStateQuery.GetConnectedTiles(nTile.TileIndex);
                            neighbourIdx = GetNeighbourTileIndex(nTile.TileIndex, Neighbour.NW);
                            if (HasNeighbourTile(nSet, neighbourIdx))
                            {
                                result.Add(map[neighbourIdx]);
                            }
                        }
                    }

                }
                break;

            case TileCorner.NW:
                {
                    int neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.N);
                    if (HasNeighbourTile(set, neighbourIdx))
                    {
                        result.Add(map[neighbourIdx]);
                    }
                    neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.NW);
                    if (HasNeighbourTile(set, neighbourIdx))
                    {
                        result.Add(map[neighbourIdx]);
                    }

                    neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.N);
                    if (HasNeighbourTile(set, neighbourIdx))
                    {
                        Tile nTile = map[neighbourIdx];
                        ResultSet nSet = WorldStateQuery.GetConnectedTiles(nTile.TileIndex);
                        neighbourIdx = GetNeighbourTileIndex(nTile.TileIndex, Neighbour.NW);
                        if (HasNeighbourTile(nSet, neighbourIdx))
                        {
                            result.Add(map[neighbourIdx]);
                        }
                    }
                    else
                    {
                        neighbourIdx = GetNeighbourTileIndex(tile.TileIndex, Neighbour.NW);
                        if (HasNeighbourTile(set, neighbourIdx))
                        {
                            Tile nTile = map[neighbourIdx];
                            ResultSet nSet = WorldStateQuery.GetConnectedTiles(nTile.TileIndex);
                            neighbourIdx = GetNeighbourTileIndex(nTile.TileIndex, Neighbour.N);
                            if (HasNeighbourTile(nSet, neighbourIdx))
                            {
                                result.Add(map[neighbourIdx]);
                            }
                        }
                    }

                }
                break;
        }

        return result;
    }

    /// <summary>
    /// A corner can host a collapse animation when every tile around it has its spot free and no
    /// layers left. A corner with no surrounding tiles counts as available.
    /// </summary>
    public bool IsCornerAvailableForCollapse(Tile tile, TileCorner corner)
    {
        List<Tile> neighbours = GetCollapseTileIdentifiersForCorner(tile, corner);

        foreach (Tile nIdx in neighbours)
        {
            if (!nIdx.IsCollapseTileSpotAvailable || nIdx.layers > 0)
                return false;
        }
        return true;
    }

    /// <summary>
    /// AnimationType picks the tile's collapse clip; AnimationAssetType holds the matching asset
    /// variant.
    /// </summary>
    public struct CollapseAnimation
    {
        public CollapseAnimationType AnimationType;
        public CollapseAnimationType AnimationAssetType;
    }

    /// <summary>
    /// Picks a random collapse. With no free corner it draws 0 to 2, always one of the generic
    /// collapses. With a free corner it draws 0 to 8, and values 4 to 8 use a corner collapse. This
    /// relies on Collapse_0 to Collapse_3 being the first four enum values.
    /// </summary>
    public CollapseAnimation GetTileCollapseAnimationType(Tile tile, int numRandomRotated)
    {
        CollapseAnimation anim = new CollapseAnimation();
        anim.AnimationType = CollapseAnimationType.Collapse_0;

        List<TileCorner> validCorners = new List<TileCorner>();
        for (int i = 0; i < (int)TileCorner.Count; i++)
        {
            if (IsCornerAvailableForCollapse(tile, (TileCorner)i))
                validCorners.Add((TileCorner)i);
        }

        bool cornerFound = validCorners.Count > 0;
        int randomCollapse = Random.Range(0, cornerFound ? 9 : 3);

        CollapseAnimationType randomCollapseType = (CollapseAnimationType)randomCollapse;

        if (randomCollapse <= (int)CollapseAnimationType.Collapse_3)
        {
            cornerFound = false;
            anim.AnimationType = randomCollapseType;
            // The asset type for a generic collapse is the matching entry counted from
            // DisappearAnim_Neutral.
            anim.AnimationAssetType = (CollapseAnimationType)(randomCollapse + (int)CollapseAnimationType.DisappearAnim_Neutral);
            return anim;
        }
        else
        {
            // A corner collapse marks the tiles around the chosen corner as taken, so neighbouring
            // tiles that collapse later cannot use the same spot.
            int randomIdx = Random.Range(0, validCorners.Count);
            TileCorner randomCorner = validCorners[randomIdx];
            List<Tile> tileIdxForCorner = GetCollapseTileIdentifiersForCorner(tile, randomCorner);

            switch (randomCorner)
            {
                case TileCorner.NE:
                    anim.AnimationAssetType = CollapseAnimationType.Collapse_Asset_NE;
                    break;

                case TileCorner.E:
                    anim.AnimationAssetType = CollapseAnimationType.Collapse_Asset_E;
                    break;

                case TileCorner.SE:
                    anim.AnimationAssetType = CollapseAnimationType.Collapse_Asset_SE;
                    break;

                case TileCorner.SW:
                    anim.AnimationAssetType = CollapseAnimationType.Collapse_Asset_SW;
                    break;

                case TileCorner.W:
                    anim.AnimationAssetType = CollapseAnimationType.Collapse_Asset_W;
                    break;

                case TileCorner.NW:
                    anim.AnimationAssetType = CollapseAnimationType.Collapse_Asset_NW;
                    break;
            }

            foreach (Tile nIdx in tileIdxForCorner)
            {
                nIdx.IsCollapseTileSpotAvailable = false;
            }

            // The clip is chosen in the tile's own rotated frame. Example: corner value 1 with
            // RotationCount 3 gives 1 - 3 = -2, then +6 = 4.
            int RotatedCorner = (int)randomCorner - numRandomRotated;

            if (RotatedCorner < 0)
                RotatedCorner += 6;

            TileCorner rotRandomCorner = (TileCorner)(RotatedCorner % 6);

            switch (rotRandomCorner)
            {
                case TileCorner.NE:
                    anim.AnimationType = CollapseAnimationType.Collapse_NE;
                    break;

                case TileCorner.E:
                    anim.AnimationType = CollapseAnimationType.Collapse_E;
                    break;

                case TileCorner.SE:
                    anim.AnimationType = CollapseAnimationType.Collapse_SE;
                    break;

                case TileCorner.SW:
                    anim.AnimationType = CollapseAnimationType.Collapse_SW;
                    break;

                case TileCorner.W:
                    anim.AnimationType = CollapseAnimationType.Collapse_W;
                    break;

                case TileCorner.NW:
                    anim.AnimationType = CollapseAnimationType.Collapse_NW;
                    break;
            }
        }

        return anim;
    }

    /// <summary>
    /// Maps a collapse type to the tile clip name. Unknown types fall back to the first generic
    /// collapse.
    /// </summary>
    private string GetTileCollapseAnimationName(CollapseAnimationType animationType)
    {
        switch (animationType)
        {
            case CollapseAnimationType.Collapse_0:
                return "tile_broken_collapse1_anim";

            case CollapseAnimationType.Collapse_1:
                return "tile_broken_collapse2_anim";

            case CollapseAnimationType.Collapse_2:
                return "tile_broken_collapse3_anim";

            case CollapseAnimationType.Collapse_3:
                return "tile_broken_collapse4_anim";

            case CollapseAnimationType.Collapse_E:
                return "tile_broken_collapse_e_anim";

            case CollapseAnimationType.Collapse_NE:
                return "tile_broken_collapse_ne_anim";

            case CollapseAnimationType.Collapse_NW:
                return "tile_broken_collapse_nw_anim";

            case CollapseAnimationType.Collapse_SE:
                return "tile_broken_collapse_se_anim";

            case CollapseAnimationType.Collapse_SW:
                return "tile_broken_collapse_sw_anim";

            case CollapseAnimationType.Collapse_W:
                return "tile_broken_collapse_w_anim";

            default:
                return "tile_broken_collapse1_anim";
        }
    }

    /// <summary>
    /// Same mapping for the clip of the objects standing on the tile.
    /// </summary>
    private string GetTileCollapseObjectAnimationName(CollapseAnimationType animationType)
    {
        switch (animationType)
        {
            case CollapseAnimationType.Collapse_0:
                return "tile_broken_collapse1_asset_anim";

            case CollapseAnimationType.Collapse_1:
                return "tile_broken_collapse2_asset_anim";

            case CollapseAnimationType.Collapse_2:
                return "tile_broken_collapse3_asset_anim";

            case CollapseAnimationType.Collapse_3:
                return "tile_broken_collapse4_asset_anim";

            case CollapseAnimationType.Collapse_E:
                return "tile_broken_collapse_e_asset_anim";

            case CollapseAnimationType.Collapse_NE:
                return "tile_broken_collapse_ne_asset_anim";

            case CollapseAnimationType.Collapse_NW:
                return "tile_broken_collapse_nw_asset_anim";

            case CollapseAnimationType.Collapse_SE:
                return "tile_broken_collapse_se_asset_anim";

            case CollapseAnimationType.Collapse_SW:
                return "tile_broken_collapse_sw_asset_anim";

            case CollapseAnimationType.Collapse_W:
                return "tile_broken_collapse_w_asset_anim";

            default:
                return "tile_broken_collapse1_asset_anim";
        }
    }

    /// <summary>
    /// Scatters trees, rocks, plants and flowers over up to 10 slots of a neutral tile. Each kind
    /// appears in a slot with its theme's probability, scaled randomly, and the scattering stops
    /// once GfxSettings.VegetationCount objects exist. An unknown theme leaves every probability at
    /// 0, so nothing spawns.
    /// </summary>
    private void AddVegetation(Tile tile, VisualThemes theme)
    {
        float treePossibility = 0f;
        float minTreeScale = 0f;
        float maxTreeScale = 0f;
        int minTree = 0;
        int maxTree = 0;

        float rockPossibility = 0f;
        float minRockScale = 0f;
        float maxRockScale = 0f;
        int minRock = 0;
        int maxRock = 0;

        float plantPossibility = 0f;
        float minPlantScale = 0f;
        float maxPlantScale = 0f;
        int minPlant = 0;
        int maxPlant = 0;

        float flowerPossibility = 0f;
        float minFlowerScale = 0f;
        float maxFlowerScale = 0f;
        int minFlower = 0;
        int maxFlower = 0;

        int vegetationCount = GfxSettings.VegetationCount;
        int themeMax = 0;
        switch (theme)
        {
            case VisualThemes.Grass:
                treePossibility = 0.1f;
                minTreeScale = 0.6f;
                maxTreeScale = 1f;
                rockPossibility = 0.1f;
                minRockScale = 0.6f;
                maxRockScale = 1f;
                plantPossibility = 0.35f;
                minPlantScale = 0.5f;
                maxPlantScale = 0.8f;
                flowerPossibility = 0.35f;
                minFlowerScale = 0.6f;
                maxFlowerScale = 1f;
                themeMax = 0;
                break;

            case VisualThemes.Rocky:
                treePossibility = 0.1f;
                minTreeScale = 0.8f;
                maxTreeScale = 1f;
                rockPossibility = 0.3f;
                minRockScale = 0.6f;
                maxRockScale = 1.4f;
                plantPossibility = 0.35f;
                minPlantScale = 1.3f;
                maxPlantScale = 1.8f;
                flowerPossibility = 0.35f;
                minFlowerScale = 0.6f;
                maxFlowerScale = 1f;
                themeMax = 1;
                break;

            case VisualThemes.Snow:
                treePossibility = 0.1f;
                minTreeScale = 0.6f;
                maxTreeScale = 1f;
                rockPossibility = 0.1f;
                minRockScale = 0.6f;
                maxRockScale = 1f;
                plantPossibility = 0.35f;
                minPlantScale = 0.5f;
                maxPlantScale = 0.8f;
                flowerPossibility = 0.35f;
                minFlowerScale = 0.6f;
                maxFlowerScale = 1f;
                themeMax = 2;
                break;
        }

        // Each prefab array is split into six equal slices: slices 0 to 2 for the three themes,
        // and 3 to 5 for the low-quality versions reached by the shift below. Example: 12 trees on
        // the Rocky theme give the range 2 to 4, that is indexes 2 and 3, since the integer
        // Random.Range excludes its maximum. The low setting moves it to 8 to 10.
        minTree = (trees.Length / 6) * themeMax;
        maxTree = (trees.Length / 6) * (themeMax + 1);
        minRock = (rocks.Length / 6) * themeMax;
        maxRock = (rocks.Length / 6) * (themeMax + 1);
        minPlant = (plants.Length / 6) * themeMax;
        maxPlant = (plants.Length / 6) * (themeMax + 1);
        minFlower = (flowers.Length / 6) * themeMax;
        maxFlower = (flowers.Length / 6) * (themeMax + 1);

        if (GfxSettings.VegetationType == eQuality.Low)
        {
            minTree += trees.Length / 2;
            maxTree += trees.Length / 2;
            minRock += rocks.Length / 2;
            maxRock += rocks.Length / 2;
            minPlant += plants.Length / 2;
            maxPlant += plants.Length / 2;
            minFlower += flowers.Length / 2;
            maxFlower += flowers.Length / 2;
        }

        int vegitationCounter = 0;

        for (int i = 0; i < 10; ++i)
        {
            if (vegitationCounter < vegetationCount && Random.value < treePossibility)
            {
                Transform obj = Instantiate(trees[Random.Range(minTree, maxTree)]) as Transform;
                float scale = Random.Range(minTreeScale, maxTreeScale);
                obj.parent = tile.treeTransforms[i];
                obj.localScale = new Vector3(scale, scale, scale);
                obj.localPosition = Vector3.zero;
                obj.localRotation = Quaternion.Euler(0, Random.Range(0.0f, 360.0f), 0);
                vegitationCounter++;
            }

            if (vegitationCounter < vegetationCount && Random.value < rockPossibility)
            {
                Transform obj = Instantiate(rocks[Random.Range(minRock, maxRock)]) as Transform;
                float scale = Random.Range(minRockScale, maxRockScale);
                obj.parent = tile.rockTransforms[i];
                obj.localScale = new Vector3(scale, scale, scale);
                obj.localPosition = Vector3.zero;
                obj.localRotation = Quaternion.Euler(0, Random.Range(0.0f, 360.0f), 0);
                vegitationCounter++;
            }

            if (vegitationCounter < vegetationCount && Random.value < plantPossibility)
            {
                Transform obj = Instantiate(plants[Random.Range(minPlant, maxPlant)]) as Transform;
                float scale = Random.Range(minPlantScale, maxPlantScale);
                obj.parent = tile.plantTransforms[i];
                obj.localScale = new Vector3(scale, scale, scale);
                obj.localPosition = Vector3.zero;
                obj.localRotation = Quaternion.Euler(0, Random.Range(0.0f, 360.0f), 0);
                vegitationCounter++;
            }

            if (vegitationCounter < vegetationCount && Random.value < flowerPossibility)
            {
                Transform obj = Instantiate(flowers[Random.Range(minFlower, maxFlower)]) as Transform;
                float scale = Random.Range(minFlowerScale, maxFlowerScale);
                obj.parent = tile.flowerTransforms[i];
                obj.localScale = new Vector3(scale, scale, scale);
                obj.localPosition = Vector3.zero;
                obj.localRotation = Quaternion.Euler(0, Random.Range(0.0f, 360.0f), 0);
                vegitationCounter++;
            }

            // Stops once the budget is reached, so later slots get nothing.
            if (vegitationCounter >= vegetationCount)
                break;
        }
    }

    /// <summary>
    /// Assigns the built mesh, recalculates its bounds, applies the theme's first material and
    /// shows the board.
    /// </summary>
    public void UpdateMap()
    {
        meshFilter.mesh = mapMesh;
        meshFilter.mesh.RecalculateBounds();
        renderer.material = tileMaterials[(int)currentMapInfo.VisualTheme * 2];
        transform.gameObject.active = true;
    }

    /// <summary>
    /// Returns null for indexes never placed or already collapsed.
    /// </summary>
    public Tile GetTile(int index)
    {
        Tile tile = null;

        map.TryGetValue(index, out tile);

        return tile;
    }

    /// <summary>
    /// Collects every one-layer tile reachable from this tile through one-layer neighbours,
    /// excluding the tile itself. These are the tiles ShowChain marks as collapsing together. The
    /// queue is drained from the front, and tiles already collected are dropped from it instead of
    /// being processed again.
    /// </summary>
    public List<Tile> Chain(Tile tile)
    {
        List<Tile> result = new List<Tile>();
        List<Tile> tileQueue = GetConnectedCriticalTiles(tile.TileIndex);
        int triedTile = 0;
        while (tileQueue.Count > 0)
        {
            triedTile = 0;
            for (int i = 0; i < tileQueue.Count; )
            {
                Tile t = tileQueue[i];
                //No recursion!
                if (!result.Contains(t) && t.TileIndex != tile.TileIndex)
                {
                    result.Add(t);
                    triedTile++;
                    tileQueue.AddRange(GetConnectedCriticalTiles(t.TileIndex));
                }
                tileQueue.RemoveAt(i);
            }

            if (triedTile == 0)
                break;
        }
        return result;
    }

    /// <summary>
    /// Picks the player's tile with the most same-faction tiles within hex distance 2, counting
    /// itself. Ties keep the first tile found, and null is returned when the player owns no tiles.
    /// OnEndTurnExecuted uses this as the camera target.
    /// </summary>
    public Tile GetPlayerTile(int playerIndex)
    {
        Tile result = null;

        var tiles = new List<Tile>();
        int faction = factionAssignments[playerIndex];

        foreach (var t in map.Values)
        {
            if (t.FactionIndex == faction)
                tiles.Add(t);
        }

        if (tiles.Count > 0)
        {
            int dist = 0, maxDist = 0;
            foreach (var t1 in tiles)
            {
                dist = 0;

                foreach (var t2 in tiles)
                {
                    if (this.Distance(t1, t2) < 3)
                        dist++;
                }

                if (dist > maxDist)
                {
                    maxDist = dist;
                    result = t1;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Alternative pick: the owned tile whose on-foot reachable set, per the native query, is
    /// largest.
    /// </summary>
    public Tile GetPlayerTile_(int playerIndex)
    {
        Tile result = null;
        ResultSet set = WorldTopoQuery.GetQueryResult(QueryTypePerPlayer.TilesOwnedBy, playerIndex);
        if (set.Size > 0)
        {
            ResultSet set2;
            int maxSize = 0;
            int maxIdx = 0;

            for (int i = 0; i < set.Size; i++)
            {
                set2 = WorldTopoQuery.GetQueryResult(QueryTypePerTile.TilesReachableOnFoot, set.Results[i]);
                if (set2.Size > maxSize)
                {
                    maxSize = set2.Size;
                    maxIdx = i;
                }
            }

            result = GetTile(set.Results[maxIdx]);
        }

        return result;
    }

    /// <summary>
    /// Gives every tile of the dying faction that still has layers in the native state to the
    /// winner's faction, without particles, and returns how many changed hands.
    /// </summary>
    public int LootTiles(int factionWin, int factionDie)
    {
        int eliminated = 0;
        foreach (Tile tile in map.Values)
        {
            if (tile.FactionIndex == factionDie)
            {
                TileState ts = WorldState.GetTileState(tile.TileIndex);
                if (ts.NumLayers > 0)
                {
                    eliminated++;
                    ChangeOwner(tile, factionWin, false);
                }
            }
        }
        return eliminated;
    }

    public Transform GetTaxiInstance(int faction)
    {
        Transform obj = Instantiate(Taxies[faction], Vector3.zero, Quaternion.identity) as Transform;

        return obj;
    }

    /// <summary>
    /// Clicks on anything other than a tile cancel the current selection.
    /// </summary>
    void OnClickedOnObject(POINTER_INFO ptr, Transform clickedObj)
    {
        Tile tile = clickedObj.GetComponent<Tile>();
        if (tile != null)
        {
            SelectTile(tile);
        }
        else
        {
            OnCancelTapped();
        }
    }

    /// <summary>
    /// Hover previews exist only on the PC HUD.
    /// </summary>
    void OnMoved(POINTER_INFO ptr, Transform clickedObj)
    {
        if (!hudInited || HudMode == eHudMode.touch)
            return;

        Tile tile = clickedObj.GetComponent<Tile>();
        if (tile != null)
        {
            HoverTile(tile);
        }
    }

    /// <summary>
    /// Quantity state for the picker and action module: count is the chosen number, maxCount the
    /// upper limit, and recommendedCount the defenders to beat, if any.
    /// </summary>
    private int count = 0;
    private int recommendedCount = 0;
    private int maxCount = 0;
    private Tile lastHoveredTile = null;
    /// <summary>
    /// sourceTile is the first tile chosen for the current action and targetTile the second. Hover,
    /// click and touch handlers share them, and OnCancelTapped resets them.
    /// </summary>
    private Tile sourceTile = null;
    private Tile targetTile = null;
    private Tile selectedTile = null;

    private bool firstEndTurnCalled = false;

    /// <summary>
    /// PC hover preview for the current action. Hovering the same tile again does nothing, as do
    /// hovers outside a local player's turn or while actions are running. For build actions and
    /// PowerHarvest the hover already sets sourceTile, so a following click on that tile goes
    /// straight to execution in HandleAction.
    /// </summary>
    private void HoverTile(Tile tile)
    {
        if (tile == null || !hudInited)
            return;

        // The tile height readout updates even when the rest of the preview is skipped.
        buyTaxiButton.setTileHeight(tile.layers);

        if (lastHoveredTile == tile || !PlayerInfos.IsCurrentPlayerLocal()
            || actionManager.IsRunning)
            return;

        lastHoveredTile = tile;
        int currentFaction = factionAssignments[PlayerInfos.GetCurrentPlayer().Id];
        recommendedCount = 0;
        switch (ActualAction)
        {
            case ActionTypes.BuildBarrack:
                if (sourceTile != null)
                    ClearIcon(sourceTile);
                sourceTile = tile;
                ShowBuildBarrack(sourceTile, sourceTile.FactionIndex == currentFaction && !sourceTile.hasBarrack);
                break;

            case ActionTypes.BuildCannon:
                ClearIcons();
                sourceTile = tile;
                ShowCannonRange(sourceTile, sourceTile.FactionIndex == currentFaction && !sourceTile.hasCannon);
                break;

            case ActionTypes.BuildHarvester:
                ClearIcons();
                sourceTile = tile;
                ShowHarvesterRange(sourceTile, sourceTile.FactionIndex == currentFaction && !sourceTile.hasHarvester);
                break;

            // With no source yet, the tile gets a move or a red highlight. With a source, it shows
            // the target marker when the tile is reachable on foot, or the marker plus the taxi
            // arrow when only a taxi can reach it.
            case ActionTypes.MoveSoldiers:
            case ActionTypes.UseTaxi:
                if (sourceTile == null)
                {
                    if (tile.FactionIndex == currentFaction && tile.activeWalkers > 0)
                    {
                        IngameHUD.iconPanels.addIcon(eIcons.move_walker_highlight, tile.position, tile.TileIndex);
                    }
                    else
                    {
                        IngameHUD.iconPanels.addIcon(eIcons.move_walker_highlight_red, tile.position, tile.TileIndex);
                    }
                }
                else if (targetTile == null)
                {
                    Action action = Action.CreateActionMoveSoldiers(1, sourceTile.TileIndex, tile.TileIndex);
                    if (Action.CanExecuteAction(action)) //is target on foot reachable?
                    {
                        if (lastHoveredTile != null)
                            ClearIcon(targetTile);

                        ShowWalkerTarget(tile, tile.FactionIndex == sourceTile.FactionIndex);
                        HideArrow();
                    }
                    else
                    {
                        action = Action.CreateActionUseTaxi(1, sourceTile.TileIndex, tile.TileIndex);
                        if (Action.CanExecuteAction(action)) //is target reachable with a taxi?
                        {
                            if (lastHoveredTile != null)
                                ClearIcon(targetTile);

                            ShowWalkerTarget(tile, tile.FactionIndex == sourceTile.FactionIndex);
                            SetupArrow(sourceTile, tile);
                        }
                        else
                        {
                            if (lastHoveredTile != null)
                                ClearIcon(targetTile);
                        }
                    }
                }
                break;

            // Hover can choose the firing cannon, and then previews a valid target along with the
            // chain of one-layer tiles that would fall with it.
            case ActionTypes.UseShells:
                if (sourceTile == null)
                {
                    if (tile.FactionIndex == currentFaction && tile.activeCannon && tile.activeShells > 0)
                    {
                        sourceTile = tile;
                        ShowSelectedCannonRange(sourceTile);
                    }
                }
                else if (sourceTile == tile)
                {
                    OnCancelTapped();
                }
                else if (targetTile == null || targetTile != tile)
                {
                    Action action = Action.CreateActionUseShells(1, sourceTile.TileIndex, tile.TileIndex);
                    if (Action.CanExecuteAction(action))
                    {
                        targetTile = tile;
                        ClearIcons();
                        ShowSelectedCannonRange(sourceTile);
                        if (targetTile.layers == 1)
                            ShowChain(targetTile);

                        IngameHUD.iconPanels.addIcon(eIcons.fire_cannon_goal, targetTile.position, targetTile.TileIndex);
                    }
                }
                else if (targetTile == tile)
                {
                    Action action = Action.CreateActionUseShells(1, sourceTile.TileIndex, tile.TileIndex);
                    if (Action.CanExecuteAction(action))
                    {
                        DoAction(ActualAction, 1, sourceTile.TileIndex, targetTile.TileIndex);
                    }
                }
                break;

            // Previews the self-destruct: the harvester tile, its neighbours, and chains from
            // neighbours with a single layer.
            case ActionTypes.PowerHarvest:
                if (tile == sourceTile && sourceTile.FactionIndex == currentFaction && sourceTile.activeHarvester)
                {
                    DoAction(ActualAction, sourceTile.TileIndex);
                }
                else
                {
                    ClearIcons();
                    sourceTile = tile;
                    if (tile.FactionIndex == currentFaction && tile.activeHarvester)
                    {
                        var neighbours = GetConnectedTiles(sourceTile.TileIndex);
                        foreach (Tile neighbour in neighbours)
                        {
                            if (neighbour.layers == 1)
                                ShowChain(neighbour);

                            IngameHUD.iconPanels.addIcon(eIcons.self_destruct_damage, neighbour.position, neighbour.TileIndex);
                        }
                    }

                    IngameHUD.iconPanels.addIcon(tile.FactionIndex == currentFaction && tile.activeHarvester ? eIcons.self_destruct_highlight : eIcons.self_destruct_highlight_red, tile.position, tile.TileIndex);
                }
                break;

            case ActionTypes.EndTurn:
            case ActionTypes.EnumEnd:
                Debug.LogWarning("Invalid actiontype!");
                break;

            // Any other action resets to defaultAction and clears the selection.
            default:
                ActualAction = defaultAction;
                sourceTile = targetTile = null;
                ClearIcons();
                break;
        }
    }

    /// <summary>
    /// Click entry point. It updates the height readout, ignores clicks outside a local player's
    /// turn or while actions run, and then either previews the cannon range or passes the tile to
    /// the touch or PC handler. Tutorials are notified of the selection.
    /// </summary>
    private void SelectTile(Tile tile)
    {
        if (tile == null || !hudInited)
            return;

        buyTaxiButton.setTileHeight(tile.layers);

        if (!PlayerInfos.IsCurrentPlayerLocal() || actionManager.IsRunning)
            return;

        if (ActualAction == ActionTypes.EnumEnd)
            ClearIcons();

        // In cannon-range view a click only shows that tile's range, and the tutorial is not
        // notified.
        if (showCannonRange)
        {
            ShowCannonRange(tile, false);
            return;
        }
        else if (HudMode == eHudMode.touch)
        {
            HandleTileInput(tile);
        }
        else
            HandleAction(tile);

        if (NativeWrapper.CurrentGameType == GameType.Tutorial && TutorialManager.CurrentDetector != null)
            TutorialManager.CurrentDetector.NotifyTileSelected(tile);
    }

    /// <summary>
    /// Touch handling when no action is chosen. A tap on an own tile opens the action module. A
    /// second tap on the same tile, once actionModulDoubleTapLatency has passed, jumps straight
    /// into moving walkers if any can act. A tap on a foreign tile cancels the selection and marks
    /// the tile red.
    /// </summary>
    private void HandleTileInput(Tile tile)
    {
        switch (ActualAction)
        {
            case ActionTypes.EndTurn:
            case ActionTypes.EnumEnd:
                    Player currentPlayer = PlayerInfos.GetCurrentPlayer();
                    if (PlayerInfos.IsCurrentPlayerLocal() && (tile.FactionIndex == factionAssignments[currentPlayer.Id]))
                    {
                        // Example: the module opens at t = 10.00; a second tap on the same tile at
                        // 10.30 is later than 10.05, so the move starts.
                        if (IsActionUseableInMenu(UseableActionMenuItems.MoveSoldiers) && sourceTile == tile && tile.activeWalkers > 0 && Time.time > actionModulLastShow + actionModulDoubleTapLatency)
                        {
                            ActualAction = ActionTypes.MoveSoldiers;
                            HideActionModule();
                            if (PlayerStates[PlayerInfos.GetCurrentPlayer().Id].NumActiveTaxies == 0)
                                ShowWalkerRange(sourceTile);
                            else
                                IngameHUD.iconPanels.addIcon(eIcons.move_walker_source, sourceTile.position, sourceTile.TileIndex);

                            SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
                            IngameHUD.ActionInfo.setCommandText("Label_TooltipMoveWalker");
                            IngameHUD.ActionInfo.setPrice(0);

                            IngameHUD.Cancel.showCancel(true);
                        }
                        else
                        {
                            SetupActionModule(tile);
                            IngameHUD.iconPanels.addIcon(eIcons.enemy_highlight, sourceTile.position, sourceTile.TileIndex);
                        }
                    }
                    else
                    {
                        OnCancelTapped();
                        HideActionModule();
                        IngameHUD.iconPanels.addIcon(eIcons.enemy_highlight_red, tile.position, tile.TileIndex);
                    }
                    break;

            default:
                HandleTouchAction(tile);
                break;
        }
    }

    /// <summary>
    /// Time the action module last opened, starting far in the past so the first tap is never
    /// within the latency.
    /// </summary>
    private float actionModulLastShow = float.MinValue;
    private float actionModulDoubleTapLatency = 0.05f;


    /// <summary>
    /// Opens the touch action module on the tile, which becomes sourceTile. A null or neutral tile
    /// closes the module and clears the selection. Six slots are filled: 0 harvester or power
    /// harvest, 1 barrack or walkers, 2 cancel, 3 move, 4 fire, 5 cannon or shells. Items blocked
    /// by the menu mask are passed with 0 and false, false.
    /// </summary>
    private void SetupActionModule(Tile tile)
    {
        if (tile == null || tile.FactionIndex == FACTION_NEUTRAL)
        {
            HideActionModule();
            sourceTile = targetTile = null;
            return;
        }

        actionModulLastShow = Time.time;

        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
        ActionModule module = IngameHUD.ActionModule;
        sourceTile = tile;

        // Removing before adding keeps a single OnAction subscription however often the module
        // opens.
        module.OnAction -= OnAction;
        module.OnAction += OnAction;

        // Gives FactionIndex 1 the value 2, 2 gives 3, 3 gives 0 and 4 gives 1.
        eCampaign campaignFaction = (eCampaign)((((tile.FactionIndex + 1) % 4) == 4 ? 0 : ((tile.FactionIndex + 1) % 4)));

        Player player = PlayerInfos.GetCurrentPlayer();
        int currentMoney = player.GetCurrentState().NumCredits;

        if (tile.hasHarvester)
            if (IsActionUseableInMenu(UseableActionMenuItems.PowerHarvest))
                module.setAction(0, ActionTypes.PowerHarvest, campaignFaction, 0, tile.activeHarvester, true);
            else
                module.setAction(0, ActionTypes.PowerHarvest, campaignFaction, 0, false, false);
        else
            if (IsActionUseableInMenu(UseableActionMenuItems.BuildHarvester))
                module.setAction(0, ActionTypes.BuildHarvester, campaignFaction, harvesterPrice, currentMoney >= harvesterPrice, currentMoney >= harvesterPrice);
            else
                module.setAction(0, ActionTypes.BuildHarvester, campaignFaction, 0, false, false);

        // Building walkers needs an active barrack, enough credits, fewer than 8 built this turn
        // and fewer than 16 on the tile.
        if (tile.hasBarrack)
            if (IsActionUseableInMenu(UseableActionMenuItems.BuildSoldiers))
                module.setAction(1, ActionTypes.BuildSoldiers, campaignFaction, walkerPrice, tile.activeBarrack && (currentMoney >= walkerPrice) && (tile.builtWalkersInTurn < 8) && (tile.walkers < 16), currentMoney >= walkerPrice);
            else
                module.setAction(1, ActionTypes.BuildSoldiers, campaignFaction, 0, false, false);
        else
            if (IsActionUseableInMenu(UseableActionMenuItems.BuildBarrack))
                module.setAction(1, ActionTypes.BuildBarrack, campaignFaction, barrackPrice, currentMoney >= barrackPrice, currentMoney >= barrackPrice);
            else
                module.setAction(1, ActionTypes.BuildBarrack, campaignFaction, 0, false, false);

        module.setAction(2, ActionTypes.Cancel, campaignFaction, 0, true, true);

        if (IsActionUseableInMenu(UseableActionMenuItems.MoveSoldiers))
            module.setAction(3, ActionTypes.MoveSoldiers, campaignFaction, tile.activeWalkers, tile.activeWalkers > 0, true);
        else
            module.setAction(3, ActionTypes.MoveSoldiers, campaignFaction, 0, false, false);

        if (IsActionUseableInMenu(UseableActionMenuItems.UseShells))
            module.setAction(4, ActionTypes.UseShells, campaignFaction, tile.activeShells, tile.activeShells > 0, true);
        else
            module.setAction(4, ActionTypes.UseShells, campaignFaction, 0, false, false);

        // Building shells needs an active cannon, enough credits and fewer than 9 shells on the
        // tile.
        if (tile.hasCannon)
            if (IsActionUseableInMenu(UseableActionMenuItems.BuildShells))
                module.setAction(5, ActionTypes.BuildShells, campaignFaction, shellPrice, tile.activeCannon && (currentMoney >= shellPrice) && (tile.shells < 9), currentMoney >= shellPrice);
            else
                module.setAction(5, ActionTypes.BuildShells, campaignFaction, 0, false, false);
        else
            if (IsActionUseableInMenu(UseableActionMenuItems.BuildCannon))
                module.setAction(5, ActionTypes.BuildCannon, campaignFaction, cannonPrice, currentMoney >= cannonPrice, currentMoney >= cannonPrice);
            else
                module.setAction(5, ActionTypes.BuildCannon, campaignFaction, 0, false, false);


        module.Show(tile.position + (Vector3.up * 0.2f));
    }

    /// <summary>
    /// Opens the quantity step for the chosen action on the target tile. Building actions get only
    /// cancel and OK; the early return keeps the quantity slots hidden. recommendedCount starts at
    /// int.MinValue, so the below-recommended warning can only appear when an enemy target sets it.
    /// </summary>
    private void SetupActionModuleSubAction(Tile tile)
    {
        HideActionModule();

        if (tile == null)
        {
            sourceTile = targetTile = null;
            return;
        }

        actionModulLastShow = Time.time;

        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
        ActionModule module = IngameHUD.ActionModule;
        targetTile = tile;
        count = 1;
        recommendedCount = int.MinValue;

        module.OnSubAction -= OnSubAction;
        module.OnSubAction += OnSubAction;

        Player player = PlayerInfos.GetCurrentPlayer();
        int currentMoney = player.GetCurrentState().NumCredits;

        switch (ActualAction)
        {
            case ActionTypes.BuildBarrack:
            case ActionTypes.BuildCannon:
            case ActionTypes.BuildHarvester:
                module.hideSubAction(0);
                module.hideSubAction(1);
                module.setSubAction(2, eSubActions.Cancel, 0, true);
                module.hideSubAction(3);
                module.hideSubAction(4);
                module.setSubAction(5, eSubActions.OK, 0, true);
                module.Show(tile.position + (Vector3.up * 0.2f));
                return; // this is important!

            // Example: 10 walkers, 5 built this turn and 9 credits give min(16 - 10, 8 - 5, 9 / 2)
            // = min(6, 3, 4) = 3. count starts at 1.
            case ActionTypes.BuildSoldiers:
                maxCount = Mathf.Min(16 - sourceTile.walkers, 8 - sourceTile.builtWalkersInTurn);
                maxCount = Mathf.Min(currentMoney / walkerPrice, maxCount);
                count = Mathf.Min(1, maxCount);
                break;

            case ActionTypes.BuildShells:
                maxCount = Mathf.Min(currentMoney / shellPrice, 9 - sourceTile.shells);
                break;

            // Moving onto an own tile is limited by its free room up to 16 walkers, and a full
            // tile gives 0. Moving onto an enemy tile recommends at least its walker count.
            case ActionTypes.MoveSoldiers:
                maxCount = sourceTile.activeWalkers;
                if (tile.FactionIndex == sourceTile.FactionIndex)
                {
                    maxCount = Mathf.Min(maxCount, 16 - tile.walkers);
                    count = Mathf.Min(1, (16 - tile.walkers));
                }
                else
                {
                    recommendedCount = tile.walkers;
                }
                break;

            // A taxi trip preselects the maximum number of walkers.
            case ActionTypes.UseTaxi:
                maxCount = sourceTile.activeWalkers;
                if (tile.FactionIndex == sourceTile.FactionIndex)
                {
                    maxCount = Mathf.Min(maxCount, 16 - tile.walkers);
                    count = Mathf.Min(1, (16 - tile.walkers));
                }
                else
                {
                    recommendedCount = tile.walkers;
                }
                count = maxCount;
                break;

            default:
                maxCount = 0;
                break;
        }

        // Add and Max are enabled while count is below the maximum, Min and Rem while count is
        // above 1. OK needs at least one and is flagged when the count is below the
        // recommendation.
        module.setSubAction(0, eSubActions.Add, 0, count < maxCount);
        module.setSubAction(1, eSubActions.Max, maxCount, count < maxCount);
        module.setSubAction(2, eSubActions.Cancel, 0, true);
        module.setSubAction(3, eSubActions.Min, 1, count > 1);
        module.setSubAction(4, eSubActions.Rem, 0, count > 1);
        module.setSubAction(5, eSubActions.OK, count, (count > 0), count < recommendedCount);
        module.Show(tile.position + (Vector3.up * 0.2f));
    }


    /// <summary>
    /// Action module callback. The tapped tile moves to selectedTile and sourceTile is cleared, so
    /// HandleTouchAction treats it as a fresh first tap. Build actions then preview the tile, and a
    /// second tap executes. Cancel clears everything and leaves no action selected.
    /// </summary>
    public void OnAction(ActionTypes actionType)
    {
        HideActionModule();

        ActualAction = actionType;
        selectedTile = sourceTile;
        sourceTile = null;

        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);

        if (ActualAction == ActionTypes.Cancel)
        {
            ActualAction = ActionTypes.EnumEnd;
            ClearIcon(selectedTile);
            sourceTile = targetTile = null;
            IngameHUD.ActionInfo.Deselect();
            IngameHUD.Cancel.showCancel(false);
            return;
        }

        HandleTouchAction(selectedTile);
    }

    /// <summary>
    /// Quantity step callback. Add and Rem stay within 1 to maxCount, and Max and Min jump to the
    /// limits. OK executes with the target's index, or 0 when there is none. After any change the
    /// button states are refreshed, unless the step was closed.
    /// </summary>
    public void OnSubAction(eSubActions subAction)
    {
        ActionModule module = IngameHUD.ActionModule;
        switch (subAction)
        {
            case eSubActions.Add:
                IngameSoundManager.Instance.PlayGUI(IngameGUISounds.UnitMode_Increase_Unit);
                if (count < maxCount)
                    count++;

                module.setPrice(5, count, count < recommendedCount);
                break;

            case eSubActions.Rem:
                IngameSoundManager.Instance.PlayGUI(IngameGUISounds.UnitMode_Decrease_Unit);
                if (count > 1)
                    count--;

                module.setPrice(5, count, count < recommendedCount);
                break;

            case eSubActions.Max:
                IngameSoundManager.Instance.PlayGUI(IngameGUISounds.UnitMode_SetMax);
                count = maxCount;

                module.setPrice(5, count, count < recommendedCount);
                break;

            case eSubActions.Min:
                IngameSoundManager.Instance.PlayGUI(IngameGUISounds.UnitMode_SetMin);
                count = 1;

                module.setPrice(5, count, count < recommendedCount);
                break;

            case eSubActions.OK:
                Action action = new Action(ActualAction, count, sourceTile.TileIndex, targetTile != null ? targetTile.TileIndex : 0);
                ExecuteAction(action);
                targetTile = sourceTile = null;

                HideActionModule();
                ActualAction = ActionTypes.EnumEnd;
                ClearIcons();
                break;

            case eSubActions.Cancel:
                SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);

                targetTile = sourceTile = null;
                HideActionModule();
                ActualAction = ActionTypes.EnumEnd;
                ClearIcons();
                break;
        }

        if (ActualAction != ActionTypes.EnumEnd)
        {
            module.setButtonEnabled(0, count < maxCount);
            module.setButtonEnabled(1, count < maxCount);
            module.setButtonEnabled(3, count > 1);
            module.setButtonEnabled(4, count > 1);
        }
    }

    /// <summary>
    /// Closes the module, drops both subscriptions and removes the taxi arrow.
    /// </summary>
    public void HideActionModule()
    {
        if (IngameHUD.ActionModule != null)
        {
            IngameHUD.ActionModule.Hide();
            IngameHUD.ActionModule.OnAction -= OnAction;
            IngameHUD.ActionModule.OnSubAction -= OnSubAction;
        }
        HideArrow();
    }

    /// <summary>
    /// Touch version of the action flow, with tooltips and prices. Actions follow a two-tap
    /// pattern: the first tap on a tile previews, and a second tap on the same tile executes when
    /// the tile still qualifies. Quantities come from the picker's SelectedNumber. DoAction cancels
    /// the selection after executing.
    /// </summary>
    private void HandleTouchAction(Tile tile)
    {
        PlayerState state = PlayerInfos.GetCurrentPlayer().GetCurrentState();

        int currentMoney = state.NumCredits;

        int currentFaction = factionAssignments[PlayerInfos.GetCurrentPlayer().Id];
        recommendedCount = 0;
        IngameHUD.Cancel.showCancel(true);
        switch (ActualAction)
        {
            case ActionTypes.BuildBarrack:
                if (tile == sourceTile && sourceTile.FactionIndex == currentFaction && !sourceTile.hasBarrack)
                {
                    DoAction(ActualAction, sourceTile.TileIndex);
                }
                else
                {
                    if (sourceTile != null)
                        ClearIcon(sourceTile);
                    sourceTile = tile;
                    ShowBuildBarrack(sourceTile, sourceTile.FactionIndex == currentFaction && !sourceTile.hasBarrack);
                    IngameHUD.ActionInfo.setCommandText("Label_TooltipBuildArmory");
                    IngameHUD.ActionInfo.setPrice(barrackPrice);
                }
                break;

            case ActionTypes.BuildCannon:
                if (tile == sourceTile && sourceTile.FactionIndex == currentFaction && !sourceTile.hasCannon)
                {
                    DoAction(ActualAction, sourceTile.TileIndex);
                }
                else
                {
                    ClearIcons();
                    sourceTile = tile;
                    ShowCannonRange(sourceTile, sourceTile.FactionIndex == currentFaction && !sourceTile.hasCannon);
                    IngameHUD.ActionInfo.setCommandText("Label_TooltipBuildCannon");
                    IngameHUD.ActionInfo.setPrice(cannonPrice);
                }
                break;

            case ActionTypes.BuildHarvester:
                if (tile == sourceTile && sourceTile.FactionIndex == currentFaction && !sourceTile.hasHarvester)
                {
                    DoAction(ActualAction, sourceTile.TileIndex);
                }
                else
                {
                    ClearIcons();
                    sourceTile = tile;
                    ShowHarvesterRange(sourceTile, sourceTile.FactionIndex == currentFaction && !sourceTile.hasHarvester);
                    IngameHUD.ActionInfo.setCommandText("Label_TooltipBuildHarvester");
                    IngameHUD.ActionInfo.setPrice(harvesterPrice);
                }
                break;

            // When the selection moves away, the previous cannon keeps the usable icon if it still
            // qualifies; otherwise its icon is removed.
            case ActionTypes.BuildShells:
                if (tile == sourceTile && sourceTile.FactionIndex == currentFaction && sourceTile.activeCannon && sourceTile.shells < 9)
                {
                    DoAction(ActualAction, (int)ingameHUD.Picker.SelectedNumber, sourceTile.TileIndex, 0);
                }
                else
                {
                    if (sourceTile != null)
                    {
                        if (sourceTile.FactionIndex == currentFaction && sourceTile.activeCannon && sourceTile.shells < 9)
                            IngameHUD.iconPanels.addIcon(eIcons.build_ammo_usable, sourceTile.position, sourceTile.TileIndex);
                        else
                            ClearIcon(sourceTile);
                    }

                    sourceTile = tile;
                    bool fit = sourceTile.FactionIndex == currentFaction && sourceTile.activeCannon && sourceTile.shells < 9;
                    ShowBuildAmmo(sourceTile, fit);

                    // Example: 70 credits and 6 shells give min(70 / 20, 9 - 6) = min(3, 3) = 3.
                    // The picker appears only for a cannon that qualifies.
                    maxCount = Mathf.Min(currentMoney / shellPrice, 9 - sourceTile.shells);

                    if (fit)
                        ShowSlider(maxCount, 0, 1, sourceTile.position);
                    else
                        HideSlider();

                    IngameHUD.ActionInfo.setCommandText("Label_TooltipBuildAmmo");
                    IngameHUD.ActionInfo.setPrice(shellPrice);
                }
                break;

            case ActionTypes.BuildSoldiers:
                if (tile == sourceTile && sourceTile.FactionIndex == currentFaction && sourceTile.activeBarrack && sourceTile.walkers < 16 && sourceTile.builtWalkersInTurn < 8)
                {
                    DoAction(ActualAction, (int)ingameHUD.Picker.SelectedNumber, sourceTile.TileIndex, 0);
                }
                else
                {
                    if (sourceTile != null)
                    {
                        if (sourceTile.FactionIndex == currentFaction && sourceTile.activeBarrack && sourceTile.walkers < 16 && sourceTile.builtWalkersInTurn < 8)
                            IngameHUD.iconPanels.addIcon(eIcons.build_walker_usable, sourceTile.position, sourceTile.TileIndex);
                        else
                            ClearIcon(sourceTile);
                    }

                    sourceTile = tile;
                    bool fit = sourceTile.FactionIndex == currentFaction && sourceTile.activeBarrack && sourceTile.walkers < 16 && sourceTile.builtWalkersInTurn < 8;
                    ShowBuildWalker(sourceTile, fit);

                    // Same cap as the quantity step: room on the tile, the per-turn limit of 8 and
                    // what the credits buy.
                    maxCount = Mathf.Min(16 - sourceTile.walkers, 8 - sourceTile.builtWalkersInTurn, currentMoney / walkerPrice);

                    if (fit)
                        ShowSlider(maxCount, 0, 1, sourceTile.position);
                    else
                        HideSlider();

                    IngameHUD.ActionInfo.setCommandText("Label_TooltipBuildWalker");
                    IngameHUD.ActionInfo.setPrice(walkerPrice);
                }
                break;

            // With no source, an own tile with walkers that can act becomes the source. The
            // on-foot range is drawn only when the player has no active taxis; otherwise just the
            // source marker is shown. A tap on another tile tries a move on foot first, then a
            // taxi trip, and cancels when neither is allowed.
            case ActionTypes.MoveSoldiers:
            case ActionTypes.UseTaxi:
                if (sourceTile == null)
                {
                    if (tile.FactionIndex == currentFaction && tile.activeWalkers > 0)
                    {
                        sourceTile = tile;
                        PlayerState p = PlayerInfos.GetCurrentPlayer().GetCurrentState();
                        if (p.NumActiveTaxies == 0)
                            ShowWalkerRange(sourceTile);
                        else
                            IngameHUD.iconPanels.addIcon(eIcons.move_walker_source, tile.position, tile.TileIndex);

                        IngameHUD.Cancel.showCancel(true);
                        IngameHUD.ActionInfo.setCommandText("Label_TooltipMoveWalker");
                        IngameHUD.ActionInfo.setPrice(0);
                    }
                    else
                    {
                        if (lastHoveredTile != null)
                            ClearIcon(lastHoveredTile);
                        lastHoveredTile = tile;
                        IngameHUD.iconPanels.addIcon(eIcons.move_walker_highlight_red, tile.position, tile.TileIndex);
                    }
                }
                else if (sourceTile == tile)
                {
                    OnCancelTapped();
                }
                else if ((targetTile == null) || (targetTile != tile))
                {
                    // A successful check switches ActualAction to MoveSoldiers, even if it was
                    // UseTaxi before.
                    Action action = Action.CreateActionMoveSoldiers(1, sourceTile.TileIndex, tile.TileIndex);
                    if (Action.CanExecuteAction(action))//is target on foot reachable?
                    {
                        ActualAction = ActionTypes.MoveSoldiers;
                        if (targetTile != null)
                            ClearIcon(targetTile);

                        ShowWalkerTarget(tile, tile.FactionIndex == sourceTile.FactionIndex);
                        HideArrow();

                        targetTile = tile;
                        maxCount = sourceTile.activeWalkers;
                        count = 1;

                        if (tile.FactionIndex == sourceTile.FactionIndex)
                        {
                            maxCount = Mathf.Min(maxCount, 16 - tile.walkers);
                            // Mathf.Min(1, room) is 0 when the own target is already full (16
                            // walkers), leaving nothing to move.
                            count = Mathf.Min(1, (16 - tile.walkers));
                        }
                        else
                        {
                            recommendedCount = tile.walkers;
                        }
                        ShowSlider(maxCount, recommendedCount, count, tile.position);
                    }
                    else
                    {
                        // A taxi target preselects the maximum walker count and draws the arrow.
                        action = Action.CreateActionUseTaxi(1, sourceTile.TileIndex, tile.TileIndex);
                        if (Action.CanExecuteAction(action)) //is target reachable with a taxi?
                        {
                            ActualAction = ActionTypes.UseTaxi;
                            if (targetTile != null)
                                ClearIcon(targetTile);

                            ShowWalkerTarget(tile, tile.FactionIndex == sourceTile.FactionIndex);
                            SetupArrow(sourceTile, tile);

                            targetTile = tile;
                            maxCount = sourceTile.activeWalkers;
                            if (tile.FactionIndex == sourceTile.FactionIndex)
                            {
                                maxCount = Mathf.Min(maxCount, 16 - tile.walkers);
                                count = Mathf.Min(1, (16 - tile.walkers));
                            }
                            else
                            {
                                recommendedCount = tile.walkers;
                            }
                            count = maxCount;
                            ShowSlider(maxCount, recommendedCount, count, tile.position);
                        }
                        else
                        {
                            OnCancelTapped();
                        }
                    }
                }
                else if (targetTile == tile)
                {
                    // The second tap on the target executes with the picker's number. usedTaxies
                    // counts every confirmed move from this branch, on foot or by taxi.
                    DoAction(ActualAction, (int)ingameHUD.Picker.SelectedNumber, sourceTile.TileIndex, targetTile.TileIndex);
                    usedTaxies++;
                }
                break;

            // Choose an armed cannon, then a target it may hit; a second tap on that target fires
            // one shell. Tapping the cannon again cancels.
            case ActionTypes.UseShells:
                if (sourceTile == null)
                {
                    if (tile.FactionIndex == currentFaction && tile.activeCannon && tile.activeShells > 0)
                    {
                        sourceTile = tile;
                        ShowSelectedCannonRange(sourceTile);
                    }
                }
                else if (sourceTile == tile)
                {
                    OnCancelTapped();
                }
                else if ((targetTile == null) || (targetTile != tile))
                {
                    Action action = Action.CreateActionUseShells(1, sourceTile.TileIndex, tile.TileIndex);
                    if (Action.CanExecuteAction(action))
                    {
                        targetTile = tile;
                        ClearIcons();
                        ShowSelectedCannonRange(sourceTile);
                        // A one-layer target would collapse, so its chain of one-layer neighbours
                        // is marked as well.
                        if (targetTile.layers == 1)
                            ShowChain(targetTile);

                        IngameHUD.iconPanels.addIcon(eIcons.fire_cannon_goal, targetTile.position, targetTile.TileIndex, true);
                        IngameHUD.ActionInfo.setCommandText("Label_TooltipFireCannon");
                        IngameHUD.ActionInfo.setPrice(0);
                    }
                }
                else if (targetTile == tile)
                {
                    Action action = Action.CreateActionUseShells(1, sourceTile.TileIndex, tile.TileIndex);
                    if (Action.CanExecuteAction(action))
                    {
                        DoAction(ActualAction, 1, sourceTile.TileIndex, targetTile.TileIndex);
                    }
                }
                break;

            // The first tap shows the self-destruct preview; a second tap on an own active
            // harvester triggers it.
            case ActionTypes.PowerHarvest:
                if (tile == sourceTile && sourceTile.FactionIndex == currentFaction && sourceTile.activeHarvester)
                {
                    DoAction(ActualAction, sourceTile.TileIndex);
                }
                else
                {
                    ClearIcons();
                    sourceTile = tile;
                    if (tile.FactionIndex == currentFaction && tile.activeHarvester)
                    {
                        var neighbours = GetConnectedTiles(sourceTile.TileIndex);
                        foreach (Tile neighbour in neighbours)
                        {
                            if (neighbour.layers == 1)
                                ShowChain(neighbour);

                            IngameHUD.iconPanels.addIcon(eIcons.self_destruct_damage, neighbour.position, neighbour.TileIndex);
                        }
                    }

                    bool fits = tile.FactionIndex == currentFaction && tile.activeHarvester;
                    IngameHUD.iconPanels.addIcon(fits ? eIcons.self_destruct_highlight : eIcons.self_destruct_highlight_red, tile.position, tile.TileIndex, fits);
                    IngameHUD.ActionInfo.setCommandText("Label_TooltipSelfDestruct");
                    IngameHUD.ActionInfo.setPrice(0);
                }
                break;

            case ActionTypes.EndTurn:
            case ActionTypes.EnumEnd:
                Debug.LogWarning("Invalid actiontype!");
                break;

            default:
                ActualAction = defaultAction;
                sourceTile = targetTile = null;
                ClearIcons();
                break;
        }
    }

    /// <summary>
    /// PC version of the same flow without tooltips or prices. Its move branch does not count
    /// usedTaxies. Firing from a captured cannon awards WithCannonYouCan.
    /// </summary>
    private void HandleAction(Tile tile)
    {
        PlayerState state = PlayerInfos.GetCurrentPlayer().GetCurrentState();

        int currentMoney = state.NumCredits;

        int currentFaction = factionAssignments[PlayerInfos.GetCurrentPlayer().Id];
        recommendedCount = 0;
        switch (ActualAction)
        {
            case ActionTypes.BuildBarrack:
                if (tile == sourceTile && sourceTile.FactionIndex == currentFaction && !sourceTile.hasBarrack)
                {
                    DoAction(ActualAction, sourceTile.TileIndex);
                }
                else
                {
                    if (sourceTile != null)
                        ClearIcon(sourceTile);
                    sourceTile = tile;
                    ShowBuildBarrack(sourceTile, sourceTile.FactionIndex == currentFaction && !sourceTile.hasBarrack);
                }
                break;

            case ActionTypes.BuildCannon:
                if (tile == sourceTile && sourceTile.FactionIndex == currentFaction && !sourceTile.hasCannon)
                {
                    DoAction(ActualAction, sourceTile.TileIndex);
                }
                else
                {
                    ClearIcons();
                    sourceTile = tile;
                    ShowCannonRange(sourceTile, sourceTile.FactionIndex == currentFaction && !sourceTile.hasCannon);
                }
                break;

            case ActionTypes.BuildHarvester:
                if (tile == sourceTile && sourceTile.FactionIndex == currentFaction && !sourceTile.hasHarvester)
                {
                    DoAction(ActualAction, sourceTile.TileIndex);
                }
                else
                {
                    ClearIcons();
                    sourceTile = tile;
                    ShowHarvesterRange(sourceTile, sourceTile.FactionIndex == currentFaction && !sourceTile.hasHarvester);
                }
                break;

            case ActionTypes.BuildShells:
                if (tile == sourceTile && sourceTile.FactionIndex == currentFaction && sourceTile.activeCannon && sourceTile.shells < 9)
                {
                    DoAction(ActualAction, (int)ingameHUD.Picker.SelectedNumber, sourceTile.TileIndex, 0);
                }
                else
                {
                    if (sourceTile != null)
                    {
                        if (sourceTile.FactionIndex == currentFaction && sourceTile.activeCannon && sourceTile.shells < 9)
                            IngameHUD.iconPanels.addIcon(eIcons.build_ammo_usable, sourceTile.position, sourceTile.TileIndex);
                        else
                            ClearIcon(sourceTile);
                    }

                    sourceTile = tile;
                    bool fit = sourceTile.FactionIndex == currentFaction && sourceTile.activeCannon && sourceTile.shells < 9;
                    ShowBuildAmmo(sourceTile, fit);

                    maxCount = Mathf.Min(currentMoney / shellPrice, 9 - sourceTile.shells);

                    if (fit)
                        ShowSlider(maxCount, 0, 1, sourceTile.position);
                    else
                        HideSlider();
                }
                break;

            case ActionTypes.BuildSoldiers:
                if (tile == sourceTile && sourceTile.FactionIndex == currentFaction && sourceTile.activeBarrack && sourceTile.walkers < 16 && sourceTile.builtWalkersInTurn < 8)
                {
                    DoAction(ActualAction, (int)ingameHUD.Picker.SelectedNumber, sourceTile.TileIndex, 0);
                }
                else
                {
                    if (sourceTile != null)
                    {
                        if (sourceTile.FactionIndex == currentFaction && sourceTile.activeBarrack && sourceTile.walkers < 16 && sourceTile.builtWalkersInTurn < 8)
                            IngameHUD.iconPanels.addIcon(eIcons.build_walker_usable, sourceTile.position, sourceTile.TileIndex);
                        else
                            ClearIcon(sourceTile);
                    }

                    sourceTile = tile;
                    bool fit = sourceTile.FactionIndex == currentFaction && sourceTile.activeBarrack && sourceTile.walkers < 16 && sourceTile.builtWalkersInTurn < 8;
                    ShowBuildWalker(sourceTile, fit);

                    maxCount = Mathf.Min(16 - sourceTile.walkers, 8 - sourceTile.builtWalkersInTurn, currentMoney / walkerPrice);

                    if (fit)
                        ShowSlider(maxCount, 0, 1, sourceTile.position);
                    else
                        HideSlider();
                }
                break;

            case ActionTypes.MoveSoldiers:
            case ActionTypes.UseTaxi:
                if (sourceTile == null)
                {
                    if (tile.FactionIndex == currentFaction && tile.activeWalkers > 0)
                    {
                        sourceTile = tile;
                        PlayerState p = PlayerInfos.GetCurrentPlayer().GetCurrentState();
                        if (p.NumActiveTaxies == 0)
                            ShowWalkerRange(sourceTile);
                        else
                            IngameHUD.iconPanels.addIcon(eIcons.move_walker_source, tile.position, tile.TileIndex);

                        IngameHUD.Cancel.showCancel(true);
                    }
                    else
                    {
                        if (lastHoveredTile != null)
                            ClearIcon(lastHoveredTile);
                        lastHoveredTile = tile;
                        IngameHUD.iconPanels.addIcon(eIcons.move_walker_highlight_red, tile.position, tile.TileIndex);
                    }
                }
                else if (sourceTile == tile)
                {
                    OnCancelTapped();
                }
                else if ((targetTile == null) || (targetTile != tile))
                {
                    Action action = Action.CreateActionMoveSoldiers(1, sourceTile.TileIndex, tile.TileIndex);
                    if (Action.CanExecuteAction(action))//is target on foot reachable?
                    {
                        ActualAction = ActionTypes.MoveSoldiers;
                        if (targetTile != null)
                            ClearIcon(targetTile);

                        ShowWalkerTarget(tile, tile.FactionIndex == sourceTile.FactionIndex);
                        HideArrow();

                        targetTile = tile;
                        maxCount = sourceTile.activeWalkers;
                        count = 1;

                        if (tile.FactionIndex == sourceTile.FactionIndex)
                        {
                            maxCount = Mathf.Min(maxCount, 16 - tile.walkers);
                            count = Mathf.Min(1, (16 - tile.walkers));
                        }
                        else
                        {
                            recommendedCount = tile.walkers;
                        }
                        ShowSlider(maxCount, recommendedCount, count, tile.position);
                    }
                    else
                    {
                        action = Action.CreateActionUseTaxi(1, sourceTile.TileIndex, tile.TileIndex);
                        if (Action.CanExecuteAction(action)) //is target reachable with a taxi?
                        {
                            ActualAction = ActionTypes.UseTaxi;
                            if (targetTile != null)
                                ClearIcon(targetTile);

                            ShowWalkerTarget(tile, tile.FactionIndex == sourceTile.FactionIndex);
                            SetupArrow(sourceTile, tile);

                            targetTile = tile;
                            maxCount = sourceTile.activeWalkers;
                            if (tile.FactionIndex == sourceTile.FactionIndex)
                            {
                                maxCount = Mathf.Min(maxCount, 16 - tile.walkers);
                                count = Mathf.Min(1, (16 - tile.walkers));
                            }
                            else
                            {
                                recommendedCount = tile.walkers;
                            }
                            count = maxCount;
                            ShowSlider(maxCount, recommendedCount, count, tile.position);
                        }
                        else
                        {
                            OnCancelTapped();
                        }
                    }
                }
                else if (targetTile == tile)
                {
                    DoAction(ActualAction, (int)ingameHUD.Picker.SelectedNumber, sourceTile.TileIndex, targetTile.TileIndex);
                }
                break;

            case ActionTypes.UseShells:
                if (sourceTile == null)
                {
                    if (tile.FactionIndex == currentFaction && tile.activeCannon && tile.activeShells > 0)
                    {
                        sourceTile = tile;
                        ShowSelectedCannonRange(sourceTile);
                    }
                }
                else if (sourceTile == tile)
                {
                    OnCancelTapped();
                }
                else if ((targetTile == null) || (targetTile != tile))
                {
                    Action action = Action.CreateActionUseShells(1, sourceTile.TileIndex, tile.TileIndex);
                    if (Action.CanExecuteAction(action))
                    {
                        targetTile = tile;
                        ClearIcons();
                        ShowSelectedCannonRange(sourceTile);
                        if (targetTile.layers == 1)
                            ShowChain(targetTile);

                        IngameHUD.iconPanels.addIcon(eIcons.fire_cannon_goal, targetTile.position, targetTile.TileIndex, true);
                    }
                }
                else if (targetTile == tile)
                {
                    Action action = Action.CreateActionUseShells(1, sourceTile.TileIndex, tile.TileIndex);
                    if (Action.CanExecuteAction(action))
                    {
                        if (capturedCannons.Contains(sourceTile.TileIndex))
                            Achievements.TestAchievement(eAchievementType.WithCannonYouCan, 1);

                        DoAction(ActualAction, 1, sourceTile.TileIndex, targetTile.TileIndex);
                    }
                }
                break;

            case ActionTypes.PowerHarvest:
                if (tile == sourceTile && sourceTile.FactionIndex == currentFaction && sourceTile.activeHarvester)
                {
                    DoAction(ActualAction, sourceTile.TileIndex);
                }
                else
                {
                    ClearIcons();
                    sourceTile = tile;
                    if (tile.FactionIndex == currentFaction && tile.activeHarvester)
                    {
                        var neighbours = GetConnectedTiles(sourceTile.TileIndex);
                        foreach (Tile neighbour in neighbours)
                        {
                            if (neighbour.layers == 1)
                                ShowChain(neighbour);

                            IngameHUD.iconPanels.addIcon(eIcons.self_destruct_damage, neighbour.position, neighbour.TileIndex);
                        }
                    }

                    bool fits = tile.FactionIndex == currentFaction && tile.activeHarvester;
                    IngameHUD.iconPanels.addIcon(fits ? eIcons.self_destruct_highlight : eIcons.self_destruct_highlight_red, tile.position, tile.TileIndex, fits);
                }
                break;

            case ActionTypes.EndTurn:
            case ActionTypes.EnumEnd:
                Debug.LogWarning("Invalid actiontype!");
                break;

            default:
                ActualAction = defaultAction;
                sourceTile = targetTile = null;
                ClearIcons();
                break;
        }
    }

    /// <summary>
    /// PC action bar callback. It is refused while actions are running or cannon-range view is on.
    /// Otherwise the selection, picker and counts are reset and candidate tiles and prices for the
    /// chosen action are shown. BuildTaxies executes at once and returns to defaultAction.
    /// </summary>
    private void OnActionSelected(ActionTypes action)
    {
        if (actionManager.IsRunning)
        {
            IngameHUD.ActionPc.Deselect();
            IngameHUD.Cancel.showCancel(false);
            return;
        }

        // In cannon-range view the bar is deselected, but the cancel button stays visible so the
        // view can be left.
        if (showCannonRange)
        {
            IngameHUD.ActionPc.Deselect();
            IngameHUD.Cancel.showCancel(true);
            return;
        }

        if (action == ActionTypes.Cancel)
        {
            OnCancelTapped();
            return;
        }

        ActualAction = action;
        ClearIcons();

        HideSlider();

        sourceTile = targetTile = null;
        count = maxCount = recommendedCount = 0;
        IngameHUD.Cancel.showCancel(true);
        IngameHUD.ActionPc.setPrice(0);
        buyTaxiButton.setTileHeight(0);

        switch (ActualAction)
        {
            case ActionTypes.PowerHarvest:
                ShowActiveHarvesters(PlayerInfos.GetCurrentPlayer().Id);
                break;

            case ActionTypes.BuildSoldiers:
                ShowActiveBarracks(PlayerInfos.GetCurrentPlayer().Id);
                IngameHUD.ActionPc.setPrice(walkerPrice);
                break;

            case ActionTypes.BuildShells:
                ShowActiveCannons(PlayerInfos.GetCurrentPlayer().Id);
                IngameHUD.ActionPc.setPrice(shellPrice);
                break;

            case ActionTypes.UseShells:
                ShowUsableCannons(PlayerInfos.GetCurrentPlayer().Id);
                break;

            case ActionTypes.BuildTaxies:
                OnBuyTaxi();
                IngameHUD.ActionPc.Deselect();
                HideSlider();
                IngameHUD.Cancel.showCancel(false);
                ActualAction = defaultAction;
                break;

            case ActionTypes.BuildCannon:
                IngameHUD.ActionPc.setPrice(cannonPrice);
                break;

            case ActionTypes.BuildBarrack:
                IngameHUD.ActionPc.setPrice(barrackPrice);
                break;

            case ActionTypes.BuildHarvester:
                IngameHUD.ActionPc.setPrice(harvesterPrice);
                break;
        }
    }

    /// <summary>
    /// Resets every selection to defaultAction: the menus are deselected, the picker, icons and
    /// arrow are removed, and cannon-range view is turned off by toggling it.
    /// </summary>
    private void OnCancelTapped()
    {
        if (HudMode != eHudMode.touch)
        {
            ingameHUD.ActionPc.Deselect();
        }
        else
        {
            HideActionModule();
            IngameHUD.ActionInfo.Deselect();
        }

        if (showCannonRange)
        {
            OnCannonRangeTapped();
        }

        HideSlider();
        IngameHUD.Cancel.showCancel(false);
        lastHoveredTile = targetTile = sourceTile = null;
        ClearIcons();
        HideArrow();

        ActualAction = defaultAction;
        buyTaxiButton.setTileHeight(0);
    }

    /// <summary>
    /// Single-tile actions execute with count 1 and target 0.
    /// </summary>
    private void DoAction(ActionTypes action, int sourceIdx)
    {
        DoAction(action, 1, sourceIdx, 0);
    }

    /// <summary>
    /// Every executed action ends in OnCancelTapped, so the next input starts with a clean
    /// selection.
    /// </summary>
    private void DoAction(ActionTypes action, int count, int sourceIdx, int targetIdx)
    {
        ExecuteAction(new Action(ActualAction, count, sourceIdx, targetIdx));
        OnCancelTapped();
    }

    /// <summary>
    /// The picker sits 20 units forward of and 2 units below the tile, with the given maximum,
    /// recommendation and preselected value.
    /// </summary>
    private void ShowSlider(int max, int recommended, int selected, Vector3 pos)
    {
        ingameHUD.Picker.setUpPicker(max, recommended);
        ingameHUD.Picker.SelectedNumber = selected;
        ingameHUD.Picker.showPickerAtTile(pos + Vector3.forward * 20 + Vector3.down * 2);
    }

    private void HideSlider()
    {
        ingameHUD.Picker.hidePicker();
    }

    /// <summary>
    /// True when any bit of the given item is set in the global menu mask.
    /// </summary>
    public static bool IsActionUseableInMenu(UseableActionMenuItems action)
    {
        return (Map.UseableActionMenus & action) != 0;
    }

    /// <summary>
    /// Refreshes the PC bar for the active player; nothing happens on the touch HUD or when player
    /// 0 is active. A building is offered only when affordable and the player owns more tiles than
    /// buildings of that kind. With 5 tiles and 5 barracks, BuildBarrack is disabled.
    /// </summary>
    public void SetupActionPcButtons()
    {
        if (HudMode == eHudMode.touch)
            return;

        int playerIdx = WorldState.GetActivePlayerIndex();
        if (playerIdx == 0)
            return;

        int currency = PlayerInfos.Players[playerIdx].GetCurrentState().NumCredits;
        int ownedTileCount = WorldTopoQuery.GetQueryResult(QueryTypePerPlayer.TilesOwnedBy, playerIdx).Size;

        int totalCannonCount = WorldTopoQuery.GetQueryResult(ConstructableType.TotalCannons, playerIdx).Size;
        int totalBarrackCount = WorldTopoQuery.GetQueryResult(ConstructableType.TotalBarracks, playerIdx).Size;
        int totalHarvesterCount = WorldTopoQuery.GetQueryResult(ConstructableType.TotalHarvesters, playerIdx).Size;

        ingameHUD.ActionPc.setAction(ActionTypes.BuildHarvester, IsActionUseableInMenu(UseableActionMenuItems.BuildHarvester) && currency >= harvesterPrice && ownedTileCount > totalHarvesterCount);
        ingameHUD.ActionPc.setAction(ActionTypes.PowerHarvest, IsActionUseableInMenu(UseableActionMenuItems.PowerHarvest) && GetQueryResultConstructableTypeActiveHarvesters(factionAssignments[playerIdx]).Count > 0);
        ingameHUD.ActionPc.setAction(ActionTypes.BuildCannon, IsActionUseableInMenu(UseableActionMenuItems.BuildCannon) && currency >= cannonPrice && ownedTileCount > totalCannonCount);
        ingameHUD.ActionPc.setAction(ActionTypes.BuildShells, IsActionUseableInMenu(UseableActionMenuItems.BuildShells) && GetQueryResultConstructableTypeActiveCannons(factionAssignments[playerIdx]).Count > 0 && currency >= shellPrice);
        ingameHUD.ActionPc.setAction(ActionTypes.UseShells, IsActionUseableInMenu(UseableActionMenuItems.UseShells) && GetQueryResultConstructableTypeActiveShells(factionAssignments[playerIdx]).Count > 0);
        ingameHUD.ActionPc.setAction(ActionTypes.BuildBarrack, IsActionUseableInMenu(UseableActionMenuItems.BuildBarrack) && currency >= barrackPrice && ownedTileCount > totalBarrackCount);
        ingameHUD.ActionPc.setAction(ActionTypes.BuildSoldiers, IsActionUseableInMenu(UseableActionMenuItems.BuildSoldiers) && GetQueryResultConstructableTypeUsableBarracks(factionAssignments[playerIdx]).Count > 0 && currency >= walkerPrice);
        ingameHUD.ActionPc.setAction(ActionTypes.BuildTaxies, CanBuyTaxi());
    }

    /// <summary>
    /// In a connected multiplayer game the action goes by RPC to every peer. RPCMode.All includes
    /// the sender, so the local copy also arrives through ExecuteRPCAction. Otherwise it is queued
    /// locally.
    /// </summary>
    public void ExecuteAction(Action action)
    {
        if (NativeWrapper.CurrentGameType == GameType.Multi && Network.connections.Length > 0)
            networkView.RPC("ExecuteRPCAction", RPCMode.All, (int)action.ActionType, action.Number, action.SourceTileIndex, action.TargetTileIndex);
        else
            actionManager.AddAction(action);
    }

    /// <summary>
    /// Player ids that reported loading; null after everyone loaded.
    /// </summary>
    List<int> loadedPlayers = new List<int>();

    bool loaded = false;
    public bool IsLoaded()
    {
        return loaded;
    }

    /// <summary>
    /// Reports to the server every 2 seconds until AllPlayerLoaded sets loaded.
    /// </summary>
    public IEnumerator ReportLoaded()
    {
        while (!loaded)
        {
            networkView.RPC("PlayerLoaded", RPCMode.Server, SystemPlayer.PlayerId);
            yield return new WaitForSeconds(2);
        }
    }

    /// <summary>
    /// Set once the player closes the wait popup, so it is not shown again.
    /// </summary>
    bool waitClosed = false;

    void OnPleaseWaitOk()
    {
        waitClosed = true;
        CommonPopupManager.Instance.closePopup();
    }

    /// <summary>
    /// Tracks loaded players until the game starts and shows the wait popup for this peer's own
    /// report. The server starts the game once the distinct ids reach connections plus one
    /// (itself); with 3 clients it needs 4 ids. Until then it relays each report to the other
    /// peers. firstEndTurnCalled is set before the list is dropped, so later reports return at the
    /// top.
    /// </summary>
    [RPC]
    public void PlayerLoaded(int playerId)
    {
        Debug.Log(string.Format("[RPC] - Player loaded: {0}", playerId));

        if (firstEndTurnCalled)
            return;

        if (!loadedPlayers.Contains(playerId))
        {
            loadedPlayers.Add(playerId);
            if (!CommonPopupManager.Instance.IsPopupOpen && !waitClosed && playerId == SystemPlayer.PlayerId)
                CommonPopupManager.Instance.throwErrorPopup(Localizer.Localize("Label_WaitForOthers"), OnPleaseWaitOk);
        }

        if (Network.isServer)
        {
            if (loadedPlayers.Count >= Network.connections.Length + 1 && !firstEndTurnCalled)
            {
                CommonPopupManager.Instance.closePopup();
                firstEndTurnCalled = true;
                loadedPlayers.Clear();
                loadedPlayers = null;

                networkView.RPC("AllPlayerLoaded", RPCMode.Others);
                AllPlayerLoaded();
            }
            else
            {
                networkView.RPC("PlayerLoaded", RPCMode.Others, playerId);
                if (playerId == SystemPlayer.PlayerId)
                {
                    CommonPopupManager.Instance.throwErrorPopup(Localizer.Localize("Label_WaitForOthers"), OnPleaseWaitOk);
                }
            }
        }
    }

    /// <summary>
    /// Runs on every peer when loading completes. The server sends the first EndTurn that starts
    /// play. Each peer starts the turn timer, initialises the HUD and, when its ratings are
    /// current, broadcasts each rating entry to every peer.
    /// </summary>
    [RPC]
    private void AllPlayerLoaded()
    {
        Debug.Log(string.Format("[RPC] - All Player Loaded"));

        if (loadedPlayers != null)
        {
            loadedPlayers.Clear();
            loadedPlayers = null;
        }

        loaded = true;

        if (Network.isServer)
            ExecuteAction(Action.CreateActionEndTurn());

        TurnTimer.StartTurn();

        actualMap.InitHUD();

        if (SystemPlayer.PlayerRatingUpToDate)
        {
            for (int i = 0; i < SystemPlayer.Rating.Ratings.Length; ++i)
            {
                PlayerRating rating = SystemPlayer.Rating.Ratings[i];
                networkView.RPC("SetRanking", RPCMode.All, SystemPlayer.PlayerId, i, rating.Rating, rating.Confidence, rating.MatchesPlayed);
            }
        }

        CommonPopupManager.Instance.closePopup();
    }

    /// <summary>
    /// Stores one rating entry received from a peer. Unknown player indexes and out-of-range types
    /// are ignored, and a missing rating group is created first.
    /// </summary>
    [RPC]
    private void SetRanking(int playerId, int type, int rating, int confidence, int matchesPlayed)
    {
        Debug.Log(string.Format("[RPC] SetRanking playerId: {0} type: {1} rating: {2} confidence: {3} matchesPlayed: {4}", playerId, type, rating, confidence, matchesPlayed));
        if (!IsKnownPlayerIndex(playerId))
            return;

        if (PlayerInfos.Players[playerId].Rating == null)
            PlayerInfos.Players[playerId].Rating = new RatingGroup();

        PlayerRating[] ratings = PlayerInfos.Players[playerId].Rating.Ratings;
        if (ratings == null || type < 0 || type >= ratings.Length)
            return;

        ratings[type] = new PlayerRating(playerId, rating, confidence, matchesPlayed);
    }

    /// <summary>
    /// True only for an index inside PlayerInfos.Players that refers to a player.
    /// </summary>
    private static bool IsKnownPlayerIndex(int id)
    {
        return PlayerInfos.Players != null && id >= 0 && id < PlayerInfos.Players.Length && PlayerInfos.Players[id] != null;
    }

    /// <summary>
    /// Queues a networked action on this peer. Actions that arrive after a winner is known are
    /// dropped.
    /// </summary>
    [RPC]
    private void ExecuteRPCAction(int type, int num, int source, int target)
    {
        if (Debug.isDebugBuild)
            Debug.Log(string.Format("[RPC] ExecuteRPCAction({0}, {1}, {2}, {3})", (ActionTypes)type, num, source, target));

        if (winner > 0)
            return;

        actionManager.AddAction(new Action((ActionTypes)type, num, source, target));
    }

    /// <summary>
    /// Sent to every peer when reconnection completes. It closes the resync popup and repeats the
    /// end-turn refresh so play resumes.
    /// </summary>
    [RPC]
    private void ContinueGame()
    {
        Debug.Log(string.Format("[RPC] ContinueGame"));
        CommonPopupManager.Instance.closePopup();
        OnEndTurnExecuted();
    }

    /// <summary>
    /// Handles a peer leaving. A server ignores a message about itself. A player still alive
    /// becomes a Skilled AI and a popup tells everyone. On a client, or when one net player
    /// remains, play continues: if it was the leaver's turn, OnEndTurnExecuted is run after 3.3
    /// seconds, and if loading had not finished it is completed locally. A spectator left with
    /// nothing to watch gets the results list.
    /// </summary>
    [RPC]
    private void RemovePlayer(NetworkPlayer removedPlayer, bool isServer)
    {
        Debug.Log(string.Format("[RPC] Remove Player from {0} isServer: {1}", removedPlayer.ipAddress, isServer));

        if (Network.isServer && Network.player == removedPlayer)
            return;

        // Computed before the leaver's HasPlayer is cleared.
        bool nothingLeftToWatch = SystemPlayer.GetPlayerInfo().IsSpectator && PlayerInfos.GetActiveNetPlayerNoSpectatorCount() == 0;

        int idx = PlayerInfos.GetPlayerPrefWithConnection(removedPlayer);
        Player player = PlayerInfos.Players[idx];
        player.HasPlayer = false;

        if (player.IsAlive)
        {
            player.IsAi = true;
            player.Difficulty = DifficultyLevel.Skilled;
            WorldState.SetPlayerDifficultyLevel(player.Id, player.Difficulty);
            int activeNumPlayers = PlayerInfos.GetActiveNetPlayerCount();
            CommonPopupManager.Instance.throwSingleTextPopup(Localizer.Localize("Label_PlayerRemovedFromGame", "[Player]", player.Name), 1.5f);
            CommonPopupManager.Instance.addBackgroundTapWatcher(OnPopupTapped);
            Debug.Log(string.Format("isServer: {0} activeNetPlayers: {1} activePlayerIdx: {2} player.Id: {3}", isServer, activeNumPlayers, WorldState.GetActivePlayerIndex(), player.Id));

            if (!isServer || activeNumPlayers == 1)
            {
                if (!nothingLeftToWatch)
                {
                    if (WorldState.GetActivePlayerIndex() == player.Id)
                    {
                        StartCoroutine(CallOnEndTurnExecuted());
                        return;
                    }
                    else
                    {
                        if (!loaded)
                        {
                            AllPlayerLoaded();
                            return;
                        }
                    }
                }
            }
        }

        if (nothingLeftToWatch)
        {
            var multiResults = IngameHUD.createMultiResults();
            multiResults.setDataAndShow(GetPlayersSortedByGameOverRank());
            multiResults.OnSetup += delegate(MultiResults sender)
            {
                if (NativeWrapper.CurrentGameType == GameType.Custom)
                    sender.setToPlayAgain();
            };
        }
    }

    /// <summary>
    /// Records a peer's new connection after host migration. The post-increment compares the count
    /// from before the call. With targetPlayerCount 2, the third call broadcasts every known
    /// connection to the others; the server's own call from OnServerInitialized counts as one.
    /// </summary>
    [RPC]
    private void RefreshPlayer(int id, NetworkPlayer newPlayer)
    {
        Debug.Log(string.Format("[RPC] RefreshPlayer({0}, {1})", id, newPlayer));

        if (!IsKnownPlayerIndex(id))
            return;

        PlayerInfos.Players[id].NetPlayer = newPlayer;

        if (Network.isServer)
        {
            if (RefreshedPlayerCount++ == targetPlayerCount)
            {
                foreach (Player player in PlayerInfos.Players)
                {
                    if (player != null && player.HasPlayer)
                        networkView.RPC("RefreshPlayer", RPCMode.Others, player.Id, player.NetPlayer);
                }
            }
        }
    }

    /// <summary>
    /// Marks a player as spectator on this peer; unknown indexes are ignored.
    /// </summary>
    [RPC]
    private void SetAsSpectator(int id)
    {
        if (!IsKnownPlayerIndex(id))
            return;

        PlayerInfos.Players[id].IsSpectator = true;
    }

    private void OnPopupTapped()
    {
        CommonPopupManager.Instance.closePopup();
    }

    private IEnumerator CallOnEndTurnExecuted()
    {
        Debug.Log(string.Format("CallOnEndTurnExecuted"));
        yield return new WaitForSeconds(3.3f);
        OnEndTurnExecuted();
    }

    /// <summary>
    /// Announces to every peer, this one included, that the system player now spectates.
    /// </summary>
    public void SetMeAsSpectator()
    {
        Debug.Log(string.Format("SetMeAsSpectator"));
        if (NativeWrapper.CurrentGameType == GameType.Multi)
            networkView.RPC("SetAsSpectator", RPCMode.All, SystemPlayer.PlayerId);
    }

    /// <summary>
    /// Only a server announces its own removal to the others.
    /// </summary>
    public void RemoveMe()
    {
        if (NativeWrapper.CurrentGameType == GameType.Multi && Network.isServer)
            networkView.RPC("RemovePlayer", RPCMode.Others, Network.player, Network.isServer);
    }

    /// <summary>
    /// Host migration step. Candidates are tried in active net player order. If the candidate is
    /// this peer, it hosts; otherwise it searches for the candidate's host. The post-increment
    /// compares the previous value, so starting from -1 the first call checks -1 and then uses
    /// candidate 0. Running out of candidates shows the resync failure popup, which returns to the
    /// main menu.
    /// </summary>
    private void NextBPlanState()
    {
        if (nextNetworkPlayer++ >= PlayerInfos.GetActiveNetPlayerCount())
        {
            Debug.Log(string.Format("NextBPlanState() - nextNetworkPlayer: {0}", nextNetworkPlayer));
            CommonPopupManager.Instance.closePopup();
            CommonPopupManager.Instance.throwErrorPopup(Localizer.Localize("Label_ResyncFailed"), OnSyncFailedErrorPopup);
            return;
        }

        int idx = PlayerInfos.GetNextActiveNetPlayer(nextNetworkPlayer);
        Debug.Log(string.Format("NextBPlanState() idx: {0} nextNetworkPlayer: {1}", idx, nextNetworkPlayer));
        var nextPlayer = PlayerInfos.Players[idx];
        Debug.Log(string.Format("nextPlayer.id: {0} SystemPlayer.PlayerId: {1}", nextPlayer.Id, SystemPlayer.PlayerId));

        if (nextPlayer.Id == SystemPlayer.PlayerId)
        {
            StartCoroutine(CreateServer());
        }
        else
        {
            StartCoroutine(RefreshHostList());
        }
    }

    /// <summary>
    /// Starts a server for the expected peers on a random port from 44444 to 54443, using NAT when
    /// there is no public address. It registers under a type name built from NetworkMasterGUID with
    /// a random hex game name, so other peers can find it.
    /// </summary>
    private IEnumerator CreateServer()
    {
        yield return 0;

        Debug.Log(string.Format("CreateServer"));
        playersReconnected = 0;
        Network.InitializeServer(targetPlayerCount, 44444 + UnityEngine.Random.Range(0, 10000), !Network.HavePublicAddress());
        MasterServer.RegisterHost(string.Format("GreedCorp{0}", PlayerInfos.NetworkMasterGUID), UnityEngine.Random.Range(0, int.MaxValue).ToString("X"));
    }

    int iteration;

    /// <summary>
    /// Polls the master server every half second for a host of this game. It connects to the first
    /// host found, or moves to the next candidate after MaxIterations polls.
    /// </summary>
    private IEnumerator RefreshHostList()
    {
        Debug.Log(string.Format("RefreshHostList Begin"));
        yield return 0;
        Debug.Log(string.Format("RefreshHostList"));
        MasterServer.ClearHostList();
        iteration = 0;

        while (true)
        {
            iteration++;
            yield return new WaitForSeconds(0.5f);
            MasterServer.RequestHostList(string.Format("GreedCorp{0}", PlayerInfos.NetworkMasterGUID));
            HostData[] hosts = MasterServer.PollHostList();

            if (hosts != null && hosts.Length > 0)
            {
                Network.Connect(hosts[0]);
                break;
            }

            if (iteration >= MaxIterations)
            {
                NextBPlanState();
                break;
            }
        }
    }

    /// <summary>
    /// Removes the leaver locally and forwards the removal to the remaining peers, unless the only
    /// connection left is the peer that left.
    /// </summary>
    void OnPlayerDisconnected(NetworkPlayer player)
    {
        if (OriginalGameType != GameType.Multi)
            return;

        Debug.Log(string.Format("OnPlayerDisconnected {0}", player));
        RemovePlayer(player, false);
        if (Network.connections.Length > 0)
        {
            if (Network.connections.Length != 1 || Network.connections[0] != player)
                networkView.RPC("RemovePlayer", RPCMode.Others, player, Network.isServer);
        }
    }

    bool leaving;

    /// <summary>
    /// Reacts to losing the server. A deliberate leave, a non-multiplayer game, a decided game, or
    /// this peer being the server all end here. A lost connection shows an error that returns to
    /// the main menu. A clean disconnect shows the results when no non-spectator remains; otherwise
    /// host migration starts, expecting every other active net player (4 active players give 3).
    /// </summary>
    void OnDisconnectedFromServer(NetworkDisconnection disc)
    {
        if (OriginalGameType != GameType.Multi || leaving)
            return;

        Debug.Log(string.Format("OnDisconnectedFromServer: {0} winner: {1}", disc, winner));

        if (winner > 0)
            return;

        if (Network.isServer)
        {
            Debug.Log("Local server connection disconnected");
            return;
        }
        if (disc == NetworkDisconnection.LostConnection)
        {
            Debug.Log("Lost connection to the server");
            CommonPopupManager.Instance.throwErrorPopup(Localizer.Localize("Label_LostConnection"), OnLostConnectionErrorPopup);
        }
        else
        {
            Debug.Log("Successfully diconnected from the server");

            if (PlayerInfos.GetActiveNetPlayerNoSpectatorCount() == 0)
            {
                if (!IngameHUD.HasMultiResults())
                {
                    var multiResults = IngameHUD.createMultiResults();
                    multiResults.setDataAndShow(GetPlayersSortedByGameOverRank());
                    multiResults.OnSetup += delegate(MultiResults sender)
                    {
                        if (NativeWrapper.CurrentGameType == GameType.Custom)
                            sender.setToPlayAgain();
                    };
                }
                return;
            }

            targetPlayerCount = PlayerInfos.GetActiveNetPlayerCount() - 1;

            if (targetPlayerCount > 0)
            {
                Debug.Log(string.Format("Trying to reestablish connections. targetPlayerCount: {0}", targetPlayerCount));

                RefreshedPlayerCount = 0;
                NextBPlanState();
                CommonPopupManager.Instance.throwSingleTextPopup(Localizer.Localize("Label_ResyncStarted"), 30);
            }
        }
    }

    /// <summary>
    /// Both error popups close and return to the main menu.
    /// </summary>
    private void OnSyncFailedErrorPopup()
    {
        CommonPopupManager.Instance.closePopup();
        Application.LoadLevel("MainMenu");
    }

    private void OnLostConnectionErrorPopup()
    {
        CommonPopupManager.Instance.closePopup();
        Application.LoadLevel("MainMenu");
    }

    /// <summary>
    /// Counts RefreshPlayer calls on a new server during host migration.
    /// </summary>
    int RefreshedPlayerCount = 0;

    /// <summary>
    /// The new host registers its own connection, which counts toward the refresh total.
    /// </summary>
    void OnServerInitialized()
    {
        if (OriginalGameType != GameType.Multi)
            return;

        Debug.Log("OnServerInitialized");
        RefreshPlayer(SystemPlayer.PlayerId, Network.player);
    }

    /// <summary>
    /// Reconnect progress. nextNetworkPlayer starts at -1 so the first NextBPlanState call picks
    /// candidate 0.
    /// </summary>
    int playersReconnected;
    int targetPlayerCount;
    int nextNetworkPlayer = -1;

    /// <summary>
    /// Once all expected peers reconnect to the new host, every peer receives ContinueGame.
    /// </summary>
    void OnPlayerConnected(NetworkPlayer connectedPlayer)
    {
        if (OriginalGameType != GameType.Multi)
            return;

        Debug.Log(string.Format("OnPlayerConnected - Player: {0}, Players Reconnected: {1}/{2}", connectedPlayer, ++playersReconnected, targetPlayerCount));

        if (playersReconnected == targetPlayerCount)
            networkView.RPC("ContinueGame", RPCMode.All);
    }

    /// <summary>
    /// A client announces its new connection locally and to the other peers.
    /// </summary>
    void OnConnectedToServer()
    {
        if (OriginalGameType != GameType.Multi)
            return;

        Debug.Log("OnConnectedToServer");
        RefreshPlayer(SystemPlayer.PlayerId, Network.player);
        networkView.RPC("RefreshPlayer", RPCMode.Others, SystemPlayer.PlayerId, Network.player);
    }

    /// <summary>
    /// A failed connection attempt searches the host list again.
    /// </summary>
    void OnFailedToConnect(NetworkConnectionError error)
    {
        if (OriginalGameType != GameType.Multi)
            return;

        Debug.Log(string.Format("OnFailedToConnect - error: {0}", error));
        StartCoroutine(RefreshHostList());
    }

    void OnFailedToConnectToMasterServer(NetworkConnectionError error)
    {
        if (OriginalGameType != GameType.Multi)
            return;

        Debug.Log(string.Format("OnFailedToConnectToMasterServer - error: {0}", error));
    }

    void OnMasterServerEvent(MasterServerEvent ev)
    {
        if (OriginalGameType != GameType.Multi)
            return;

        Debug.Log(string.Format("OnMasterServerEvent - event: {0}", ev));
    }

    /// <summary>
    /// A taxi can be bought when the menu allows it and a local player is active. That player must
    /// own fewer than 3 taxis, have at least one active barrack and have at least taxiPrice (50)
    /// credits.
    /// </summary>
    public bool CanBuyTaxi()
    {
        if (!IsActionUseableInMenu(UseableActionMenuItems.BuildTaxies))
            return false;

        Player player = PlayerInfos.GetCurrentPlayer();
        if (player == null || !PlayerInfos.IsCurrentPlayerLocal())
            return false;

        if (player.GetCurrentState().NumTotalTaxies >= 3)
            return false;

        var tiles = GetQueryResultConstructableTypeActiveBarracks(factionAssignments[player.Id]);
        if (tiles.Count > 0)
        {
            if (WorldState.GetPlayerState(player.Id).NumCredits >= taxiPrice)
                return true;
        }
        return false;
    }

    /// <summary>
    /// State of one running layer-drop animation. needParticle and needBreak are one-shot flags for
    /// harvest drops, cleared once their moment passes.
    /// </summary>
    private class TileAnim
    {
        public Tile tile;
        public float startTime;
        public AnimationCurve animationCurve;
        public bool harvest;
        public bool needParticle;
        public bool needBreak;

        public TileAnim()
        {

        }

    }

    /// <summary>
    /// Runs the native AI calculation on a BackgroundWorker and exposes flags that Checker polls
    /// from the main thread. The worker is created on first use and reused.
    /// </summary>
    private class CalculateAIThread
    {
        private Thread CalculateThread;
        private BackgroundWorker worker;

        public bool IsReady { get; private set; }
        public int ActionCount { get; private set; }
        public bool IsWorking { get; private set; }

        public void Start()
        {
            IsReady = false;
            // Tutorials calculate synchronously, so IsReady is already true when Checker first
            // polls.
            if (NativeWrapper.CurrentGameType != GameType.Tutorial)
            {
                if (worker == null)
                {
                    worker = new BackgroundWorker();
                    worker.DoWork += Calculate;
                }
                worker.RunWorkerAsync();
            }
            else
            {
                Calculate(null, new DoWorkEventArgs(null));
            }
        }

        private void Calculate(object sender, DoWorkEventArgs args)
        {
            IsWorking = true;
            ActionCount = NativeWrapper.CalculateAIMoves();
            IsWorking = false;
            IsReady = true;
        }
    }

    /// <summary>
    /// Minimum seconds between mesh uploads, about 1/24.
    /// </summary>
    public static float meshUpdateTime = 0.0416667f;
    private float lastMeshUpdate;

    /// <summary>
    /// Advances drop animations from the end of the list so removals don't skip entries. Flagged
    /// mesh arrays are uploaded at most once per meshUpdateTime; the flags stay set until then, so
    /// changes made between uploads go out together.
    /// </summary>
    void Update()
    {
        if (tileAnims.Count > 0)
        {
            for (int i = tileAnims.Count - 1; i >= 0; --i)
            {
                if (!PlayTileAnim(tileAnims[i]))
                    tileAnims.RemoveAt(i);
            }
            //Don't update the uvs it causes a freezing effect!
            updateVertices = true;
        }

        if (updateVertices || updateTriangles || updateUVs)
        {
            if (Time.time > lastMeshUpdate + meshUpdateTime)
            {
                lastMeshUpdate = Time.time;

                if (updateVertices)
                    UpdateMapVertices();

                if (updateTriangles)
                    UpdateMapTriangles();

                if (updateUVs)
                    UpdateMapUVs();
            }
        }
    }

    public void drop(Tile tile)
    {
        drop(tile, tileDrop, false);
    }

    List<Transform> collapsingTiles = new List<Transform>();

    /// <summary>
    /// Removes one layer at once and animates the drop from the tile's current position. Example: a
    /// tile with 2 layers goes to 1 and animates, and PlayTileAnim then cracks it. A tile that
    /// reaches 0 layers collapses instead. Null tiles are ignored.
    /// </summary>
    public void drop(Tile tile, AnimationCurve anim, bool harvest)
    {
        if (tile == null)
            return;

        if (--tile.layers > 0)
        {
            tile.lastPosition = tile.position;
            TileAnim tileAnim = new TileAnim();
            tileAnim.tile = tile;
            tileAnim.startTime = Time.time;
            tileAnim.animationCurve = anim;
            tileAnim.harvest = harvest;
            tileAnim.needParticle = true;
            tileAnim.needBreak = true;
            tileAnims.Add(tileAnim);
        }
        else
        {
            StartCoroutine(DropBrokenTile(tile, harvest));
            return;
        }
    }

    /// <summary>
    /// Collapses a tile that lost its last layer. Harvest collapses wait 2.5 seconds first. Its
    /// mesh slot is zeroed so it draws nothing, its labels and icons are removed, and it leaves
    /// map. A broken-tile object takes its place, carrying the tile's building, harvester and
    /// walker models.
    /// </summary>
    private IEnumerator DropBrokenTile(Tile tile, bool harvest)
    {
        if (harvest)
            yield return new WaitForSeconds(2.5f);

        // Zeroing every vertex and triangle index of the slot leaves only degenerate triangles,
        // which is how a tile is hidden inside the shared mesh.
        int vertexOffset = tile.MeshIndex * tileVertices[TILE_NORMAL].Length;
        int triangleOffset = tile.MeshIndex * tileTriangles[TILE_NORMAL].Length;

        for (int v = 0; v < tileVertices[TILE_NORMAL].Length; ++v)
        {
            vertices[vertexOffset + v] = Vector3.zero;
        }
        for (int t = 0; t < tileTriangles[TILE_NORMAL].Length; ++t)
        {
            triangles[triangleOffset + t] = 0;
        }

        updateVertices = true;
        updateTriangles = true;

        tile.gameObject.active = false;

        if (hudInited)
        {
            IngameHUD.labelModule.setWalkerInfo(tile.TileIndex, "", false, false);
            IngameHUD.labelModule.setShellInfo(tile.TileIndex, "");
            IngameHUD.labelModule.setTileHeight(tile.TileIndex, 0);
            IngameHUD.iconPanels.remIcon(tile.TileIndex);
        }

        // The corner choice marks neighbouring spots as taken before the tile leaves map.
        CollapseAnimation cAnim = GetTileCollapseAnimationType(tile, tile.RotationCount);

        map.Remove(tile.TileIndex);

        particleManager.PlayTileCollapseParticle(tile);

        Transform brokenTilePrefab = BrokenTiles[tile.FactionIndex];
        Transform brokenTile = Instantiate(brokenTilePrefab, tile.position, Quaternion.identity) as Transform;

        brokenTile.parent = this.gameObject.transform;
        brokenTile.gameObject.name = "BrokenTile " + tile.TileIndex + " (" + tile.Row + ":" + tile.Column + ")";
        brokenTile.GetComponent<SelfDestruction>().tileIndex = tile.TileIndex;

        collapsingTiles.Add(brokenTile);

        // With detailed fog the broken tile copies the board's sun and fog colours, so it matches
        // the scene lighting.
        Shader sh = GfxSettings.DetailedFog ? Shader.Find("TileFogShadow") : Shader.Find("Mobile/Diffuse");
        Color sunColor = Color.black;
        Color fogColor = Color.black;
        if (GfxSettings.DetailedFog)
        {
            sunColor = renderer.material.GetColor("_SunColor");
            fogColor = renderer.material.GetColor("_FogColor");
        }
        foreach (Renderer r in brokenTile.gameObject.GetComponentsInChildren<Renderer>())
        {
            r.material = tileMaterials[((int)currentMapInfo.VisualTheme * 2) + 1];
            r.material.shader = sh;
            if (GfxSettings.DetailedFog)
            {
                r.material.SetColor("_SunColor", sunColor);
                r.material.SetColor("_FogColor", fogColor);
            }
        }

        // Models moved onto the broken tile use the TileFog shader under detailed fog. Their
        // "blob" children are hidden.
        sh = GfxSettings.DetailedFog ? Shader.Find("TileFog") : Shader.Find("Mobile/Diffuse");
        if (tile.cannonbarrackTransform.GetChildCount() > 0)
        {
            Transform objTransform = tile.cannonbarrackTransform.GetChild(0);
            Transform root = Tile.GetChild(brokenTile, "cannonbarrack_TRANSFORM");
            objTransform.parent = root;
            objTransform.localPosition = Vector3.zero;
            foreach (Renderer r in root.gameObject.GetComponentsInChildren<Renderer>())
            {
                if (r.gameObject.transform.name == "blob")
                    r.gameObject.active = false;
                else if (GfxSettings.DetailedFog)
                {
                    r.material.shader = sh;
                    r.material.SetColor("_SunColor", sunColor);
                    r.material.SetColor("_FogColor", fogColor);
                }
            }
        }

        if (tile.harvesterTransform.GetChildCount() > 0)
        {
            Transform objTransform = tile.harvesterTransform.GetChild(0);
            Transform root = Tile.GetChild(brokenTile, "harvester_TRANSFORM");
            objTransform.parent = root;
            objTransform.localPosition = Vector3.zero;
            foreach (Renderer r in root.gameObject.GetComponentsInChildren<Renderer>())
            {
                if (r.gameObject.transform.name == "blob")
                    r.gameObject.active = false;
                else if (GfxSettings.DetailedFog)
                {
                    r.material.shader = sh;
                    r.material.SetColor("_SunColor", sunColor);
                    r.material.SetColor("_FogColor", fogColor);
                }
            }
        }

        if (tile.walkerTransform.GetChildCount() > 0)
        {
            Transform objTransform = tile.walkerTransform.GetChild(0);
            Transform root = Tile.GetChild(brokenTile, "walker_TRANSFORM");
            objTransform.parent = root;
            objTransform.localPosition = Vector3.zero;
            foreach (Renderer r in root.gameObject.GetComponentsInChildren<Renderer>())
            {
                if (r.gameObject.transform.name == "blob")
                    r.gameObject.active = false;
                else if (GfxSettings.DetailedFog)
                {
                    r.material.shader = sh;
                    r.material.SetColor("_SunColor", sunColor);
                    r.material.SetColor("_FogColor", fogColor);
                }
            }
        }

        // The original tile object is destroyed a tenth of a second later, after its models have
        // been moved.
        yield return new WaitForSeconds(0.1f);

        Destroy(tile.gameObject);

        PlayAnimation(brokenTile, GetTileCollapseAnimationName(cAnim.AnimationType));
        BlendAnimation(brokenTile, GetTileCollapseObjectAnimationName(cAnim.AnimationType));

        IngameSoundManager.Instance.PlayRandomSideCollapse(brokenTile.gameObject);
        endTurnButton.setWarFounds(WorldStateQuery.GetIncome());
    }

    /// <summary>
    /// Drops the tile's labels, forgets the collapsing object and removes the map entry if it is
    /// still present.
    /// </summary>
    public void RemoveTile(int tileIndex, Transform tr)
    {
        if (hudInited) IngameHUD.labelModule.removeInfo(tileIndex);
        if (collapsingTiles.Contains(tr))
            collapsingTiles.Remove(tr);

        if (map.ContainsKey(tileIndex))
            map.Remove(tileIndex);
    }

    /// <summary>
    /// Only tiles down to one layer switch to the cracked half of the texture, with a collapse
    /// particle; the UV upload waits for Update.
    /// </summary>
    private void CrackTile(Tile tile)
    {
        if (tile.layers > 1)
            return;

        for (int i = 0; i < tileVertices[TILE_NORMAL].Length; ++i)
        {
            uvs[tile.MeshIndex * tileVertices[TILE_NORMAL].Length + i] = tileUVs[TILE_CRACKED][tile.FactionIndex, i];
        }

        particleManager.PlayTileCollapseParticle(tile);

        updateUVs = true;
    }

    /// <summary>
    /// Moves a tile to another faction by swapping its UVs for the new faction's texture region.
    /// Vegetation is removed when the tile leaves neutral and grown again when it becomes neutral.
    /// Buildings are rebuilt inactive in the new faction's prefabs, and walkers are removed for the
    /// caller to place new ones. Nothing happens when the faction is unchanged.
    /// </summary>
    public void ChangeOwner(Tile tile, int faction, bool needParticle)
    {
        if (faction == tile.FactionIndex)
            return;

        int tileIndex = tile.layers > 1 ? Map.TILE_NORMAL : Map.TILE_CRACKED;

        for (int i = 0; i < tileVertices[TILE_NORMAL].Length; ++i)
            uvs[tile.MeshIndex * tileVertices[TILE_NORMAL].Length + i] = tileUVs[tileIndex][faction, i];

        if (tile.FactionIndex == FACTION_NEUTRAL)
        {
            for (int i = 0; i < 10; ++i)
            {
                if (tile.flowerTransforms[i].childCount != 0)
                    Destroy(tile.flowerTransforms[i].GetChild(0).gameObject);
                if (tile.plantTransforms[i].childCount != 0)
                    Destroy(tile.plantTransforms[i].GetChild(0).gameObject);
                if (tile.rockTransforms[i].childCount != 0)
                    Destroy(tile.rockTransforms[i].GetChild(0).gameObject);
                if (tile.treeTransforms[i].childCount != 0)
                    Destroy(tile.treeTransforms[i].GetChild(0).gameObject);
            }
        }
        else if (faction == FACTION_NEUTRAL)
        {
            AddVegetation(tile, currentMapInfo.VisualTheme);
        }

        // Campaign tracking: a cannon with shells taken by the system player is recorded, and a
        // recorded cannon the system player loses is forgotten.
        if (NativeWrapper.CurrentGameType == GameType.Campaign)
        {
            if (faction == factionAssignments[SystemPlayer.PlayerId] && tile.hasCannon && tile.shells > 0)
                capturedCannons.Add(tile.TileIndex);

            if (tile.FactionIndex == factionAssignments[SystemPlayer.PlayerId] && capturedCannons.Contains(tile.TileIndex))
                capturedCannons.Remove(tile.TileIndex);
        }

        tile.FactionIndex = faction;
        updateUVs = true;

        if (faction != FACTION_NEUTRAL && needParticle)
            particleManager.PlayTakeoverParticle(tile);

        if (tile.hasBarrack && tile.hasCannon)
        {
            RemCannonBarrack(tile);
            if (faction != FACTION_NEUTRAL)
                AddCannonBarrack(tile, false, false);
        }
        else if (tile.hasBarrack)
        {
            RemBarrack(tile);
            if (faction != FACTION_NEUTRAL)
                AddBarrack(tile, false);
        }
        else if (tile.hasCannon)
        {
            RemCannon(tile);
            if (faction != FACTION_NEUTRAL)
                AddCannon(tile, false);
        }
        if (tile.hasHarvester)
        {
            RemHarvester(tile);
            if (faction != FACTION_NEUTRAL)
                AddHarvester(tile, false);
        }
        if (tile.walkers > 0)
        {
            RemAllWalkers(tile);
        }
    }

    /// <summary>
    /// Adding a barrack to a cannon tile swaps the cannon model for the combined one. The cannon's
    /// active flag is saved and restored around that swap.
    /// </summary>
    public void AddBarrack(Tile tile, bool active)
    {
        if (tile.FactionIndex == FACTION_NEUTRAL)
            return;

        if (tile.hasCannon)
        {
            bool temp = tile.activeCannon;
            RemCannon(tile);
            AddCannonBarrack(tile, tile.activeCannon, active);
            tile.activeCannon = temp;
        }
        else
        {
            Transform obj = Instantiate(Barracks[tile.FactionIndex - 1]) as Transform;
            obj.parent = tile.cannonbarrackTransform;
            obj.localScale = Vector3.one;
            obj.localPosition = Vector3.zero;

            if (!active)
            {
                SetMaterial(obj, inactiveMaterial);
            }
        }

        tile.hasBarrack = true;
        tile.activeBarrack = active;
    }

    /// <summary>
    /// Adding a cannon to a barrack tile swaps in the combined model and keeps the barrack's active
    /// flag.
    /// </summary>
    public void AddCannon(Tile tile, bool active)
    {
        if (tile.FactionIndex == FACTION_NEUTRAL)
            return;

        if (tile.hasBarrack)
        {
            RemBarrack(tile);
            AddCannonBarrack(tile, active, tile.activeBarrack);
        }
        else
        {
            Transform obj = Instantiate(Cannons[tile.FactionIndex - 1]) as Transform;
            obj.parent = tile.cannonbarrackTransform;
            obj.localScale = Vector3.one;
            obj.localPosition = Vector3.zero;
            if (!active)
            {
                SetMaterial(obj, inactiveMaterial);
            }
        }

        tile.hasCannon = true;
        tile.activeCannon = active;
    }

    /// <summary>
    /// Replaces any single building with the combined model and sets both flags. The model is
    /// greyed only when both parts are inactive; in the mixed cases SetBarrackMaterial and
    /// SetCannonMaterial return early, because the other part's flag differs.
    /// </summary>
    public void AddCannonBarrack(Tile tile, bool activeCannon, bool activeBarrack)
    {
        if (tile.FactionIndex == FACTION_NEUTRAL)
            return;

        if (tile.hasCannon)
            RemCannon(tile);
        if (tile.hasBarrack)
            RemBarrack(tile);

        Transform obj = Instantiate(CannonBarracks[tile.FactionIndex - 1]) as Transform;
        tile.hasBarrack = tile.hasCannon = true;
        tile.activeBarrack = activeBarrack;
        tile.activeCannon = activeCannon;
        obj.parent = tile.cannonbarrackTransform;
        obj.localScale = Vector3.one;
        obj.localPosition = Vector3.zero;
        if (!activeBarrack && !activeCannon)
        {
            SetMaterial(obj, inactiveMaterial);
        }
        else if (!activeBarrack)
        {
            SetBarrackMaterial(tile, activeBarrack);
        }
        else if (!activeCannon)
        {
            SetCannonMaterial(tile, activeCannon);
        }

    }

    /// <summary>
    /// Only one harvester per tile; a second call does nothing. Its first animation clip starts at
    /// once.
    /// </summary>
    public void AddHarvester(Tile tile, bool active)
    {
        if (tile.FactionIndex == FACTION_NEUTRAL || tile.hasHarvester)
            return;

        tile.hasHarvester = true;
        tile.activeHarvester = active;

        Transform obj = Instantiate(Harvesters[tile.FactionIndex - 1]) as Transform;
        obj.parent = tile.harvesterTransform;
        obj.localScale = Vector3.one;
        obj.localPosition = Vector3.zero;

        if (!active)
        {
            SetMaterial(obj, inactiveMaterial);
        }
        PlayAnimation(obj, 0);
    }

    /// <summary>
    /// One walker model stands for any number of walkers. It is created only when the tile had
    /// none. Active walkers animate with a random start; inactive ones are greyed and idle. The
    /// count is added and the label pulses.
    /// </summary>
    public void AddWalkers(Tile tile, int count, bool active)
    {
        if (tile.FactionIndex == FACTION_NEUTRAL || count <= 0)
            return;

        if (tile.walkers == 0)
        {
            Transform obj = Instantiate(Walkers[tile.FactionIndex - 1]) as Transform;
            obj.parent = tile.walkerTransform;
            obj.localScale = Vector3.one;
            obj.localPosition = Walkers[tile.FactionIndex - 1].localPosition;
            if (active)
            {
                PlayAnimation(obj, ANIM_WALKER_ACTIVE, true);
            }
            else
            {
                SetMaterial(obj, inactiveMaterial);
                PlayAnimation(obj, ANIM_WALKER_IDLE);
            }
        }

        tile.walkers += count;
        UpdateWalkerLabel(tile, true);
    }

    public void RemBarrack(Tile tile)
    {
        if (!tile.hasBarrack || tile.FactionIndex == FACTION_NEUTRAL)
            return;

        if (tile.hasCannon)
        {
            RemCannonBarrack(tile);
            AddCannon(tile, tile.activeCannon);
        }
        else
        {
            if (tile.cannonbarrackTransform.GetChildCount() > 0)
                Destroy(tile.cannonbarrackTransform.GetChild(0).gameObject);
        }

        tile.hasBarrack = false;
    }

    public void RemCannon(Tile tile)
    {
        if (!tile.hasCannon || tile.FactionIndex == FACTION_NEUTRAL)
            return;

        if (tile.hasBarrack)
        {
            RemCannonBarrack(tile);
            AddBarrack(tile, tile.activeBarrack);
        }
        else
        {
            if (tile.cannonbarrackTransform.GetChildCount() > 0)
                Destroy(tile.cannonbarrackTransform.GetChild(0).gameObject);
        }

        tile.hasCannon = false;
    }

    public void RemCannonBarrack(Tile tile)
    {
        if (tile.FactionIndex == FACTION_NEUTRAL)
            return;

        tile.hasCannon = tile.hasBarrack = false;

        if (tile.cannonbarrackTransform.GetChildCount() > 0)
            Destroy(tile.cannonbarrackTransform.GetChild(0).gameObject);
    }

    public void RemHarvester(Tile tile)
    {
        if (tile.FactionIndex == FACTION_NEUTRAL)
            return;

        tile.hasHarvester = false;
        tile.activeHarvester = false;

        if (tile.harvesterTransform.GetChildCount() > 0)
            Destroy(tile.harvesterTransform.GetChild(0).gameObject);
    }

    /// <summary>
    /// Example: 5 walkers with 4 active, removing 2, leaves 3 with 3 active. Removing as many as
    /// there are, or more, removes the model.
    /// </summary>
    public void RemWalkers(Tile tile, int count)
    {
        if (tile.FactionIndex == FACTION_NEUTRAL)
            return;

        if (tile.walkers > count)
        {
            tile.walkers -= count;
            if (tile.activeWalkers > tile.walkers)
                tile.activeWalkers = tile.walkers;
        }
        else
        {
            RemAllWalkers(tile);
        }
        UpdateWalkerLabel(tile, true);
    }

    /// <summary>
    /// Clears both counts, destroys the model and clears the label.
    /// </summary>
    public void RemAllWalkers(Tile tile)
    {
        if (tile.FactionIndex == FACTION_NEUTRAL || tile.walkers == 0)
            return;

        tile.walkers = tile.activeWalkers = 0;

        if (tile.walkerTransform.childCount > 0)
            Destroy(tile.walkerTransform.GetChild(0).gameObject);

        UpdateWalkerLabel(tile);
    }

    /// <summary>
    /// Restores the prefab's material and idle animation when active; otherwise greys the model and
    /// stops its animation.
    /// </summary>
    public void SetHarvesterMaterial(Tile tile, bool active)
    {
        if (tile.FactionIndex == FACTION_NEUTRAL || !tile.hasHarvester)
            return;

        tile.activeHarvester = active;

        Transform hTransform = tile.harvesterTransform.GetChild(0);
        Material mat = active ? GetMaterial(Harvesters[tile.FactionIndex - 1]) : inactiveMaterial;
        SetMaterial(hTransform, mat);
        if (active)
            PlayAnimation(hTransform, ANIM_HARVESTER_IDLE);
        else
            hTransform.animation.Stop();
    }

    /// <summary>
    /// The flag is always stored. When the tile also has a cannon, the model's material changes
    /// only if the cannon's flag equals the new value.
    /// </summary>
    public void SetBarrackMaterial(Tile tile, bool active)
    {
        if (tile.FactionIndex == FACTION_NEUTRAL || !tile.hasBarrack)
            return;

        tile.activeBarrack = active;

        Transform bTransform = tile.cannonbarrackTransform.GetChild(0);

        if (tile.hasCannon && tile.activeCannon != active)
            return;

        SetMaterial(bTransform, active ? GetMaterial(Barracks[tile.FactionIndex - 1]) : inactiveMaterial);
    }

    public void SetCannonMaterial(Tile tile, bool active)
    {
        if (tile.FactionIndex == FACTION_NEUTRAL || !tile.hasCannon)
            return;

        tile.activeCannon = active;

        Transform bTransform = tile.cannonbarrackTransform.GetChild(0);
        if (tile.hasBarrack && tile.activeBarrack != active)
            return;

        SetMaterial(bTransform, active ? GetMaterial(Cannons[tile.FactionIndex - 1]) : inactiveMaterial);
    }

    public void SetCannonBarrackMaterial(Tile tile, bool active)
    {
        if (tile.FactionIndex == FACTION_NEUTRAL || !tile.hasCannon || !tile.hasBarrack)
            return;

        tile.activeCannon = active;
        tile.activeBarrack = active;

        Transform bTransform = tile.cannonbarrackTransform.GetChild(0);
        SetMaterial(bTransform, active ? GetMaterial(CannonBarracks[tile.FactionIndex - 1]) : inactiveMaterial);
    }

    /// <summary>
    /// A tile whose count says it has walkers but has no model is logged as an error and left
    /// unchanged.
    /// </summary>
    public void SetWalkerMaterial(Tile tile, bool active)
    {
        if (tile.FactionIndex == FACTION_NEUTRAL || tile.walkers <= 0)
            return;

        if (tile.walkerTransform == null || tile.walkerTransform.childCount == 0)
        {
            Debug.LogError("SetWalkerMaterial " + tile.TileIndex);
            return;
        }
        Transform wTransform = tile.walkerTransform.GetChild(0);
        SetMaterial(wTransform, active ? GetMaterial(Walkers[tile.FactionIndex - 1]) : inactiveMaterial);
        PlayAnimation(wTransform, active ? ANIM_WALKER_ACTIVE : ANIM_WALKER_IDLE, active);
    }

    /// <summary>
    /// Applies the material to the transform and all its descendants, except objects named "blob"
    /// and renderers without materials.
    /// </summary>
    public void SetMaterial(Transform transform, Material material)
    {
        if (transform.renderer != null && transform.renderer.materials.Length > 0 && transform.name != "blob")
            transform.renderer.material = material;

        for (int i = transform.GetChildCount() - 1; i >= 0; --i)
        {
            SetMaterial(transform.GetChild(i), material);
        }
    }

    /// <summary>
    /// Returns the shared material of the last child with a renderer that is not a "blob",
    /// searching from the end; null if there is none.
    /// </summary>
    private Material GetMaterial(Transform tr)
    {
        Material result = null;
        {
            Transform child;
            for (int i = tr.GetChildCount() - 1; i >= 0; --i)
            {
                child = tr.GetChild(i);
                if (child != null && child.renderer != null && child.name != "blob")
                {
                    result = child.renderer.sharedMaterial;
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Updates sun and fog colours on the board and on every broken tile still collapsing.
    /// </summary>
    public void SetTileShaderColor(Color color, Color emisColor, Color fogColor)
    {
        if (this.renderer)
        {
            renderer.material.SetColor("_SunColor", emisColor);
            renderer.material.SetColor("_FogColor", fogColor);
        }
        foreach (Transform tr in collapsingTiles)
        {
            Renderer[] renders = tr.gameObject.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in renders)
            {
                r.material.SetColor("_SunColor", emisColor);
                r.material.SetColor("_FogColor", fogColor);
            }
        }
    }

    public void SetCloudShaderColor(Color color, Color emisColor, Color fogColor)
    {
    }

    /// <summary>
    /// Brings one tile in line with the native state. Missing tiles and tiles with no layers are
    /// skipped. Ownership is changed first, and buildings and walkers present natively are shown
    /// active. The active player's tiles copy their usable counts; other tiles show totals only,
    /// with active counts of 0.
    /// </summary>
    public void UpdateTile(int tileIdx, Player nextLocalPlayer)
    {
        Tile tile = null;

        if (!map.TryGetValue(tileIdx, out tile))
            return;

        TileState tileState = WorldState.GetTileState(tileIdx);

        if (tileState.NumLayers == 0)
            return;


        // NumPlayerIndex must be a key of factionAssignments, that is 0 or a player in the map.
        if (factionAssignments[tileState.NumPlayerIndex] != tile.FactionIndex)
            ChangeOwner(tile, factionAssignments[tileState.NumPlayerIndex], false);


        if (tileState.NumLayers > 0)
        {
            if (tileState.NumTotalBarracks > 0)
                SetBarrackMaterial(tile, true);
            if (tileState.NumTotalCannons > 0)
                SetCannonMaterial(tile, true);
            if (tileState.NumTotalHarvesters > 0)
                SetHarvesterMaterial(tile, true);

            if (tileState.NumTotalSoldiers > 0)
                SetWalkerMaterial(tile, true);

            if (tile.FactionIndex == factionAssignments[WorldState.GetActivePlayerIndex()])
            {
                tile.activeWalkers = tileState.NumActiveSoldiers;
                tile.activeShells = tileState.NumActiveShells;
                tile.builtWalkersInTurn = tileState.NumBuiltSoldiersInTurn;
                tile.walkers = tileState.NumTotalSoldiers;
                tile.shells = tileState.NumTotalShells;
            }
            else
            {
                tile.activeWalkers = 0;
                tile.activeShells = 0;
                tile.builtWalkersInTurn = 0;
                tile.walkers = tileState.NumTotalSoldiers;
                tile.shells = tileState.NumTotalShells;
            }
            UpdateWalkerLabel(tile, nextLocalPlayer, false);
            UpdateShellModule(tile, nextLocalPlayer);
        }
    }

    /// <summary>
    /// Drops one layer from every tile with the player's harvester and from each distinct neighbour
    /// that has none. Adjacent harvester tiles are therefore not counted as each other's
    /// neighbours. Tiles at one layer before the drop are reported through OnTileHarvested. The
    /// return value lists every dropped index, or null for an unknown player.
    /// </summary>
    public List<int> AnimateHarvest(int playerIndex)
    {
        if (!factionAssignments.ContainsKey(playerIndex))
            return null;

        List<Tile> harvester = new List<Tile>();
        List<Tile> neighbours = new List<Tile>();
        List<int> disappearedTiles = new List<int>();
        List<int> changedTiles = new List<int>();

        harvester = GetQueryResultConstructableTypeTotalHarvesters(factionAssignments[playerIndex]);
        foreach (Tile h in harvester)
        {
            List<Tile> n = GetConnectedTiles(h.TileIndex);
            foreach (Tile t in n)
            {
                if (!harvester.Contains(t) && !neighbours.Contains(t))
                    neighbours.Add(t);
            }
        }

        // Harvester tiles drop with tileDrop and neighbours with tileDropNeighbour; both are
        // marked as harvest drops.
        Player activeHarvesterPlayer = PlayerInfos.Players[playerIndex];
        foreach (Tile h in harvester)
        {
            PlayAnimation(h.harvesterTransform.GetChild(0), ANIM_HARVESTER_HARVEST);
            IngameSoundManager.Instance.PlayFactionSoundEffect(activeHarvesterPlayer.Faction, FactionSoundEffects.Harvester_Harvest, h.harvesterTransform.gameObject);
            if (h.layers == 1)
                changedTiles.Add(h.TileIndex);
            drop(h, tileDrop, true);
            disappearedTiles.Add(h.TileIndex);
        }

        foreach (Tile h in neighbours)
        {
            if (h.layers == 1)
                changedTiles.Add(h.TileIndex);
            drop(h, tileDropNeighbour, true);
            disappearedTiles.Add(h.TileIndex);
        }

        Debug.Log("AnimateHarvest - player: " + playerIndex + " tiles: " + harvester.Count + "+" + neighbours.Count);
        CameraAnimControl.Instance.PlayAnimation(string.Format("{0}_camshake_harvest", PlayerInfos.Players[playerIndex].Faction).ToLower());
        if (OnTileHarvested != null)
            OnTileHarvested(changedTiles.ToArray());

        return disappearedTiles;
    }

    /// <summary>
    /// Only an active harvester tile drops, using the power-harvest curve.
    /// </summary>
    public void AnimatePowerharvest(Tile tile)
    {
        if (tile.activeHarvester)
        {
            if (tile.harvesterTransform.childCount > 0)
                PlayAnimation(tile.harvesterTransform.GetChild(0), ANIM_HARVESTER_POWERHARVEST);
            drop(tile, tilePowerharvest, false);
        }
    }

    /// <summary>
    /// Delays each tile's collapse by 0.35 seconds per hex step from the origin plus up to 0.2
    /// seconds at random; a distance of 3 gives 1.05 to 1.25 seconds. During the system player's
    /// turn, losing an enemy tile with units awards LostInTheWave.
    /// </summary>
    public void AnimateChainReaction(Tile tile, List<Tile> tiles)
    {
        bool systemPlayerMode = SystemPlayer.PlayerId == WorldState.GetActivePlayerIndex();
        int currentFaction = factionAssignments[SystemPlayer.PlayerId];
        foreach (Tile t in tiles)
        {
            if (systemPlayerMode && t.FactionIndex != currentFaction)
            {
                if (t.hasCannon || t.hasBarrack || t.hasHarvester || t.walkers > 0)
                    Achievements.TestAchievement(eAchievementType.LostInTheWave, 1);
            }
            StartCoroutine(CollapseTile(t, Distance(tile, t) * 0.35F + Random.Range(0F, 0.2F)));
        }
    }

    private IEnumerator CollapseTile(Tile tile, float time)
    {
        yield return new WaitForSeconds(time);
        drop(tile, tileDropNeighbour, false);
    }

    /// <summary>
    /// Moves walkers in two steps, pick-up then put-down, and then pulses the target's label.
    /// </summary>
    public void MoveSoldiers(Tile sourceTile, Tile targetTile, int walkerCount)
    {
        PickUpSoldiers(sourceTile, walkerCount);
        PutDownSoldiers(sourceTile, targetTile, walkerCount);
        UpdateWalkerLabel(targetTile, true);
    }

    /// <summary>
    /// Usable walkers are reduced first; RemWalkers then keeps the active count no higher than the
    /// total.
    /// </summary>
    public void PickUpSoldiers(Tile sourceTile, int walkerCount)
    {
        sourceTile.activeWalkers -= walkerCount;
        RemWalkers(sourceTile, walkerCount);
        if (sourceTile.activeWalkers == 0)
            ClearIcon(sourceTile);
    }

    /// <summary>
    /// An attack compares attackers with defenders. At least as many attackers capture the tile and
    /// keep the difference: 5 against 3 leaves 2, and 3 against 3 captures an empty tile. Fewer
    /// attackers remove that many defenders: 2 against 5 leaves 3. Moving between own tiles just
    /// adds the walkers.
    /// </summary>
    public void PutDownSoldiers(Tile sourceTile, Tile targetTile, int walkerCount)
    {
        if (sourceTile.FactionIndex != targetTile.FactionIndex)
        {
            int walkersLeft = walkerCount - targetTile.walkers;
            if (walkersLeft >= 0)
            {
                ChangeOwner(targetTile, sourceTile.FactionIndex, true);
                AddWalkers(targetTile, walkersLeft, false);
            }
            else
            {
                RemWalkers(targetTile, walkerCount);
            }
        }
        else
        {
            AddWalkers(targetTile, walkerCount, false);
        }
    }

    /// <summary>
    /// Plays the first clip whose name ends with the given suffix, optionally starting at a random
    /// time. Objects without clips are ignored.
    /// </summary>
    public static void PlayAnimation(Transform transform, string name)
    {
        PlayAnimation(transform, name, false);
    }

    public static void PlayAnimation(Transform transform, string name, bool randomizeStart)
    {
        if (transform.animation.GetClipCount() > 0)
        {
            foreach (AnimationState aS in transform.animation)
            {
                if (aS.name.EndsWith(name))
                {
                    if (randomizeStart)
                        aS.time = Random.Range(0, aS.length);

                    transform.animation.Play(aS.name);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Blends in the first clip whose name ends with the suffix.
    /// </summary>
    public static void BlendAnimation(Transform transform, string name)
    {
        if (transform.animation.GetClipCount() > 0)
        {
            foreach (AnimationState aS in transform.animation)
            {
                if (aS.name.EndsWith(name))
                {
                    transform.animation.Blend(aS.name);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Plays the clip at the given position in the Animation's enumeration order.
    /// </summary>
    public static void PlayAnimation(Transform transform, int animationIndex)
    {
        if (transform.animation.GetClipCount() > 0)
        {
            int i = 0;
            foreach (AnimationState aS in transform.animation)
            {
                if (i++ == animationIndex)
                {
                    transform.animation.Play(aS.name);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Returns the state at that position, or null when there is none.
    /// </summary>
    public static AnimationState getAnimationState(Transform transform, int animationIndex)
    {
        if (transform.animation.GetClipCount() > 0)
        {
            int i = 0;
            foreach (AnimationState aS in transform.animation)
            {
                if (i++ == animationIndex)
                {
                    return aS;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Advances one drop and returns false when it is finished. The vertices are moved to the start
    /// position plus the curve value, and the tile object, labels and icons follow. At the end a
    /// normal drop cracks a one-layer tile and refreshes the height label. Harvest drops play their
    /// particle at 2.25 seconds and crack at 2.5 seconds instead.
    /// </summary>
    private bool PlayTileAnim(TileAnim tileAnim)
    {
        bool result = true;

        float delta = Time.time - tileAnim.startTime;
        // The time is clamped so the final frame uses the curve's end value.
        if (delta >= tileAnim.animationCurve.length)
        {
            delta = tileAnim.animationCurve.length;
            if (!tileAnim.harvest && tileAnim.tile.layers == 1)
                CrackTile(tileAnim.tile);

            if (showTileHeight && hudInited)
            {
                IngameHUD.labelModule.setTileHeight(tileAnim.tile.TileIndex, tileAnim.tile.layers);
            }

            result = false;
        }

        int vertexOffset = tileAnim.tile.MeshIndex * tileVertices[TILE_NORMAL].Length;

        Vector3 offset = tileAnim.tile.lastPosition + (Vector3.up * tileAnim.animationCurve.Evaluate(delta));

        for (int v = 0; v < tileVertices[TILE_NORMAL].Length; ++v)
        {
            vertices[vertexOffset + v] = tileAnim.tile.rotation * tileVertices[TILE_NORMAL][v] + offset;
        }

        // A tile destroyed meanwhile ends its animation after the vertex write.
        if (tileAnim.tile == null || tileAnim.tile.gameObject == null)
            return false;

        tileAnim.tile.gameObject.transform.position = offset;
        tileAnim.tile.position = offset;

        if (hudInited)
        {
            IngameHUD.labelModule.setTileInfoPos(tileAnim.tile.TileIndex, tileAnim.tile.position, tileAnim.tile.walkerTransform.position, tileAnim.tile.cannonbarrackTransform.position);
            IngameHUD.iconPanels.setIconPos(tileAnim.tile.TileIndex, tileAnim.tile.position);
        }

        if (tileAnim.needParticle && tileAnim.harvest && delta >= 2.25F)
        {
            tileAnim.needParticle = false;
            particleManager.PlayTileDropParticle(tileAnim.tile);
        }

        if (tileAnim.needBreak && tileAnim.harvest && delta >= 2.5f)
        {
            tileAnim.needBreak = false;
            if (tileAnim.tile.layers == 1)
                CrackTile(tileAnim.tile);
        }


        return result;
    }

    /// <summary>
    /// Each upload clears its own flag. The arrays are kept and edited in place between uploads.
    /// </summary>
    void UpdateMapVertices()
    {
        meshFilter.mesh.vertices = vertices;
        updateVertices = false;
    }
    void UpdateMapTriangles()
    {
        meshFilter.mesh.triangles = triangles;
        updateTriangles = false;
    }
    void UpdateMapUVs()
    {
        meshFilter.mesh.uv = uvs;
        updateUVs = false;
    }

    /// <summary>
    /// Barracks that can still train: active, fewer than 16 walkers and fewer than 8 built this
    /// turn. The scans below each walk all live tiles.
    /// </summary>
    private List<Tile> GetQueryResultConstructableTypeUsableBarracks(int factionIndex)
    {
        List<Tile> list = new List<Tile>();

        foreach (Tile t in map.Values)
        {
            if (t.FactionIndex == factionIndex && t.activeBarrack && t.walkers < 16 && t.builtWalkersInTurn < 8)
            {
                list.Add(t);
            }
        }

        return list;
    }

    private List<Tile> GetQueryResultConstructableTypeActiveBarracks(int factionIndex)
    {
        List<Tile> list = new List<Tile>();

        foreach (Tile t in map.Values)
        {
            if (t.FactionIndex == factionIndex && t.activeBarrack)
            {
                list.Add(t);
            }
        }

        return list;
    }

    private List<Tile> GetQueryResultConstructableTypeActiveCannons(int factionIndex)
    {
        List<Tile> list = new List<Tile>();

        foreach (Tile t in map.Values)
        {
            if (t.FactionIndex == factionIndex && t.activeCannon)
            {
                list.Add(t);
            }
        }

        return list;
    }

    private List<Tile> GetQueryResultConstructableTypeActiveHarvesters(int factionIndex)
    {
        List<Tile> list = new List<Tile>();

        foreach (Tile t in map.Values)
        {
            if (t.FactionIndex == factionIndex && t.activeHarvester)
            {
                list.Add(t);
            }
        }

        return list;
    }

    private List<Tile> GetQueryResultConstructableTypeActiveShells(int factionIndex)
    {
        List<Tile> list = new List<Tile>();

        foreach (Tile t in map.Values)
        {
            if (t.FactionIndex == factionIndex && t.activeShells > 0)
            {
                list.Add(t);
            }
        }

        return list;
    }

    private List<Tile> GetQueryResultConstructableTypeActiveWalkers(int factionIndex)
    {
        List<Tile> list = new List<Tile>();

        foreach (Tile t in map.Values)
        {
            if (t.FactionIndex == factionIndex && t.activeWalkers > 0)
            {
                list.Add(t);
            }
        }

        return list;
    }

    private List<Tile> GetQueryResultConstructableTypeTotalHarvesters(int factionIndex)
    {
        List<Tile> list = new List<Tile>();

        foreach (Tile t in map.Values)
        {
            if (t.FactionIndex == factionIndex && t.hasHarvester)
            {
                list.Add(t);
            }
        }

        return list;
    }

    /// <summary>
    /// False for a player not in the map.
    /// </summary>
    public bool hasHarvester(int playerIndex)
    {
        if (!factionAssignments.ContainsKey(playerIndex))
            return false;

        int faction = factionAssignments[playerIndex];

        foreach (Tile t in map.Values)
        {
            if (t.FactionIndex == faction && t.hasHarvester)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// All live tiles at hex distance 1, found by scanning the whole map; empty when the tile
    /// itself is gone.
    /// </summary>
    public List<Tile> GetConnectedTiles(int tileIndex)
    {
        List<Tile> result = new List<Tile>();
        Tile tile = null;
        if (map.TryGetValue(tileIndex, out tile))
        {
            foreach (Tile t in map.Values)
            {
                if (Distance(tile, t) == 1)
                {
                    result.Add(t);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Neighbours with exactly one layer left, which a drop would collapse.
    /// </summary>
    public List<Tile> GetConnectedCriticalTiles(int tileIndex)
    {
        List<Tile> result = new List<Tile>();
        Tile tile = null;
        if (map.TryGetValue(tileIndex, out tile))
        {
            foreach (Tile t in map.Values)
            {
                if (Distance(tile, t) == 1 && t.layers == 1)
                {
                    result.Add(t);
                }
            }
        }
        return result;
    }

    private List<int> GetConnectedTileIndexes(int tileIndex)
    {
        List<int> result = new List<int>();
        Tile tile = null;
        if (map.TryGetValue(tileIndex, out tile))
        {
            foreach (Tile t in map.Values)
            {
                if (Distance(tile, t) == 1)
                {
                    result.Add(t.TileIndex);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Hex distance on a grid where odd rows are shifted by half a column. Example: Row 1, Column 1
    /// and Row 2, Column 1 give a row difference of 1 and shifted columns 0.5 and 1, so the column
    /// part is max(0, 0.5 - 0.5) = 0 and the distance is 1. A null tile gives 0.
    /// </summary>
    public int Distance(Tile a, Tile b)
    {
        if (a == null || b == null)
            return 0;

        int result = 0;

        int row = Mathf.Abs(a.Row - b.Row);

        float aColumn = a.Column - (a.Row % 2) * 0.5f;
        float bColumn = b.Column - (b.Row % 2) * 0.5f;
        float col = Mathf.Abs(aColumn - bColumn) - (row) * 0.5f;

        if (col < 0)
            col = 0;

        result = (int)(row + col);

        return result;
    }

    /// <summary>
    /// Moves every Animation object in the scene under one new GameObject whose name includes their
    /// count.
    /// </summary>
    public void FindAnims()
    {
        UnityEngine.Object[] anims = FindSceneObjectsOfType(typeof(Animation));

        GameObject obj = new GameObject("Animations (" + anims.Length + ")");

        foreach (Animation a in anims)
        {
            a.gameObject.transform.parent = obj.transform;
        }
    }
}
