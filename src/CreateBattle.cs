/*
 * Runs a four-slot lobby screen where the host sets each slot to empty, local human, computer or
 * online, and picks factions, map and time limit, then starts a local or network game. Each
 * PlayerSlot keeps editable fields and Real* copies. setToBigState commits the editable values
 * into the Real* ones, so an abandoned picker can be rolled back. Four fixed delegates per widget
 * type route taps to shared handlers by slot index. The static AVALIABLE_FACTIONS map must follow
 * every faction claim and release. The join button snapshots a RoomSettings, which CreateRoom
 * turns into global player and battle settings.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CreateBattle : MonoBehaviour {
	
	/// <summary>
	/// Holds one slot's state twice. The unprefixed fields are edited while the slot's pickers are
	/// open. The Real* fields hold committed values, which RoomSettings, setJoinButton and the
	/// rollback in setToPlayerTypeSelect read. isSet becomes true once the slot is online or has a
	/// faction.
	/// </summary>
	public class PlayerSlot{
		public GameObject slot;
		/// <summary>
		/// Null means no side has been chosen yet. A slot with neither a faction nor isOnline shows
		/// the base widget and is left out of the room.
		/// </summary>
		public Factions? faction = null;
		public eCpuStrenght cpuLvl;
		public bool isOnline;
		public bool isComp;
		
		public eCpuStrenght RealCpuLvl;
		public bool RealIsOnline;
		public bool RealIsComp;
		public Factions? RealFaction;
		
		public bool isSet = false;
		
		public string pName = string.Empty;
		public string title = string.Empty;
	}
	
	/// <summary>
	/// Snapshot of a room: the time limit, the map name and one sPlayerData per set slot, in slot
	/// order. Unset slots are skipped, so list index i matches slot i only when no earlier slot is
	/// empty.
	/// </summary>
	public class RoomSettings{
		/// <summary>
		/// Read-only copy of one slot's committed values. The faction here is not nullable, so the
		/// constructor needs a resolved faction.
		/// </summary>
		public class sPlayerData{
			private Factions faction;
			private eCpuStrenght cpuLvl;
			private bool isOnline;
			private bool isComp;
			private string pName;
			private string title;
			public sPlayerData(Factions faction, eCpuStrenght cpuLvl, bool isOnline, bool isComp, string pName, string title){
                this.faction = faction;
                this.cpuLvl = cpuLvl;
                this.isOnline = isOnline;
                this.isComp = isComp;
				this.pName = pName;
				this.title = title;
			}

            public Factions Faction { get { return faction; } }
            public eCpuStrenght CpuLvl { get { return cpuLvl; } }
            public bool IsOnline { get { return isOnline; } }
            public bool IsComp { get { return isComp; } }
			public string PName { get { return pName; } }
			public string Title { get { return title; } }
		}
		TimeLimits tLimit;
		string mapName = string.Empty;
		
		public List<sPlayerData> lPlayerDatas;
		
		/// <summary>
		/// Keeps only slots marked isSet and reads their Real* committed values, not the
		/// in-progress ones. Construction has side effects: each online slot gets a faction written
		/// back into its PlayerSlot, and that faction is removed from the shared AVALIABLE_FACTIONS
		/// map.
		/// </summary>
		public RoomSettings(CreateBattle.PlayerSlot[] pSlots, TimeLimits tLimit, string mapName){
			this.tLimit = tLimit;
			this.mapName = mapName;
			lPlayerDatas = new List<sPlayerData>();
			foreach(PlayerSlot pSlot in pSlots){
				
				if(pSlot.isSet){
					// An online slot has no side picked in the lobby. It takes the first faction
					// still free and held by no slot's committed values, in dictionary order, and
					// that faction is marked taken so the next online slot gets a different one.
					if(pSlot.RealIsOnline){
						foreach (Factions faction in AVALIABLE_FACTIONS.Keys) {
							// The second test skips a faction whose flag reads free while a slot's
							// RealFaction still holds it. This happens while that slot's picker is
							// open, because the picker releases the flag but has not yet changed
							// the committed value.
							if(AVALIABLE_FACTIONS[faction] && !System.Array.Exists(pSlots, s => s.RealFaction == faction)){
								pSlot.faction = faction;
								pSlot.RealFaction = faction;
								AVALIABLE_FACTIONS[faction] = false;								
								break;
							}
						}
					}
					// RealFaction.Value throws if the search above found no free faction for an
					// online slot.
					print(pSlot.RealFaction.Value);
					sPlayerData pData = new sPlayerData(pSlot.RealFaction.Value,pSlot.RealCpuLvl, pSlot.RealIsOnline,pSlot.RealIsComp, pSlot.pName, pSlot.title );				
					lPlayerDatas.Add(pData);
				}
			}
		}
		
		
		public TimeLimits TLimit{
			get { return tLimit; }
		}
		public string MapName{
			get { return mapName; }
		}
	}
	
	/// <summary>
	/// Index of the slot whose picker is open, or -1 when none is. setToPlayerTypeSelect uses it to
	/// roll back the previous slot when a different slot is tapped.
	/// </summary>
	private int activeSlot = -1;
	
	public SpriteText lbl_CB;
	public UIButton btn_JoinQueue;
	public UIButton btn_Back;
	
	public GameObject pBigState;
	public GameObject pSelectCpuLvl;
	public GameObject pSideSelect;
	public GameObject pPlayerTypeSelect;
	
	/// <summary>
	/// One parent per slot, indexed 0 to 3. Every widget built for a slot is parented here and
	/// placed at its local origin.
	/// </summary>
	public GameObject[] aSlotParents;
	public TimeLimit timeLimitSelector;
	public MapSelect mapSelector;
	
	/// <summary>
	/// Entry i forwards to the shared handler with slot index i, so each widget needs only a
	/// delegate with no slot argument.
	/// </summary>
	BigState.dOnBtnTapped[] aOnBigStateTapped;
	PlayerTypeSelectState.dOnBtnTapped[] aOnPlayerTypeSelected;
	SideSelect.dOnSidePicked[] aOnSidePicked;
	SelectCpuStrenght.dOnCpuLvlSelected[] aOnCpuLvlPicked;
	
	PlayerSlot[] aSlots;
	
	/// <summary>
	/// A value of true means the faction can still be picked. The map is static, so RoomSettings
	/// can reach it and it outlives the screen. Awake clears and refills it on each load.
	/// </summary>
	public static Dictionary<Factions,bool> AVALIABLE_FACTIONS = new Dictionary<Factions, bool>();
	
	/// <summary>
	/// Set by CreateRoom and cleared by a confirmed back. When it is not null, Start refills the
	/// slots from it, and RecreateWithLastRoomSettings passes it back to CreateRoom.
	/// </summary>
	public static RoomSettings LastRoomSettings = null;
	
	Vector3 scaleVector = new Vector3(1.25f,1.25f,1.25f);
	
	public GameObject G1, G2, G3, G4;
	
	/// <summary>
	/// Setup order matters. The faction map is refilled before slot 0 claims Freemen. All four
	/// delegate arrays are built before setToBigState, which attaches them to the new widgets. Slot
	/// 0 starts as a local human on Freemen and slots 1 to 3 start empty. The rating request goes
	/// out one frame later through a coroutine.
	/// </summary>
	private void Awake(){
		if(GfxSettings.HudMode == eHudMode.mobile) {
			G1.transform.localScale = scaleVector;
			G2.transform.localScale = scaleVector;
			G3.transform.localScale = scaleVector;
			G4.transform.localScale = scaleVector;
			G3.transform.localPosition = new Vector3(72.0f,72.0f,0.0f);
			G4.transform.localPosition = new Vector3(-72.0f,72.0f,0.0f);
		}
		PlayerCommon.SetupNetwork();
		StartCoroutine(GetRating());
		FindBattleGui.DestroyMaker();
		
		// Cleared before the Adds below, because Dictionary.Add throws on a key already left there
		// by an earlier load of this static map.
		AVALIABLE_FACTIONS.Clear();
		
		if (btn_JoinQueue != null) {
			btn_JoinQueue.SetInputDelegate(OnBtn_JoinQueue_Input);
		}
		// store btn nominal position, to restore after resetting.
		JoinBtnOriginalPos = btn_JoinQueue.transform.localPosition;
		
		if (btn_Back != null) {
			btn_Back.SetInputDelegate(OnBtn_Back_Input);
		}
		
		AVALIABLE_FACTIONS.Add(Factions.Cartel,true);
		AVALIABLE_FACTIONS.Add(Factions.Freemen,true);
		AVALIABLE_FACTIONS.Add(Factions.Empire,true);
		AVALIABLE_FACTIONS.Add(Factions.Pirates,true);
		
		aSlots = new PlayerSlot[4];
		aSlots[0] = new PlayerSlot();
		aSlots[0].isComp = false;
		aSlots[0].faction = Factions.Freemen;
		AVALIABLE_FACTIONS[aSlots[0].faction.Value] = false;
		
		aSlots[1] = new PlayerSlot();
		aSlots[2] = new PlayerSlot();
		aSlots[3] = new PlayerSlot();
		
		aOnBigStateTapped = new BigState.dOnBtnTapped[4];
		aOnBigStateTapped[0] = OnBigStateTapped1;
		aOnBigStateTapped[1] = OnBigStateTapped2;
		aOnBigStateTapped[2] = OnBigStateTapped3;
		aOnBigStateTapped[3] = OnBigStateTapped4;
		
		aOnPlayerTypeSelected = new PlayerTypeSelectState.dOnBtnTapped[4];
		aOnPlayerTypeSelected[0] = OnPTSelected1;
		aOnPlayerTypeSelected[1] = OnPTSelected2;
		aOnPlayerTypeSelected[2] = OnPTSelected3;
		aOnPlayerTypeSelected[3] = OnPTSelected4;
		
		aOnSidePicked = new SideSelect.dOnSidePicked[4];
		aOnSidePicked[0] = OnSidePicked1;
		aOnSidePicked[1] = OnSidePicked2;
		aOnSidePicked[2] = OnSidePicked3;
		aOnSidePicked[3] = OnSidePicked4;
		
		aOnCpuLvlPicked = new SelectCpuStrenght.dOnCpuLvlSelected[4];
		aOnCpuLvlPicked[0] = OnCpuLvlPicked1;
		aOnCpuLvlPicked[1] = OnCpuLvlPicked2;
		aOnCpuLvlPicked[2] = OnCpuLvlPicked3;
		aOnCpuLvlPicked[3] = OnCpuLvlPicked4;
		
		// Each call builds a summary widget, commits the slot, and refreshes the map list and the
		// join button.
		setToBigState(0);
		setToBigState(1);
		setToBigState(2);
		setToBigState(3);
		
	}
	
	/// <summary>
	/// Runs after Awake, so a saved room overrides the default slots built there.
	/// </summary>
	private void Start(){
		lbl_CB.Text = Localizer.Localize("Label_CreateGame");
		btn_JoinQueue.Text = Localizer.Localize("Button_JoinQueue");
		btn_Back.Text = Localizer.Localize("Label_Back");
		
		if(LastRoomSettings != null){
			// Releases slot 0's default faction before the saved factions are claimed, so slot 0
			// can come back with a different side.
			AVALIABLE_FACTIONS[aSlots[0].faction.Value] = true;
			// List entry i is written into slot i, so restored slots end up packed at the front in
			// their saved order. The flag is cleared only after setToBigState, so each restored
			// faction ends up marked as taken.
			for(int i = 0; i < LastRoomSettings.lPlayerDatas.Count; ++i){
				aSlots[i].faction = LastRoomSettings.lPlayerDatas[i].Faction;
				aSlots[i].RealFaction = LastRoomSettings.lPlayerDatas[i].Faction;
				
				aSlots[i].isOnline = LastRoomSettings.lPlayerDatas[i].IsOnline;
				aSlots[i].RealIsOnline = LastRoomSettings.lPlayerDatas[i].IsOnline;
				
				aSlots[i].isComp = LastRoomSettings.lPlayerDatas[i].IsComp;
				aSlots[i].RealIsComp = LastRoomSettings.lPlayerDatas[i].IsComp;
				
				aSlots[i].cpuLvl = LastRoomSettings.lPlayerDatas[i].CpuLvl;
				aSlots[i].RealCpuLvl = LastRoomSettings.lPlayerDatas[i].CpuLvl;
				
				// For local and computer slots, setToBigState calls setNameAndTitle, which
				// overwrites these values. Only online slots keep the restored name and title.
				aSlots[i].pName = LastRoomSettings.lPlayerDatas[i].PName;
				aSlots[i].title = LastRoomSettings.lPlayerDatas[i].Title;
				
				setToBigState(i);

				AVALIABLE_FACTIONS[aSlots[i].faction.Value] = false;
			}
			
			mapSelector.setToMap(LastRoomSettings.MapName);
			
			// Each setToBigState above already ran setJoinButton. This final call sees all the
			// restored slots.
			setJoinButton();
			timeLimitSelector.setTimeLimit(LastRoomSettings.TLimit);
		}
		
		GfxSettings.DragThreshold();
		
	}
	
	/// <summary>
	/// Uses the globally selected time limit and map. Building the snapshot can assign factions to
	/// online slots and change AVALIABLE_FACTIONS.
	/// </summary>
	public RoomSettings getRoomSettings(){
		return new RoomSettings(aSlots,TimeLimit.TIMELIMIT,MapSelect.SELECTEDMAP);
	}
	
	
	
	/// <summary>
	/// Slot 0 always shows the system player's name and title. Among other slots only local ones
	/// change. A computer shows a localized CPU label with its level as the title. A local human
	/// reuses the system player's name with a friend title for that position. Online slots keep
	/// their current values. The result is then pushed to the summary widget.
	/// </summary>
	private void setNameAndTitle(int whichSlot){
		if(whichSlot == 0){
			aSlots[whichSlot].pName = SystemPlayer.GetName();
			aSlots[whichSlot].title = SystemPlayer.GetTitle();
		}else{
			if(!aSlots[whichSlot].isOnline){
				if(aSlots[whichSlot].isComp){
					aSlots[whichSlot].pName = Localizer.Localize("Button_CpuPlayer");
					// RealCpuLvl is read here, and setToBigState has just copied it from cpuLvl,
					// so the title matches the level that was picked.
					aSlots[whichSlot].title = CpuLvlToStr(aSlots[whichSlot].RealCpuLvl);
				}else{
					aSlots[whichSlot].pName = SystemPlayer.GetName();
					aSlots[whichSlot].title = slotPosToFriendTitle(whichSlot);
				}
			}
		}
		aSlots[whichSlot].slot.GetComponent<BigState>().setNameAndTitle(aSlots[whichSlot].title,aSlots[whichSlot].pName);
	}
	/// <summary>
	/// A level outside the three cases returns an empty string.
	/// </summary>
	private string CpuLvlToStr(eCpuStrenght lvl){
		string str = string.Empty;
		switch(lvl){
			case eCpuStrenght.beginner:
				str = Localizer.Localize("Button_Beginner");
				break;
			case eCpuStrenght.skilled:
				str = Localizer.Localize("Button_Skilled");
				break;
			case eCpuStrenght.expert:
				str = Localizer.Localize("Button_Expert");
				break;
		}
		return str;
	}

	/// <summary>
	/// Slots 1 to 3 each map to a friend title. Any other index, including 0, returns an empty
	/// string.
	/// </summary>
	private string slotPosToFriendTitle(int slot) {
		string result = string.Empty;
		if(slot == 1) {
			result = Localizer.Localize("Title_Friend1");
		} else if(slot == 2) {
			result = Localizer.Localize("Title_Friend2");
		} else if(slot == 3) {
			result = Localizer.Localize("Title_Friend3");
		}
		return result;
	}
	
	
	/// <summary>
	/// Decides the button from committed values. Any online slot makes a network room with the time
	/// limit locked to Limit60. Otherwise two or more slots with factions make a local start.
	/// Otherwise the button is hidden by adding Vector3.left times -10000, which is (10000, 0, 0).
	/// The loop stops at the first online slot, but then only the online branch is taken.
	/// </summary>
	private void setJoinButton(){
		
		int numSlots = 0;
		bool isContainsOnline = false;
		foreach(PlayerSlot slot in aSlots){
			if(slot.RealFaction.HasValue){
				++numSlots;
			}
			if(slot.RealIsOnline){
				isContainsOnline = true;
				break;
			}
		}
		if(isContainsOnline){
			btn_JoinQueue.Text = Localizer.Localize("Button_JoinQueue");
			// The position is reset on each visible branch because the hide branch moves it with
			// +=, so two hides in a row would add 20000. JoinBtnOriginalPos is captured in Awake,
			// before any slot is built.
			btn_JoinQueue.transform.localPosition = JoinBtnOriginalPos;
			timeLimitSelector.setButtons(false);
			// Writes the static selection that getRoomSettings reads, so an online room is built
			// with Limit60.
			TimeLimit.TIMELIMIT = TimeLimits.Limit60;
		}else if(numSlots > 1){
			btn_JoinQueue.Text = Localizer.Localize("Label_Start");
			btn_JoinQueue.transform.localPosition = JoinBtnOriginalPos;
			timeLimitSelector.setButtons(true);
		}else{
			btn_JoinQueue.transform.localPosition += Vector3.left * -10000;
			timeLimitSelector.setButtons(true);
		}
	}
	/// <summary>
	/// Replaces the slot's widget with the summary view and commits the editable fields into Real*.
	/// An online slot, or a slot with a faction, counts as set and closes the active picker.
	/// Anything else returns to base mode and leaves activeSlot unchanged. The set-slot count then
	/// drives the map list, and the join button is refreshed.
	/// </summary>
	private void setToBigState(int whichSlot){
		Destroy(aSlots[whichSlot].slot);
		aSlots[whichSlot].slot = Instantiate(pBigState) as GameObject;
		aSlots[whichSlot].slot.transform.parent = aSlotParents[whichSlot].transform;
		aSlots[whichSlot].slot.transform.localPosition = Vector3.zero;
		if(GfxSettings.HudMode == eHudMode.mobile) {
			aSlots[whichSlot].slot.transform.localScale = Vector3.one;
		}
		aSlots[whichSlot].slot.GetComponent<BigState>().OnBtnTapped = aOnBigStateTapped[whichSlot];
		
		aSlots[whichSlot].RealIsOnline = aSlots[whichSlot].isOnline;
		aSlots[whichSlot].RealIsComp = aSlots[whichSlot].isComp;
		aSlots[whichSlot].RealCpuLvl = aSlots[whichSlot].cpuLvl;
		aSlots[whichSlot].RealFaction = aSlots[whichSlot].faction;
		
		if(aSlots[whichSlot].isOnline){
			aSlots[whichSlot].isSet = true;
			aSlots[whichSlot].slot.GetComponent<BigState>().SetToOnlineSlot();
			activeSlot = -1;
		}else if(aSlots[whichSlot].faction.HasValue){
			aSlots[whichSlot].isSet = true;
			aSlots[whichSlot].slot.GetComponent<BigState>().SetToLocalSlot(aSlots[whichSlot].faction.Value,aSlots[whichSlot].isComp);
			setNameAndTitle(whichSlot);
			activeSlot = -1;
		}else{
			aSlots[whichSlot].isSet = false;
			aSlots[whichSlot].slot.GetComponent<BigState>().SetToBaseMode();
		}
		
		// Counted after this slot's isSet is updated. For example, slots 0 and 2 set gives 2 for
		// setMaps.
		int numSlots = 0;
		foreach(PlayerSlot slot in aSlots){
			if(slot.isSet){
				++numSlots;
			}
		}
		
		mapSelector.setMaps(numSlots);
		
		setJoinButton();
	}
	
	private Vector3 JoinBtnOriginalPos;
	
	/// <summary>
	/// The chosen side comes back through the slot's delegate to OnSideSelected.
	/// </summary>
	private void setToSideSelect(int whichSlot){
		Destroy(aSlots[whichSlot].slot);
		aSlots[whichSlot].slot = Instantiate(pSideSelect) as GameObject;
		aSlots[whichSlot].slot.transform.parent = aSlotParents[whichSlot].transform;
		if(GfxSettings.HudMode == eHudMode.mobile) {
			aSlots[whichSlot].slot.transform.localScale = Vector3.one;
		}
		aSlots[whichSlot].slot.transform.localPosition = Vector3.zero;
		aSlots[whichSlot].slot.GetComponent<SideSelect>().OnSidePicked = aOnSidePicked[whichSlot];
	}
	/// <summary>
	/// The previous level is pre-selected only when the slot was committed as a computer.
	/// </summary>
	private void setToCpuLvlSelect(int whichSlot){
		Destroy(aSlots[whichSlot].slot);
		aSlots[whichSlot].slot = Instantiate(pSelectCpuLvl) as GameObject;
		aSlots[whichSlot].slot.transform.parent = aSlotParents[whichSlot].transform;
		if(GfxSettings.HudMode == eHudMode.mobile) {
			aSlots[whichSlot].slot.transform.localScale = Vector3.one;
		}
		aSlots[whichSlot].slot.transform.localPosition = Vector3.zero;
		aSlots[whichSlot].slot.GetComponent<SelectCpuStrenght>().OnCpuLvlSelected = aOnCpuLvlPicked[whichSlot];
		// fills in selected button.
		if (aSlots[whichSlot].RealIsComp) {
			aSlots[whichSlot].slot.GetComponent<SelectCpuStrenght>().setActiveButton(aSlots[whichSlot].RealCpuLvl);
		}
	}
	/// <summary>
	/// Opens the type picker for a slot. Any other slot's open picker is closed first: its Real*
	/// values are copied back into its editable fields and its summary is rebuilt, which marks its
	/// committed faction as taken again. Slot 0 skips the type picker. Its faction is released and
	/// the side picker opens directly, so slot 0 is never offered online or computer.
	/// </summary>
	private void setToPlayerTypeSelect(int whichSlot){
		Destroy(aSlots[whichSlot].slot);//prev selected
		
		// When the tapped slot is already the active one, nothing is rolled back.
		if(activeSlot > -1 && activeSlot != whichSlot){
			aSlots[activeSlot].isOnline = aSlots[activeSlot].RealIsOnline;
			aSlots[activeSlot].isComp = aSlots[activeSlot].RealIsComp;
			aSlots[activeSlot].cpuLvl = aSlots[activeSlot].RealCpuLvl;
			aSlots[activeSlot].faction = aSlots[activeSlot].RealFaction;
			
			if(aSlots[activeSlot].RealFaction.HasValue){
				// Marks the faction as taken again, because opening that slot's picker had
				// released it.
				AVALIABLE_FACTIONS[aSlots[activeSlot].faction.Value] = false;
			}
			setToBigState(activeSlot);
		}
		
		activeSlot = whichSlot;

		if(whichSlot == 0){
			if(aSlots[whichSlot].faction.HasValue){
				AVALIABLE_FACTIONS[aSlots[whichSlot].faction.Value] = true;
			}
			setToSideSelect(whichSlot);
			return;
		}
		aSlots[whichSlot].slot = Instantiate(pPlayerTypeSelect) as GameObject;
		aSlots[whichSlot].slot.transform.parent = aSlotParents[whichSlot].transform;
		if(GfxSettings.HudMode == eHudMode.mobile) {
			aSlots[whichSlot].slot.transform.localScale = Vector3.one;
		}
		aSlots[whichSlot].slot.transform.localPosition = Vector3.zero;
		aSlots[whichSlot].slot.GetComponent<PlayerTypeSelectState>().OnBtnTapped = aOnPlayerTypeSelected[whichSlot];
		
		// Highlights the committed type. A slot with nothing committed gets no highlighted button.
		if(aSlots[whichSlot].RealIsOnline){
			aSlots[whichSlot].slot.GetComponent<PlayerTypeSelectState>().setActiveButton(ePlayerTypeSelectButton.online);
		}else if(aSlots[whichSlot].RealIsComp){
			aSlots[whichSlot].slot.GetComponent<PlayerTypeSelectState>().setActiveButton(ePlayerTypeSelectButton.computer);
		}else if(aSlots[whichSlot].RealFaction.HasValue){
			aSlots[whichSlot].slot.GetComponent<PlayerTypeSelectState>().setActiveButton(ePlayerTypeSelectButton.local);
		}
		
	}
	
	private void OnBigStateTapped(int whichSlot){
		setToPlayerTypeSelect(whichSlot);
	}
	/// <summary>
	/// Every branch releases the slot's current faction and sets it to null, so local and computer
	/// slots must pick a side again. Clear and online commit at once through setToBigState. Local
	/// opens the side picker. Computer opens the level picker, which then leads to the side picker.
	/// Until a side is picked, the Real* values keep the old choice for rollback.
	/// </summary>
	private void OnPTSelected(int whichSlot, ePlayerTypeSelectButton whichBtn){
		Destroy(aSlots[whichSlot].slot);
		switch(whichBtn){
		case ePlayerTypeSelectButton.clear:
			// clear the Faction so it can be selected again.
			if (aSlots[whichSlot].faction.HasValue) {
				AVALIABLE_FACTIONS[aSlots[whichSlot].faction.Value] = true;
			}
			aSlots[whichSlot].faction = null;
			aSlots[whichSlot].isOnline = false;
			aSlots[whichSlot].isComp = false;
			setToBigState(whichSlot);
			break;
		case ePlayerTypeSelectButton.online:
			aSlots[whichSlot].isOnline = true;
			aSlots[whichSlot].isComp = false;
			// clear the Faction so it can be selected again.
			if (aSlots[whichSlot].faction.HasValue) {
				AVALIABLE_FACTIONS[aSlots[whichSlot].faction.Value] = true;
			}
			aSlots[whichSlot].faction = null;
			setToBigState(whichSlot);
			break;
		case ePlayerTypeSelectButton.local:
			aSlots[whichSlot].isOnline = false;
			aSlots[whichSlot].isComp = false;
			// clear the Faction so it can be selected again.
			if (aSlots[whichSlot].faction.HasValue) {
				AVALIABLE_FACTIONS[aSlots[whichSlot].faction.Value] = true;
			}
			aSlots[whichSlot].faction = null;
			setToSideSelect(whichSlot);
			break;
		case ePlayerTypeSelectButton.computer:
			aSlots[whichSlot].isComp = true;
			aSlots[whichSlot].isOnline = false;
			// clear the Faction so it can be selected again.
			if (aSlots[whichSlot].faction.HasValue) {
				AVALIABLE_FACTIONS[aSlots[whichSlot].faction.Value] = true;
			}
			aSlots[whichSlot].faction = null;
			setToCpuLvlSelect(whichSlot);
			break;
		}
	}
	
	/// <summary>
	/// Commits the pick. The side is marked taken, then setToBigState copies it and the type flags
	/// set earlier into the Real* fields.
	/// </summary>
	private void OnSideSelected(int whichSlot,Factions side){
		aSlots[whichSlot].faction = side;
		if(aSlots[whichSlot].faction.HasValue){
			AVALIABLE_FACTIONS[aSlots[whichSlot].faction.Value] = false;
		}
		setToBigState(whichSlot);
	}
	
	/// <summary>
	/// Only the editable level changes here. It becomes RealCpuLvl once a side is picked and
	/// setToBigState runs.
	/// </summary>
	private void OnCpuLvlPicked(int whichSlot,eCpuStrenght cpuLvl){
		aSlots[whichSlot].cpuLvl = cpuLvl;
		setToSideSelect(whichSlot);
	}
	
	/// <summary>
	/// Forwarders stored in the delegate arrays. The name suffix 1 to 4 maps to slot index 0 to 3.
	/// </summary>
	private void OnBigStateTapped1(){	OnBigStateTapped(0);	}
	private void OnBigStateTapped2(){	OnBigStateTapped(1);	}
	private void OnBigStateTapped3(){	OnBigStateTapped(2);	}
	private void OnBigStateTapped4(){	OnBigStateTapped(3);	}
	
	private void OnPTSelected1(ePlayerTypeSelectButton whichBtn){	OnPTSelected(0,whichBtn);	}
	private void OnPTSelected2(ePlayerTypeSelectButton whichBtn){	OnPTSelected(1,whichBtn);	}
	private void OnPTSelected3(ePlayerTypeSelectButton whichBtn){	OnPTSelected(2,whichBtn);	}
	private void OnPTSelected4(ePlayerTypeSelectButton whichBtn){	OnPTSelected(3,whichBtn);	}
	
	private void OnSidePicked1(Factions whichSide){	OnSideSelected(0,whichSide);	}
	private void OnSidePicked2(Factions whichSide){	OnSideSelected(1,whichSide);	}
	private void OnSidePicked3(Factions whichSide){	OnSideSelected(2,whichSide);	}
	private void OnSidePicked4(Factions whichSide){	OnSideSelected(3,whichSide);	}

	private void OnCpuLvlPicked1(eCpuStrenght cpuLvl){	OnCpuLvlPicked(0,cpuLvl);	}
	private void OnCpuLvlPicked2(eCpuStrenght cpuLvl){	OnCpuLvlPicked(1,cpuLvl);	}
	private void OnCpuLvlPicked3(eCpuStrenght cpuLvl){	OnCpuLvlPicked(2,cpuLvl);	}
	private void OnCpuLvlPicked4(eCpuStrenght cpuLvl){	OnCpuLvlPicked(3,cpuLvl);	}
	
	
	
	/// <summary>
	/// Forgets the last room so the next visit starts from defaults. It then disconnects,
	/// unregisters any master server entry and returns to the main menu.
	/// </summary>
	private void OnBackConfirm(){
		CommonPopupManager.Instance.closePopup();
		LastRoomSettings = null;
		Network.Disconnect();
		
		MasterServer.UnregisterHost();
		Application.LoadLevel("MainMenu");
	}
	
	private void OnBackCancel(){
		CommonPopupManager.Instance.closePopup();
	}
	
	/// <summary>
	/// CreateRoom runs first and may already start a scene load. The button is then disabled so a
	/// second tap cannot build another room.
	/// </summary>
	public void OnBtn_JoinQueue_Input(ref POINTER_INFO ptr) {
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			CreateRoom(getRoomSettings());
			btn_JoinQueue.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
	}
	
	public void OnBtn_Back_Input(ref POINTER_INFO ptr) {
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			CommonPopupManager.Instance.throwConfirmPopup(Localizer.Localize("Label_CloseGameRoom"),OnBackCancel,OnBackConfirm);
		}
	}
	
	/// <summary>
	/// Waits one frame before requesting the player rating.
	/// </summary>
	private IEnumerator GetRating() {
		yield return 0;
		SystemPlayer.StartGetPlayerRating();
	}
	
	/// <summary>
	/// Creates your room
	/// </summary>
	/// <param name="settings">
	/// A <see cref="RoomSettings"/>
	/// </param>
	private static void CreateRoom(RoomSettings settings) {
		// Fills the global player table and BattleGui.Settings from the snapshot. Then it either
		// hosts a network game when any slot is online, starts a local game when
		// PlayerCommon.TakeTurn returns true, or goes back to the main menu. Player ids are
		// 1-based: list entry i becomes player i + 1.
		LastRoomSettings = settings;
		BattleGui.Settings = new FullRoomSettings();
		BattleGui.Settings.TimeLimit = settings.TLimit;
		// The player count is the map name's first character. For example, a name starting with
		// '3' gives pCount 3 and RatingType cast from 1. int.Parse throws if that character is not
		// a digit, and Substring throws on an empty name.
		int pCount = int.Parse(settings.MapName.Substring(0, 1));
		BattleGui.Settings.RatingType = (PlayerRatingType)(pCount - 2);
		BattleGui.Settings.SelectedMapInfo = PlayerCommon.FindMultiMap(pCount, settings.MapName);
		BattleGui.Settings.SelectedMapInfo.FactionAssignments.Clear();
		BattleGui.Settings.PlayerCount = pCount;
		int networkPlayerCount = 0;
		// The host starts as player 1, so list entry 0 sets SystemPlayer.Faction. Shuffle picks
		// the final id later.
		BattleGui.Settings.SystemPlayerId = 1;
		SystemPlayer.PlayerId = 1;
		for (int index = 0; index < settings.lPlayerDatas.Count; index++) {
			RoomSettings.sPlayerData data = settings.lPlayerDatas[index];
			Player player = new Player(index + 1);
			PlayerInfos.Players[index + 1] = player;
			player.Faction = data.Faction;
			if (index + 1 == SystemPlayer.PlayerId) {
				SystemPlayer.Faction = player.Faction;
			}
				player.Name = data.PName == null ? string.Empty : data.PName;
				player.Title = data.Title == null ? string.Empty : data.Title;
				// Humans get expert difficulty. Otherwise the eCpuStrenght value is cast straight
				// to DifficultyLevel.
				player.Difficulty = (DifficultyLevel)(data.IsComp ? data.CpuLvl : eCpuStrenght.expert);
			player.IsPlayed = true;
			// Entry 0, the host, is flagged as network too. So IsLocal is true only for non-online
			// human slots after the first.
			player.IsNetwork = data.IsOnline || index == 0;
			player.IsLocal = !player.IsNetwork && !data.IsComp;
			player.IsAlive = true;
			player.IsSpectator = false;
			player.IsAi = data.IsComp;
			player.HasPlayer = index == 0;

				player.Rank = 5;

			if (data.IsOnline) {
				networkPlayerCount++;
			}
		}
		// Resets ids from the list count plus one up to 4. For example, 2 entries reset players 3
		// and 4 as unused.
		for (int index = settings.lPlayerDatas.Count; index < 4; index++) {
			PlayerInfos.Players[index + 1] = new Player(index + 1);
			Player player = PlayerInfos.Players[index + 1];
			player.Name = string.Empty;
			player.Title = string.Empty;
			player.IsPlayed = false;
			player.IsNetwork = false;
			player.IsAi = false;
			player.IsAlive = false;
			player.HasPlayer = false;
		}
		// Shuffle takes the host's faction and the player count and returns the host's new id.
		// Factions are then added to the map in the new id order.
		int systemPlayerId = PlayerInfos.Shuffle(SystemPlayer.Faction, settings.lPlayerDatas.Count);
		BattleGui.Settings.SystemPlayerId = systemPlayerId;
		SystemPlayer.PlayerId = systemPlayerId;
		for (int index = 1; index < settings.lPlayerDatas.Count + 1; index++) {
			BattleGui.Settings.SelectedMapInfo.AddFaction(PlayerInfos.Players[index].Faction);
		}
		// Network path: copies every non-null player into the settings, stops with an error popup
		// when there is no connection, and logs why a rating may be missing. It then starts a
		// server and registers it.
		if (networkPlayerCount > 0) {
			for (int index = 0; index < PlayerInfos.Players.Length; index++) {
				if (PlayerInfos.Players[index] != null) {
					BattleGui.Settings.Players[index] = PlayerInfos.Players[index].Clone() as Player;
				}
			}
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				CommonPopupManager.Instance.throwErrorPopup(Localizer.Localize("Label_NoInternetConnection"), OnErrorPopup);
				return;
			}
			if (!SystemPlayer.PlayerRatingUpToDate) {
				Debug.Log("!SystemPlayer.PlayerRatingUpToDate");
			} else if (SystemPlayer.Rating == null) {
				Debug.Log("SystemPlayer.Rating == null");
			} else if (SystemPlayer.Rating.Ratings[networkPlayerCount - 1] == null) {
				Debug.Log(string.Format("SystemPlayer.Rating.Ratings[{0}] == null", networkPlayerCount - 1));
			}
			BattleGui.Settings.TimeLimit = TimeLimits.Limit60;
				// Falls back to a new PlayerRating when the rating is not up to date.
				PlayerRating rating = SystemPlayer.PlayerRatingUpToDate ? SystemPlayer.Rating[networkPlayerCount - 1] : new PlayerRating();
			// The connection limit is the number of online slots. The port is 44444 plus a random
			// integer from 0 to 9999, so it falls between 44444 and 54443. NAT is requested when
			// there is no public address.
			Network.InitializeServer(networkPlayerCount, 44444 + UnityEngine.Random.Range(0, 10000), !Network.HavePublicAddress());
			// Semicolon-separated host data: the map level, the slot count, ranked or friendly,
			// the rating value and a constant 1. The room is ranked only when every slot except
			// the host is online, for example 3 slots with 2 online.
			string data = string.Format("{0};{1};{2};{3};{4}", 
				BattleGui.Settings.SelectedMapInfo.Level, 
				settings.lPlayerDatas.Count, 
				settings.lPlayerDatas.Count == networkPlayerCount + 1 ? eMatchType.ranked : eMatchType.friendly, 
				rating == null ? new PlayerRating().Rating : rating.Rating,
					1);
			Debug.Log(string.Format("Creating Server with params: {0} networkPlayerCount: {1}", data, networkPlayerCount));
			MasterServer.RegisterHost("GreedCorp", data);
		} else if (PlayerCommon.TakeTurn()) {
			SystemPlayer.GetPlayerInfo().IsLocal = true;
			TileLoader.SelectedMapInfo = BattleGui.Settings.SelectedMapInfo;
			BattleGui.Settings.SelectedMapInfo.RandomizeTheme();
			NativeWrapper.CurrentGameType = GameType.Custom;
			Map.UseableActionMenus = UseableActionMenuItems.All;
			TurnTimer.TargetTime = BattleGui.Settings.TimeLimit;
			TurnTimer.StartTurn();
			TurnTimer.IsPaused = true;

			LoadingScript.StartLoadScene("CampaignInGame");

			PlayerCommon.TrackPageView(string.Format("/Multi/Local/{0} players/{1}", settings.lPlayerDatas.Count, TileLoader.SelectedMapInfo.Level));
		} else {
			LoadingScript.StartLoadScene("MainMenu");
		}
	}

	/// <summary>
	/// Unity message sent once the server started by Network.InitializeServer is up. It reloads the
	/// main menu and loads the waiting scene on top of it.
	/// </summary>
	private void OnServerInitialized() {
		Debug.Log("OnServerInitialized");
		Application.LoadLevel("MainMenu");
		Application.LoadLevelAdditive("WaitForMulti");
		PlayerCommon.TrackPageView("/Multi/Create");
	}

	private static void OnErrorPopup() {
		CommonPopupManager.Instance.closePopup();
		Application.LoadLevel("MainMenu");
	}

	// one click recreate of the last room.
	public static void RecreateWithLastRoomSettings() {
		// CreateRoom reads LastRoomSettings at once, so it must already be set. The waiting scene
		// is loaded additively whichever path CreateRoom took.
		CreateRoom(LastRoomSettings);
		Application.LoadLevelAdditive("WaitForMulti");
	}


	
	/// <summary>
	/// Escape opens the same confirm popup as the back button, but only when no popup is showing,
	/// so repeated presses do not stack popups.
	/// </summary>
	private void Update(){
		if (Input.GetKeyUp(KeyCode.Escape) && !CommonPopupManager.Instance.IsPopupOpen) {
			CommonPopupManager.Instance.throwConfirmPopup(Localizer.Localize("Label_CloseGameRoom"), OnBackCancel, OnBackConfirm);
		}
	}
	
}
