/*
 * Runs the multiplayer waiting room. A persistent object keeps per-slot player state in the static
 * Settings, shows it in the room-finder slots and runs a ready countdown. On the host, each new
 * connection gets a free slot. After 0.2 seconds the host broadcasts the map, each client's own id
 * and every slot's setup. Once all expected net players are connected it broadcasts
 * SetCanStartReady, which opens the room and starts a 30-second timer. Peers answer with ImReady;
 * when the ready count matches, the host sends LoadLevel, which hands Settings to the game scene.
 * Settings must be assigned before Awake.
 */
using UnityEngine;
using System.Collections;

public class BattleGui : MonoBehaviour {
	#region static

	public static BattleGui Instance { get; set; }

	public static FullRoomSettings Settings { get; set; } 

	#endregion

	#region local variables
	
	/// <summary>
	/// Seconds left in the ready countdown. SetCanStartReady resets it to 30, and Update counts it
	/// down only while canStartReady is true.
	/// </summary>
	private float timeToReady = 0;
	/// <summary>
	/// True while the room is open and the countdown runs. It is changed only through
	/// SetCanStartReady, which ignores repeated values.
	/// </summary>
	private bool canStartReady = false;
	
	/// <summary>
	/// Guards openRoom and closeRoom so the room animation plays forward or backward only once per
	/// state change.
	/// </summary>
	private bool roomOpened = false;
	
	#endregion
	
	#region Local Variables
	
	public RoomFinderGui roomFinder;
	public RoomGui room;
	public GameObject animator;
	
	/// <summary>
	/// Last screen size seen by Update. Because these start at zero, the first Update always
	/// repositions.
	/// </summary>
	int lastScreenWidth = 0;
	int lastScreenHeight = 0;
	
	/// <summary>
	/// Set after a scene load to force one Reposition even when the screen size hasn't changed.
	/// </summary>
	bool position = false;
	
	/// <summary>
	/// True during StartSendReady's 0.2 second wait, so SetNetworkPlayers doesn't start a second
	/// copy.
	/// </summary>
	bool startSendReadyStarted = false;

	#endregion

	#region Unity methods
	
	void Awake()
	{
		// The object survives scene loads. LoadLevel, OnDisconnectedFromServer and onErrorPopup
		// remove it with Destroy.
		DontDestroyOnLoad(gameObject);
				
		roomFinder.OnExitPressed = new RoomFinderGui.dOnExitPressed(OnExit);
		
		room.OnReadyPressed = new RoomGui.dOnReadyPressed(OnReady);
		// The label key is built from the player count: for example, 4 gives Label_ReadyToJoin4P.
		// SetMap rebuilds it when the host sends a count.
		room.setDesc(Localizer.Localize(string.Format("Label_ReadyToJoin{0}P", Settings.PlayerCount)));
		
		// On the host, its own slot is marked local and occupied before the first slot refresh.
		if (Network.isServer)
		{
			Debug.Log (string.Format ("Server's PlayerId: {0}", SystemPlayer.PlayerId));

			Settings.Players[SystemPlayer.PlayerId].IsLocal = true;
			Settings.Players[SystemPlayer.PlayerId].HasPlayer = true;
			Settings.Players[SystemPlayer.PlayerId].NetPlayer = Network.player;
		}
		
		UpdateSlots ();
	}

	void Update()
	{	
		if(canStartReady)
		{
			// Clamped at zero so the equality test below can fire. For example, 0.01 seconds left
			// and a 0.02 second frame give 0, which disconnects this peer.
			timeToReady = Mathf.Max(timeToReady - Time.deltaTime, 0);
			if(timeToReady == 0)
			{
				canStartReady = false;
				Network.Disconnect();
			}
			
			// The cast truncates, so 29.7 seconds displays as 29.
			room.SetTime((int)timeToReady);
		}
		
		if(Screen.width != lastScreenWidth || Screen.height != lastScreenHeight || position)
		{
			lastScreenWidth = Screen.width;
			lastScreenHeight = Screen.height;
			Reposition();
		}
	}
	
	void OnLevelWasLoaded()
	{
		position = true;
	}
	
	public void Reposition()
	{
		position = false;
		
		float aspect = 0;
		float size = 0;
		
		if(GuiManagerExtra.guiCam != null)
		{
			size = GuiManagerExtra.guiCam.orthographicSize;
			// This is half the orthographic view width: half-height times width over height. For
			// example, size 5 at 1920x1080 gives about 8.89. With no GUI camera, both values stay
			// 0.
			aspect = GuiManagerExtra.guiCam.orthographicSize * ((float)Screen.width / (float)Screen.height);
		}
		
		gameObject.transform.localPosition = new Vector3(aspect, size, 9.0f);
	}
	
	public void openRoom()
	{
		if(roomOpened)
		{
			return;
		}
		

		room.tBtn_Ready.controlIsEnabled = true;

		roomOpened = true;
		
		// Rewinding to time 0 at speed 1 plays the clip forward. closeRoom plays the same clip
		// backward from its end.
		animator.animation["Anim_RoomFound"].time = 0.0f;
		animator.animation["Anim_RoomFound"].speed = 1.0f;
		animator.animation.Play();
	}
	
	public void closeRoom()
	{
		if(!roomOpened)
		{
			return;
		}
		
		
		roomOpened = false;
		
		animator.animation["Anim_RoomFound"].time = animator.animation["Anim_RoomFound"].length;
		animator.animation["Anim_RoomFound"].speed = -1.0f;
		animator.animation.Play();

	}
	
	private void OnExit()
	{
		Network.Disconnect();
		// Besides disconnecting, exit also removes this host's master server listing.
		MasterServer.UnregisterHost();
	}
	
	private void OnReady()
	{
		// The RPC goes to every peer, including the sender. Each copy marks the slot ready, but
		// only the host's copy counts ready players.
		networkView.RPC ("ImReady", RPCMode.All, Network.player, true);
	}
	
	#endregion


	#region RPC Methods
	
	[RPC]
	private void UpdateSlots()
	{
		// Index 0 is skipped, and slot i appears at room-finder position i - 1. Null or unplayed
		// slots keep whatever they showed before.
		for(int i = 1; i < Settings.Players.Length; i++)
		{
			Player p = Settings.Players[i];
			if(p != null && p.IsPlayed)
			{
				// Ready takes priority. AI, local and non-network slots show as filled; network
				// slots show as filled only while a client holds them.
				if(p.IsReady)
				{
					roomFinder.setSlot(i - 1, eRoomFinderSlot.ready);
				}
				else if(p.IsAi || p.IsLocal || (!p.IsAi && !p.IsNetwork))
				{
					roomFinder.setSlot(i - 1, eRoomFinderSlot.filled);
				}
				else if(p.IsNetwork && p.HasPlayer)
				{
					roomFinder.setSlot(i - 1, eRoomFinderSlot.filled);
				}
				else
				{
					roomFinder.setSlot(i - 1, eRoomFinderSlot.empty);
				}
			}
		}
	}
	
	
	IEnumerator StartSendReady()
	{	
		if(!startSendReadyStarted)
		{
			startSendReadyStarted = true;

			// The flag stays set through the wait and is cleared after the RPC, so calls made
			// during the wait are skipped.
			yield return new WaitForSeconds(0.2f);
			networkView.RPC("SetCanStartReady", RPCMode.All, true);

			startSendReadyStarted = false;
		}
	}
	
	IEnumerator StartSendNetworkPlayers()
	{
		yield return new WaitForSeconds(0.2f);
		SetNetworkPlayers();
	}
	
	IEnumerator StartSendLevelLoad()
	{
		yield return new WaitForSeconds(0.2f);
		// A fresh GUID string goes out with the time limit, so every peer stores the same value.
		networkView.RPC("LoadLevel", RPCMode.All, System.Guid.NewGuid().ToString(), (int)Settings.TimeLimit);
	}
	
	void SendLoadLevel()
	{
		StartCoroutine(StartSendLevelLoad());
	}
	
	/// <summary>
	/// Host-side broadcast: first the map, then each client's own id sent only to that client, then
	/// every slot's setup to the others, then a slot refresh on all peers.
	/// </summary>
	void SetNetworkPlayers()
	{
		//Send Map
		networkView.RPC("SetMap", RPCMode.All, Settings.PlayerCount, Settings.SelectedMapInfo.Level);
		
		//Send IDs
		for(int i = 1; i < Settings.Players.Length; i++)
		{
			Player p = Settings.Players[i];
			if(p.HasPlayer && p.Id != SystemPlayer.PlayerId)
			{
				networkView.RPC("SetMyId", p.NetPlayer, p.Id);
			}
		}
		//Send Players
		for(int i = 1; i < Settings.Players.Length; i++)
		{
			Player p = Settings.Players[i];
			networkView.RPC("SetupPlayer", RPCMode.Others, p.Id, (int)p.Faction, p.Name, p.Title,
				(int)p.Difficulty, p.IsPlayed, p.IsNetwork, p.IsAi, p.HasPlayer, p.NetPlayer);
			// The host records each slot's faction in its map info, as SetupPlayer does on the
			// clients.
			Settings.SelectedMapInfo.AddFaction(p.Faction);
		}
		
		
		//update slots
		networkView.RPC("UpdateSlots", RPCMode.All);
		
		// The host counts itself, so readiness starts only when every expected net player is
		// connected. For example, 3 net players need 2 connections.
		if(!canStartReady && Settings.GetNetPlayerCount() == Network.connections.Length + 1 && !startSendReadyStarted)
		{
			StartCoroutine(StartSendReady());
		}
	}
	
	void OnPlayerConnected(NetworkPlayer player)
	{		
		Debug.Log (string.Format ("OnPlayerConnected from {0}", player.ipAddress));
		// The host is excluded from the limit: with 3 net players, at most 2 clients may connect.
		int playerNetworkMax = Settings.GetNetPlayerCount() - 1;

		if(Network.connections.Length > playerNetworkMax)
		{
			Debug.Log (string.Format ("Maximum connections reached. Player dropped. connections: {0}, maxNetPlayer: {1}", 
				Network.connections.Length, playerNetworkMax));
			Network.CloseConnection(player, true);
			return;
		}
		// The slot index comes from Settings. The slot is then bound to this connection and marked
		// not ready.
		int id = Settings.GetNextFreePlayerPrefIdx();
		Player p = Settings.Players[id];
		p.HasPlayer = true;
		p.NetPlayer = player;
		p.IsReady = false;
		
		// The setup broadcast waits 0.2 seconds, but the host's own slot display refreshes at
		// once.
		StartCoroutine(StartSendNetworkPlayers());

		// change in room stat for room finder gui
		UpdateSlots ();
		
		// play a sound so the host knows another player has joined the room
		SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Player_Joined);
	}
	
	void OnPlayerDisconnected(NetworkPlayer player)
	{
		Debug.Log (string.Format ("OnPlayerDisconnected from {0}", player.ipAddress));
		
		int id = Settings.GetPlayerPrefWithConnection(player);
		// -1 means no slot holds this connection, and then nothing changes.
		if(id != -1)
		{
			Settings.Players[id].HasPlayer = false;
			networkView.RPC("RemovePlayer", RPCMode.Others, id);
			
			// Losing a player while the room is open closes it on every peer and clears all ready
			// flags.
			if(canStartReady)
			{
				networkView.RPC("SetCanStartReady", RPCMode.All, false);
			}
			
			// change in room stat for room finder gui
			UpdateSlots ();
		}
	}
	
	private static bool IsPlayerIndex(int id)
	{
		// Bounds check that RPC handlers run before indexing Settings.Players with an id received
		// over the network.
		return Settings.Players != null && id >= 0 && id < Settings.Players.Length;
	}
	
	[RPC]
	void RemovePlayer(int id)
	{
		if(!IsPlayerIndex(id) || Settings.Players[id] == null)
			return;
		
		Settings.Players[id].IsReady = false;
		Settings.Players[id].HasPlayer = false;
		roomFinder.setSlot(id - 1, eRoomFinderSlot.empty);
	}
	
	void OnDisconnectedFromServer()
	{
		Debug.Log ("OnDiscconnectedFromServer");
		// When a client loses the host, it removes the room object.
		Destroy (gameObject);
	}
	
	void OnFailedToConnectToMasterServer(NetworkConnectionError error)
	{
		Debug.Log ("OnFailedToConnectToMasterServer: " + error.ToString());
	}
	
	void onErrorPopup()
	{
		CommonPopupManager.Instance.closePopup();
		Destroy(gameObject);
	}
	
	[RPC]
	void SetMap(int players, string map)
	{
		Debug.Log (string.Format("[RPC] SetMap - players: {0} map: {1}", players, map));
		
		Settings.PlayerCount = players;
		
		room.setDesc(Localizer.Localize(string.Format("Label_ReadyToJoin{0}P", Settings.PlayerCount)));
		
		MultiMapInfo config = PlayerCommon.FindMultiMap(players, map);
		Settings.SelectedMapInfo = config;
		TileLoader.SelectedMapInfo = config;
		
		// Clearing the assignments here lets the SetupPlayer calls that follow add each slot's
		// faction again.
		Settings.SelectedMapInfo.FactionAssignments.Clear();
		
		room.setMapPic(map);
	}
	
	[RPC]
	void SetMyId(int id)
	{
		Debug.Log (string.Format("[RPC] SetMyId: {0}", id));
		
		// Both copies are set. LoadLevel later copies the Settings value back into
		// SystemPlayer.PlayerId.
		SystemPlayer.PlayerId = Settings.SystemPlayerId = id;
	}
	
	[RPC]
	void SetMyName(int playerId, string name, string title)
	{	
		Debug.Log (string.Format("[RPC] SetMyName({0}, {1}, {2})", playerId, name, title));
		
		if(!IsPlayerIndex(playerId) || Settings.Players[playerId] == null)
			return;
		
		Settings.Players[playerId].Name = name;
		Settings.Players[playerId].Title = title;
	}
	
	[RPC]
	void SetupPlayer(int id, int faction, string name, string title, int difficulty, bool isPlayed, bool isNetworkPlayer, bool isAI, bool hasPlayer, NetworkPlayer netPlayer)
	{
		Debug.Log (string.Format("[RPC] SetupPlayer - id: {0} faction: {1} name: {2} title: {3} diff: {4} isNetwork: {5} isAI: {6}", 
			id, (Factions)faction, name, title, (DifficultyLevel)difficulty, isNetworkPlayer, isAI));
		
		if(!IsPlayerIndex(id))
			return;
		
		// Every call replaces the slot with a new Player, so any field not set below keeps the
		// constructor's value.
		Player player = Settings.Players[id] = new Player(id);
		
		player.Faction = (Factions)faction;
		
		// Only the peer that owns this id announces its name, one frame later through
		// StartSendPlayerName.
		if(id == SystemPlayer.PlayerId)
		{
			SystemPlayer.Faction = player.Faction;
			
			Debug.Log (string.Format ("Found my player(id: {0}, sysId: {1}). Faction: {2}", id, SystemPlayer.PlayerId, SystemPlayer.Faction));
			
			// net player name should be updated
			StartCoroutine(StartSendPlayerName());
		}
		
		player.Name = name;
		player.Title = title;
		player.Difficulty = (DifficultyLevel)difficulty;
		player.IsPlayed = isPlayed;
		// && binds tighter than ||. The slot is local if it is a played human non-network slot on
		// the host, or if it is this peer's own id.
		player.IsLocal = !isNetworkPlayer && !isAI && isPlayed && Network.isServer || id == SystemPlayer.PlayerId;
		player.IsNetwork = isNetworkPlayer;
		player.IsAlive = isPlayed;
		player.IsSpectator = false;
		player.IsAi = isAI;
		player.HasPlayer = hasPlayer;
		player.NetPlayer = netPlayer;
		player.Rank = 5;
		
		Settings.SelectedMapInfo.AddFaction(player.Faction);
	}
	
	IEnumerator StartSendPlayerName()
	{
		yield return 0;
		
		Debug.Log (string.Format("Sending My Name: SetMyName({0}, {1}, {2})", SystemPlayer.PlayerId, SystemPlayer.GetName(), SystemPlayer.GetTitle()));
	
		networkView.RPC("SetMyName", RPCMode.All, SystemPlayer.PlayerId, SystemPlayer.GetName(), SystemPlayer.GetTitle());
	}
	
	[RPC]
	void LoadLevel(string networkMasterGUID, int timeLimit)
	{		
		// The assignment inside the log call stores the GUID in PlayerInfos on every peer.
		Debug.Log (string.Format("[RPC] LoadLevel - NetworkMasterGUID: {0}", PlayerInfos.NetworkMasterGUID = networkMasterGUID));
		
		if(Network.isServer)
		{
			// Only the host removes its listing and records a page view keyed by player count and
			// level.
			MasterServer.UnregisterHost();
			PlayerCommon.TrackPageView(string.Format("/Multi/{0} players/{1}", Settings.PlayerCount, Settings.SelectedMapInfo.Level));
		}
		SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Room_Ready);
		canStartReady = false;
		NativeWrapper.CurrentGameType = GameType.Multi;
		Map.UseableActionMenus = UseableActionMenuItems.All;
		
		// Set the time limit
		var timeLimitType = (TimeLimits)timeLimit;
		Settings.TimeLimit = timeLimitType;
		TurnTimer.TargetTime= timeLimitType;
		
		//Start the turn information and pause it so it doesnt auto-end the turn
		TurnTimer.StartTurn();
		TurnTimer.IsPaused = true;
		
		// Set the Players
		for(int i = 0; i < Settings.Players.Length; i++)
		{
			// Only non-null slots are copied, so a null slot leaves its PlayerInfos entry as it
			// was.
			if(Settings.Players[i] != null)
				PlayerInfos.Players[i] = Settings.Players[i];
			
		}	
		
		TileLoader.SelectedMapInfo = Settings.SelectedMapInfo;
		
		Settings.SelectedMapInfo.RandomizeTheme();
		
		// setting up wtf stuff
		SystemPlayer.PlayerId = Settings.SystemPlayerId;
		
		LoadingScript.StartLoadScene("CampaignInGame");
		// Every peer destroys the room object once the scene load has started.
		Destroy(gameObject);
	}
	
	[RPC]
	void SetRatingType(int type)
	{
		Settings.RatingType = (PlayerRatingType)type;
		
		if(!SystemPlayer.HasErrorWhileRatingUpdate && SystemPlayer.PlayerRatingUpToDate)
		{
			// Only a peer with a current rating and no rating error reports it. The rating it
			// sends is the one indexed by the type just received.
			PlayerRating r = SystemPlayer.Rating.Ratings[(int)Settings.RatingType];
			
			networkView.RPC("SetRanking", RPCMode.All, SystemPlayer.PlayerId, r.Rating, r.Confidence, r.MatchesPlayed);
		}
	}
	
	[RPC]
	void SetCanStartReady(bool can)
	{
		// Repeated values do nothing, so a duplicate RPC doesn't restart the countdown.
		if(canStartReady == can)
			return;
		
		canStartReady = can;
		
		
		// The timer resets to 30 on both opening and closing.
		timeToReady = 30;
		
		if(canStartReady)
		{
			openRoom();
		}
		else
		{
			closeRoom();
		}
	
		if(!canStartReady)
		{			
			foreach(Player p in Settings.Players)
			{
				if(p != null)
					p.IsReady = false;
			}
		}
		else
		{
			foreach(Player p in Settings.Players)
			{
				if(p != null)
				{
					// With IsAi false, the middle test reduces to !IsNetwork. So any AI slot, or
					// any non-network slot that isn't this peer's, is marked ready at once,
					// leaving network players to press ready themselves.
					if(p.IsAi || 
							( ( (p.IsLocal && !p.IsNetwork) || 
								(!p.IsAi && !p.IsNetwork)) 
								&& p.Id != SystemPlayer.PlayerId
							))
					{
						p.IsReady = true;
					}
				}
			}
		}
		
		UpdateSlots();
	}
	
	[RPC]
	void ImReady(NetworkPlayer netPlayer, bool ready)
	{
		// The sender's slot is found by its connection, not by an id in the message.
		int id = Settings.GetPlayerPrefWithConnection(netPlayer);
		if(!IsPlayerIndex(id) || Settings.Players[id] == null)
			return;
		
		Settings.Players[id].IsReady = ready;
		
		if(Network.isServer)
		{
			int readyPlayer = 0;
			foreach(Player p in Settings.Players)
			{
				if(p != null && p.HasPlayer)
				{
					if(p.IsReady)
						readyPlayer++;
				}
			}
			
			// Only occupied ready slots are counted. When that count equals the net player count
			// (for example 3 of 3), the host starts the delayed LoadLevel broadcast.
			if(readyPlayer == Settings.GetNetPlayerCount())
			{
				SendLoadLevel();
			}
		}
		//update slots
		UpdateSlots();

	}
	#endregion

}
