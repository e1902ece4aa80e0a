/*
 * Finds and joins an online match without user choice. Awake stores the instance as the static
 * Maker, keeps it across level loads and starts a coroutine that keeps requesting the master
 * server's host list at a growing interval. When a list arrives, each host's semicolon-separated
 * game name is scored against TargetData. A ranked search widens from a rating window to rooms
 * above it and then below it, and the best room is connected to. On connection it loads
 * WaitForMulti and destroys itself; a failed connection records the host and polling starts again.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System;

public class FindBattleGui : MonoBehaviour {

    public RoomFinderGui roomFinder;
    public RoomGui room;

    public GameObject animator;

    /// <summary>
    /// Last seen screen size; Update calls Reposition when either value changes.
    /// </summary>
    int lastScreenWidth = 0;
    int lastScreenHeight = 0;

    /// <summary>
    /// Host picked for the pending connection; OnFailedToConnect adds it to CantConnectToList.
    /// </summary>
    HostData current;

    /// <summary>
    /// Hosts that failed to connect for reasons other than the NAT errors; IsGoodMatch cuts their
    /// score to 1.
    /// </summary>
    List<HostData> CantConnectToList = new List<HostData>();
    /// <summary>
    /// Keeps RefreshHostList looping; cleared once a room is chosen.
    /// </summary>
    private bool DisplayHostList = true;
    List<RoomHostDataHolder> GoodRooms = new List<RoomHostDataHolder>();

    /// <summary>
    /// Set after a level load so the next Update repositions even when the screen size has not
    /// changed.
    /// </summary>
    bool position;

    /// <summary>
    /// Seconds between host list requests; grows by 0.5 after each request, up to 10.
    /// </summary>
    float waitForTime = 2;

    /// <summary>
    /// Search criteria (player count, map name, match type) that hosts are scored against.
    /// </summary>
    public static JoinBattle.sJoinData TargetData { get; set; }
    /// <summary>
    /// Current instance; set in Awake and cleared by DestroyMaker.
    /// </summary>
    public static FindBattleGui Maker { get; private set; }

    /// <summary>
    /// Destroys the current instance's game object and clears Maker, so a second call does nothing.
    /// </summary>
    public static void DestroyMaker()
    {
        if (Maker != null)
        {
            GameObject.Destroy(Maker.gameObject);
            Maker = null;
        }
    }

    void Awake()
    {
        CreateBattle.LastRoomSettings = null;
        roomFinder.OnExitPressed = OnExit;

        Maker = this;
        // The object outlives level loads until DestroyMaker removes it.
        DontDestroyOnLoad(gameObject);
        PlayerCommon.SetupNetwork();

        StartCoroutine(RefreshHostList());
    }
	
	// Update is called once per frame
	void Update () 
    {
        if( Screen.width != lastScreenWidth 
            || Screen.height != lastScreenHeight 
            || position )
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

    /// <summary>
    /// Sets the local position to the GUI camera's half-width and half-height at depth 9: with
    /// orthographic size 5 on a 16:9 screen, x is about 8.9 and y is 5. Without a camera it goes to
    /// (0, 0, 9).
    /// </summary>
    public void Reposition()
    {
        position = false;
        float x = 0;
        float y = 0;
        // use vertical FoV to calculate size for portrait mode
        if (GuiManagerExtra.guiCam != null) 
        {
            y = GuiManagerExtra.guiCam.orthographicSize;
            x = GuiManagerExtra.guiCam.orthographicSize * ((float)Screen.width / (float)Screen.height);
        }

        gameObject.transform.localPosition = new Vector3(x, y, 9);
    }

    void OnExit()
    {
        Network.Disconnect();
        DestroyMaker();
    }

    /// <summary>
    /// Requests the host list every waitForTime seconds while DisplayHostList is true, and the
    /// results arrive in OnMasterServerEvent. A restart keeps the grown interval: 2, 2.5, 3 and so
    /// on, up to 10.
    /// </summary>
    IEnumerator RefreshHostList()
    {
        DisplayHostList = true;
        while (DisplayHostList)
        {
            MasterServer.RequestHostList("GreedCorp");
            yield return new WaitForSeconds(waitForTime);
            waitForTime = System.Math.Min(waitForTime + 0.5f, 10f);
        }
    }
 
    /// <summary>
    /// Appends a holder for each host scoring above zero, keeping the host's array index so the
    /// winner can still be found after sorting.
    /// </summary>
    private void GetGoodRooms(List<RoomHostDataHolder> goodRooms, HostData[] hosts, RatingSearchState ratingState)
    {
        int idx = 0;
        foreach (HostData hostData in hosts)
        {
            var points = IsGoodMatch(hostData, ratingState);
            if (points > 0)
            {
                goodRooms.Add(new RoomHostDataHolder(points, idx));
            }
            idx++;
        }
    }

    // < 0 if hostData not matching criteria, else score to rate matches.
    int IsGoodMatch(HostData data, RatingSearchState ratingState)
    {
            // Fields after the split: map name, player count, match type (a number or an enum
            // name), room rating and a flag. Empty fields are dropped before indexing, so fewer
            // than five fields rejects the host.
            string[] gameOptions = data.gameName.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (gameOptions == null || gameOptions.Length <= 4)
                return -1;

            int havePassword;
            // Only hosts whose fifth field parses to 1 are accepted.
            if (!int.TryParse(gameOptions[4], out havePassword) || havePassword != 1)
                return -1;

            int playerAmount;
            if (!int.TryParse(gameOptions[1], out playerAmount))
                return -1;

            eMatchType mt;
            int matchTypeValue;
            if (int.TryParse(gameOptions[2], out matchTypeValue))
                mt = (eMatchType)matchTypeValue;
            else if (Enum.IsDefined(typeof(eMatchType), gameOptions[2]))
                mt = (eMatchType)Enum.Parse(typeof(eMatchType), gameOptions[2]);
            else
                return -1;

            // number of players check.
            if (TargetData.PlayerNo != ePlayerNo.any)
            {
                // ePlayerNo starts with two at 0, so the required count is the value plus two.
                if (playerAmount != (int)TargetData.PlayerNo + 2)
                    return -1;
            }

            // map name check
            if (TargetData.MapName != null)
            {
                // A null map name or "Any" accepts every map.
                if (TargetData.MapName != "Any")
                    if (gameOptions[0] != TargetData.MapName)
                        return -1;
            }

            // rank check
            if (TargetData.MatchType == eMatchType.ranked)
            {
                // A ranked search accepts only ranked rooms; a friendly search accepts both kinds.
                if (mt != eMatchType.ranked)
                    return -1;
            }


            int points = 0;
            // add points for players trying to play in ranked mode.
            if (TargetData.MatchType == eMatchType.ranked && ratingState != RatingSearchState.None)
            {
                int roomPlayerRating;
                if (!int.TryParse(gameOptions[3], out roomPlayerRating))
                    return -1;

                // Rating tables are indexed by player count minus two, so 2, 3 and 4 players give
                // 0, 1 and 2; any other count rejects the room.
                int ratingIdx = playerAmount - 2;
                if (ratingIdx < 0 || ratingIdx >= (int)PlayerRatingType.Count)
                    return -1;

                // Without an up-to-date rating, a default PlayerRating is compared instead.
                PlayerRating playerRating = SystemPlayer.PlayerRatingUpToDate ? SystemPlayer.Rating[ratingIdx] : new PlayerRating();

                switch (ratingState)
                {
                    case RatingSearchState.RangeAroundRating:
                        // Within 100 of the player's rating, a closer room scores higher: rating
                        // 1500 and room 1480 give 100 − 20 + 1 = 81, and an exact match gives 101.
                        points = Between(roomPlayerRating, playerRating.Rating - 100, playerRating.Rating + 100) 
                            ? 100 - Math.Abs(playerRating.Rating - roomPlayerRating) + 1 : -1;
                        break;

                    case RatingSearchState.OutOfRangeAboveRating:
                        // Rooms at least 101 above score 2000 minus the gap, so a room of 1700
                        // against 1500 gives 1800. This pass runs only when the in-range pass
                        // found nothing.
                        points = roomPlayerRating >= playerRating.Rating + 101 
                            ? 2000 - (roomPlayerRating - playerRating.Rating) : -1;
                        break;

                    case RatingSearchState.OutOfRangeBelowRating:
                        // Rooms below the range score 2000 minus the gap too, so a closer room
                        // scores higher.
                        points = roomPlayerRating <= playerRating.Rating - 101 
                            ? 2000 - (playerRating.Rating - roomPlayerRating) : -1;
                        break;
                }
            }

            // Rejects rooms the rating switch marked with -1; a friendly search starts from 0.
            if (points <= -1)
                return -1;
            // Fuller rooms score higher: a 4-slot room with 3 players adds 4 − 1 = 3. An empty
            // 4-slot room in a friendly search totals 0, and GetGoodRooms drops that.
            points += 4 - (data.playerLimit - data.connectedPlayers);

            // A host that could not be connected to comes last.
            if (CantConnectToList.Exists(h => h.guid == data.guid))
                points = 1;

            Debug.Log(string.Format("IsGoodMatch - found good host - Level: {0} players: {1} joined: {2}/{3} Points: {4} RatingState: {5}", 
                gameOptions[0], playerAmount, data.connectedPlayers, data.playerLimit, points, ratingState));
            return points;
    }

    private bool Between(int val, int min, int max)
    {
        return val >= min && val <= max;
    }

    void OnApplicationQuit()
    {
        Network.Disconnect();
    }

    void OnConnectedToServer()
    {
        Debug.Log("OnConnectedToServer");
        StartCoroutine(StartLoadRoomGUI());
    }

    /// <summary>
    /// Waits a frame, then resets BattleGui.Settings. Network messages are paused while
    /// WaitForMulti loads additively and resumed a frame later, so no messages are handled until
    /// that level has loaded. The finder then destroys itself.
    /// </summary>
    IEnumerator StartLoadRoomGUI()
    {
        yield return 0;
        BattleGui.Settings = new FullRoomSettings();
        Network.isMessageQueueRunning = false;
        Application.LoadLevelAdditive("WaitForMulti");
        yield return 0;
        Network.isMessageQueueRunning = true;
        yield return 0;
        DestroyMaker();
    }

    void OnFailedToConnect(NetworkConnectionError error)
    {
        Debug.Log("OnFailedToConnect: " + error.ToString());
        // NAT target and punchthrough errors and NoError leave the host selectable; in every case
        // polling restarts so a room can be chosen again.
        if (error != NetworkConnectionError.NATTargetNotConnected
            && error != NetworkConnectionError.NoError
            && error != NetworkConnectionError.NATPunchthroughFailed)
        {
            CantConnectToList.Add(current);
        }
        StartCoroutine(RefreshHostList());
    }

    void OnDisconnectedFromServer(NetworkDisconnection disc)
    {
        Debug.Log("OnDiscconnectedFromServer: " + disc.ToString());

        StartCoroutine(RefreshHostList());
    }

    void OnFailedToConnectToMasterServer(NetworkConnectionError error)
    {
        Debug.Log("OnFailedToConnectToMasterServer: " + error.ToString());
        // The popup's button closes the popup and destroys the finder.
        CommonPopupManager.Instance.throwErrorPopup(Localizer.Localize("Label_CantConnectToServer"), onErrorPopup);
    }

    private void onErrorPopup()
    {
        CommonPopupManager.Instance.closePopup();
        DestroyMaker();
    }

    void OnMasterServerEvent(MasterServerEvent ev)
    {
        Debug.Log(string.Format("OnMasterServerEvent: {0}", ev));
        switch(ev)
        {
            case MasterServerEvent.HostListReceived:
                HostData[] data = MasterServer.PollHostList();
                if (data.Length > 0)
                {
                    GoodRooms.Clear();
                    // A ranked search looks within 100 of the rating first, then above the range
                    // only if nothing matched, then below it. A friendly search makes one pass
                    // with no rating score.
                    GetGoodRooms(GoodRooms, data, TargetData.MatchType == eMatchType.ranked ? RatingSearchState.RangeAroundRating : RatingSearchState.None);

                    if(TargetData.MatchType == eMatchType.ranked && GoodRooms.Count == 0)
                    {
                        GetGoodRooms(GoodRooms, data, RatingSearchState.OutOfRangeAboveRating);
                        if (GoodRooms.Count == 0)
                            GetGoodRooms(GoodRooms, data, RatingSearchState.OutOfRangeBelowRating);
                    }

                    if(GoodRooms.Count > 0)
                    {
                        // CompareTo orders by descending points, so element 0 is the best room,
                        // and its Idx indexes back into data.
                        GoodRooms.Sort();
                        // Stops the polling loop before connecting.
                        DisplayHostList = false;
                        current = data[GoodRooms[0].Idx];
                        StartCoroutine(StartConnect());
                    }

                    MasterServer.ClearHostList();
                }
                break;
        }
    }

    /// <summary>
    /// Connects to the chosen host one frame after it was picked.
    /// </summary>
    IEnumerator StartConnect()
    {
        yield return 0;
        Network.Connect(current);
    }

}
