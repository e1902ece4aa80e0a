/*
 * Drives the join-game screen where the player picks match type, player count and map before
 * queueing. Awake wires the buttons and hands callbacks to the three selectors; each option button
 * opens its panel inside the shared JB_Popup, and the selector's callback relabels the button and
 * closes panel and popup again. The choices live in static fields of MapSelect, Popup_MatchType
 * and Popup_PlayerNo, which getJoinData reads when Join Queue is tapped; the result goes to
 * FindBattleGui.TargetData before FindMulti is loaded on top of MainMenu.
 */
using UnityEngine;
using System.Collections;

public class JoinBattle : MonoBehaviour {
	
	public UIButton btn_Back;

	public UIButton btn_JoinQueue;
	public UIButton btn_MatchType;
	public UIButton btn_Players;
	public UIButton btn_Map;
	
	public SpriteText lbl_MatchType;
	public SpriteText lbl_Players;
	public SpriteText lbl_Map;
	public SpriteText lbl_JB;
	public SpriteText lbl_Prefs;
		
	public MapSelect mapSelector;
	public JB_Popup popup;
	
	public Popup_PlayerNo playerNoSelect;
	public Popup_MatchType matchTypeSelect;
	
	private ePlayerNo oldNo = new ePlayerNo();
	
	public GameObject G1;
	public GameObject G2;
	public GameObject G3;
	
	private Vector3 scaleVector = new Vector3( 1.25f , 1.25f , 1.25f );
	
	/// <summary>
	/// Read-only snapshot of the three search preferences, filled only through the constructor.
	/// </summary>
	public struct sJoinData	{
		private string mapName;
		private eMatchType matchType;
		private ePlayerNo playerNo;
		
		public sJoinData ( string mapName , eMatchType mType , ePlayerNo playerNo ) {
			this.mapName = mapName;
			this.matchType = mType;
			this.playerNo = playerNo;
		}
		
		public string 		MapName 		{ get{ return this.mapName; } 		}
		public eMatchType 	MatchType 		{ get{ return this.matchType; } 	}
		public ePlayerNo 	PlayerNo		{ get{ return this.playerNo; } 		}
	}
	
	
	private void Awake() {
				
		if( GfxSettings.HudMode == eHudMode.mobile ) 
		{
			G1.transform.localScale = scaleVector;
			G2.transform.localScale = scaleVector;
			G3.transform.localScale = scaleVector;
			G1.transform.localPosition = new Vector3( 72f , 72f,  0f );
			G2.transform.localPosition = new Vector3( -72f , 72f,  0f );
		}
		
		if ( btn_JoinQueue != null ) {
			btn_JoinQueue.SetInputDelegate( OnBtn_JoinQueue_Input );
		}		
		
		if ( btn_Back != null ) {
			btn_Back.SetInputDelegate( OnBtn_Back_Input );
		}
		
		if ( btn_MatchType != null ) {
			btn_MatchType.SetInputDelegate( OnBtn_MatchType_Input );
		}
		
		if ( btn_Players != null ) {
			btn_Players.SetInputDelegate( OnBtn_Players_Input );
		}
		
		if ( btn_Map != null ) {
			btn_Map.SetInputDelegate( OnBtn_Map_Input );
			// The map button starts disabled with the map set to "Any"; PlayerNoSelected enables
			// it only when a count of two, three or four is picked.
			btn_Map.SetControlState( UIButton.CONTROL_STATE.DISABLED);
			MapSelect.SELECTEDMAP = "Any";
		}		
		
		mapSelector.isMoveNeeded = false;
		// After Start, button labels change only inside these three callbacks.
		mapSelector.OnMapSelected = MapSelected;
		
		playerNoSelect.OnPlayerNoSelected = PlayerNoSelected;
		matchTypeSelect.OnMatchTypeSelected = MatchTypeSelected;
		StartCoroutine(GetRating());
	}
	
	// Use this for initialization
	void Start () {
						
		btn_MatchType.Text = Localizer.Localize("Button_Friendly");
		btn_Players.Text = Localizer.Localize("Button_AnyPlayerAmount");
		btn_Map.Text = Localizer.Localize("Button_AnyMap");
		
		lbl_JB.Text = Localizer.Localize( "Label_JoinGame" );
		lbl_Prefs.Text = Localizer.Localize( "Label_Preferences" );
		btn_JoinQueue.Text = Localizer.Localize("Button_JoinQueue");
		btn_Back.Text = Localizer.Localize( "Label_Back" );
		lbl_MatchType.Text = Localizer.Localize("Label_GameInfo");
		lbl_Players.Text = Localizer.Localize("Label_Players");
		lbl_Map.Text = Localizer.Localize("Label_Map");
		
		// Without network access an error popup is shown whose OK handler closes it and returns to
		// MainMenu.
		if( Application.internetReachability == NetworkReachability.NotReachable)
		{
			CommonPopupManager.Instance.throwErrorPopup( Localizer.Localize("Label_NoInternetConnection"), OnErrorPopup);
		}
		
		GfxSettings.DragThreshold();
		
	}
	
	void OnErrorPopup()
	{
		CommonPopupManager.Instance.closePopup();
		Application.LoadLevel( "MainMenu" );	
	}
		
	private sJoinData getJoinData() {		
		return new sJoinData( MapSelect.SELECTEDMAP , Popup_MatchType.CURRENT , Popup_PlayerNo.CURRENT);
	}
	
	void MapSelected() {
		
		// "Any" gets a fixed label; any other map name is localized under the key "Level_"
		// followed by that name.
		if(MapSelect.SELECTEDMAP == "Any") {
			btn_Map.Text = Localizer.Localize("Button_AnyMap");
		} else {
			btn_Map.Text = Localizer.Localize("Level_" + MapSelect.SELECTEDMAP);
		}
		
		popup.setMapSelect( false );
		popup.setPopup( false );
	}	
	
	void MatchTypeSelected( ) {
		// Match types other than friendly and ranked leave the label unchanged.
		if( Popup_MatchType.CURRENT == eMatchType.friendly ) {
			btn_MatchType.Text = Localizer.Localize("Button_Friendly");
		} else if( Popup_MatchType.CURRENT == eMatchType.ranked ) {
			btn_MatchType.Text = Localizer.Localize("Button_Ranked");
		}
		 
		
		popup.setMatchTypeSelect( false );
		popup.setPopup( false );		
	}
		
	void PlayerNoSelected( ePlayerNo no ) {		
		switch(no) {
		// Picking any count disables the map button and resets the map to "Any", so a map chosen
		// for a specific count is not carried into an any-count search.
		case ePlayerNo.any:
			btn_Players.Text = Localizer.Localize("Button_AnyPlayerAmount");
			btn_Map.SetControlState( UIButton.CONTROL_STATE.DISABLED);
			btn_Map.Text = Localizer.Localize("Button_AnyMap");
			btn_Map.SetControlState( UIButton.CONTROL_STATE.DISABLED);
			MapSelect.SELECTEDMAP = "Any";
			break;
		case ePlayerNo.two :
			// A specific count fills the map selector with maps for that many players and enables
			// the map button.
			btn_Players.Text = "2";
			mapSelector.setMaps( 2 );
			btn_Map.SetControlState( UIButton.CONTROL_STATE.NORMAL);
			break;
		case ePlayerNo.three :
			btn_Players.Text = "3";
			mapSelector.setMaps( 3 );
			btn_Map.SetControlState( UIButton.CONTROL_STATE.NORMAL);
			break;
		case ePlayerNo.four :
			btn_Players.Text = "4";
			mapSelector.setMaps( 4 );
			btn_Map.SetControlState( UIButton.CONTROL_STATE.NORMAL);
			break;			
		}		
		
		popup.setPlayerNoSelect( false );
		popup.setPopup( false );
	}
	
	public void OnBtn_JoinQueue_Input ( ref POINTER_INFO ptr ) {	
		if ( ptr.evt != POINTER_INFO.INPUT_EVENT.TAP )	{
			return;
		}
		// The struct is built at the moment of the tap, so later changes on this screen do not
		// alter the queued search.
		FindBattleGui.TargetData = this.getJoinData();
		StartJoinBattle();				
	}
	
	public void OnBtn_Back_Input ( ref POINTER_INFO ptr ) {	
		if ( ptr.evt != POINTER_INFO.INPUT_EVENT.TAP )	{
			return;
		}
		Application.LoadLevel( "MainMenu" );				
	}
	
	public void OnBtn_MatchType_Input ( ref POINTER_INFO ptr ) {	
		if ( ptr.evt != POINTER_INFO.INPUT_EVENT.TAP )	{
			return;
		}
		popup.setMatchTypeSelect( true );
		popup.setPopup( true );				
	}
	
	public void OnBtn_Players_Input	  ( ref POINTER_INFO ptr ) {	
		if ( ptr.evt != POINTER_INFO.INPUT_EVENT.TAP )	{
			return;
		}
		
		popup.setPlayerNoSelect( true );
		popup.setPopup( true );		
	}
	
	public void OnBtn_Map_Input		  ( ref POINTER_INFO ptr ) {	
		if ( ptr.evt != POINTER_INFO.INPUT_EVENT.TAP )	{
			return;
		}
		
		popup.setMapSelect( true );
		popup.setPopup( true );
	}
	
	/// <summary>
	/// Escape returns to MainMenu, but is ignored while a CommonPopupManager popup is open.
	/// </summary>
	void Update() {
		// Return to main menu
		if ((Input.GetKeyUp(KeyCode.Escape))
        && !CommonPopupManager.Instance.IsPopupOpen) {
            Application.LoadLevel("MainMenu");
        }
	}
	
	public static void StartJoinBattle()
	{
		// MainMenu is loaded as the base scene, FindMulti is added on top of it, then the page
		// view is recorded.
		Application.LoadLevel( "MainMenu" );
		Application.LoadLevelAdditive("FindMulti");
		PlayerCommon.TrackPageView("/Multi/Join");
	}
	
	IEnumerator GetRating()
	{
		// Waits one frame, so the rating request is made after Awake rather than during it.
		yield return 0;
		SystemPlayer.StartGetPlayerRating();
	}
}
