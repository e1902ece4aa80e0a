/*
 * Searches the master server for a game fitting TargetData and joins it. Awake starts a loop that
 * requests the host list, waits two seconds, polls it and connects to the first host passing
 * IsGoodMatch; failed or dropped connections restart the loop. Once connected, it loads the
 * waiting scene and destroys itself. MatchMaker holds the live instance, built from the
 * MatchMaking resource and kept across scene loads.
 */
using UnityEngine;
using System.Collections;
using System;

public class MatchMaking : MonoBehaviour {
	public static JoinBattle.sJoinData TargetData {get; set; }
	public static MatchMaking MatchMaker {get; private set;}
	
	private bool DisplayHostList = true;
		
	public static MatchMaking CreateMatchMaking() {
		// Any existing instance is destroyed first, so each call builds a fresh one; null is
		// returned if the resource cannot be loaded.
		DestroyMaker();
		if ( MatchMaker == null ) {
			UnityEngine.Object obj = Resources.Load("MatchMaking");
			if ( obj != null ) {
				UnityEngine.Object o = Instantiate(obj);
				DontDestroyOnLoad(o);
				MatchMaker = (o as GameObject).GetComponent<MatchMaking>();
			}			
		}
		return MatchMaker;			
	}
	
	public static void DestroyMaker() {
		if (MatchMaker != null) {
			Destroy(MatchMaker.gameObject);
			MatchMaker = null;
		}
	}
	
	void Awake() {
		
		PlayerCommon.SetupNetwork();
		StartCoroutine(RefreshHostList());
	}
	
	IEnumerator RefreshHostList() {
		DisplayHostList = true;
		while(DisplayHostList) {
			MasterServer.RequestHostList("GreedCorp");
			yield return new WaitForSeconds(2.0f);
			HostData[] hosts = MasterServer.PollHostList();
			foreach(HostData host in hosts) {
				if(IsGoodMatch(host)) {
					DisplayHostList = false;
					Network.Connect(host);
					break;
				}
			}
		}
	}
	
	bool IsGoodMatch(HostData data) {
		// Sift out bad matches
		string[] spl = data.gameName.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
		
		if(spl == null || spl.Length <= 2)
		{
			return false;
		}
		
		int numberofPlayers = int.Parse(spl[1]);
		eMatchType serverMatchType = (eMatchType)System.Enum.Parse(typeof(eMatchType), spl[2]);
		
		if(TargetData.PlayerNo != ePlayerNo.any) {
			// A specific player count must equal the requested enum's integer value plus two; a
			// null or "Any" map name below accepts every map.
			if(numberofPlayers != (int)TargetData.PlayerNo + 2) {
				return false;
			}
		}
		
		if(TargetData.MapName != null) {
			if(TargetData.MapName != "Any") {
				if(spl[0] != TargetData.MapName) {
					return false;
				}
			}
		}
		
		if(TargetData.MatchType != serverMatchType) {
			return false;
		}
			
		Debug.Log(string.Format("IsGoodMatch - found good host - Level: {0} players: {1} joined: {2}/{3}", spl[0], numberofPlayers, data.connectedPlayers, data.playerLimit));
		
		return true;
	}

	void OnApplicationQuit() {
		Network.Disconnect();
		MasterServer.UnregisterHost();
	}
	
	IEnumerator OnConnectedToServer() {
		Debug.Log("OnConnectedToServer");
		// Network messages are held while the scenes load and resumed one frame later.
		Network.isMessageQueueRunning = false;
		Application.LoadLevel( "MainMenu" );
		Application.LoadLevelAdditive("WaitForMulti");
		yield return 0;
		Network.isMessageQueueRunning = true;
		
		MatchMaker = null;
		Destroy(gameObject);
	}
	
	void OnFailedToConnect(NetworkConnectionError error) {
		Debug.Log("OnFailedToConnect: " + error.ToString());
		StartCoroutine(RefreshHostList());
	}
	
	void OnDisconnectedFromServer(NetworkDisconnection disc) {
		Debug.Log("OnDiscconnectedFromServer: " + disc.ToString());
		StartCoroutine(RefreshHostList());
	}
	
	void OnFailedToConnectToMasterServer(NetworkConnectionError error) {
		Debug.Log("OnFailedToConnectToMasterServer: " + error.ToString());
		
	}
}
