/*
 * Loads the selected level at scene start and begins play once the intro camera animation ends.
 * Start picks the level text, builds the scene map through LoadMap and Map.CreateMap, and
 * initializes the native game with the same text. OnDisable tears the native side down again. The
 * camera-end handler decides how play begins for local and networked games.
 */
using System;
using UnityEngine;

public class TileLoader : MonoBehaviour 
{
	/// <summary>
	/// Static, so its value survives scene loads. When set, it overrides the LevelDataAsset
	/// assigned in the inspector; Tile and TimeOfDay read it as well.
	/// </summary>
	public static BaseMapInfo SelectedMapInfo = null;
	
	public TextAsset LevelDataAsset;
	
	public LevelInfo LevelInfo { get; set; }
	
	void Awake()
	{
		// Subscribes to the first CameraAnimControl found in the scene; the game start is deferred
		// until its animation ends.
		CameraAnimControl cameraControl = (FindSceneObjectsOfType(typeof(CameraAnimControl))[0] as CameraAnimControl);
		cameraControl.OnCameraAnimEnded += HandleCameraAnimOnCameraAnimEnded;
		
		
		if (NativeWrapper.CurrentGameType == GameType.Tutorial)
		{
			gameObject.AddComponent<TutorialManager>();
		}
		        
        IngameSoundManager.Instance.SetMusicMode(MusicModes.Ingame);
	}

    private void HandleCameraAnimOnCameraAnimEnded(CameraAnimControl sender)
    {
        // Unsubscribes first so the start sequence runs only once.
        sender.OnCameraAnimEnded -= HandleCameraAnimOnCameraAnimEnded;
        // Local games begin at once with an end-turn action. In multiplayer, the server records
        // its own player as loaded, while a client reports loading through a coroutine.
        if (NativeWrapper.CurrentGameType != GameType.Multi)
        {
            Map.actualMap.InitHUD();
            Map.actualMap.ExecuteAction(Action.CreateActionEndTurn());
            TurnTimer.StartTurn();
        }
        else if (Network.isServer)
        {
            Map.actualMap.PlayerLoaded(SystemPlayer.PlayerId);
        }
        else
        {
            StartCoroutine(Map.actualMap.ReportLoaded());
        }
    }
	
	void Start()
	{
		if (SelectedMapInfo != null)
		{
			LevelDataAsset = Resources.Load(SelectedMapInfo.Level) as TextAsset;
		}		

		LoadMap(LevelDataAsset);
		// The native game is initialized from the same level text the scene map was built from, so
		// both sides read one level.
		Debug.Log("Init: " + NativeWrapper.InitGame(1300, LevelDataAsset.text));
		NativeWrapper.SetAIBehaviorSeed(UnityEngine.Random.seed);
        
        // Player slots 1 to 4 are configured here; slot 0 is skipped.
        for(int i = 1; i < 5; ++i)
        {
            if( PlayerInfos.Players[i].IsPlayed )
            {
                WorldState.SetPlayerDifficultyLevel(i, PlayerInfos.Players[i].Difficulty);
            }
        }
       
        GfxSettings.DragThreshold();

        if (Debug.isDebugBuild)
        {
            GameObject fpsObj = GameObject.Find("FPS Text");
            if (fpsObj != null)
            {
                fpsObj.GetComponent<GUIText>().enabled = true;
                fpsObj.GetComponent<HUDFPS>().enabled = true;
            }
        }
	}

    void OnDisable()
    {
        Debug.Log("NativeWrapper.Destroy");
        NativeWrapper.Destroy();
    }

	public void LoadMap(TextAsset asset)
	{
        // Visszaallitjuk az eleve felvett terkep tileokat a gyokerrol kiindulva, inactive objektumokat is (Ezek lesznek a playerek szamara is a meglevo kollapszok, tileok)
        for (int i = transform.GetChildCount() - 1; i >= 0; --i)
        {
            // Destroy takes effect at the end of the frame, so the old children are still present
            // while CreateMap runs below.
            Destroy(transform.GetChild(i).gameObject);
        }


		LevelInfo = new LevelInfo(asset.text);	
        Debug.Log(string.Format("{0} VisibleTileCount: {1}", LevelInfo.Name, LevelInfo.VisibleTileCount));
		GetComponent<Map>().CreateMap(LevelInfo, SelectedMapInfo);
	}
}
