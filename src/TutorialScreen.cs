/*
 * Runs the tutorial selection menu. It wires each button to a tap handler, sets localized labels,
 * and marks finished tutorials with a copy of a ready prefab. Starting a tutorial goes through the
 * static LoadTutorial, which reads the tutorial map table from resources, sets up the tile loader,
 * turn timer, detector and player info, then loads the game scene. Another screen can request a
 * tutorial by setting LoadTutIndex before Start runs; Start consumes and clears it. A shared
 * Loading flag lets only the first tap on any button act.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialScreen : MonoBehaviour {
	
	/// <summary>
	/// Set from elsewhere to start a tutorial as soon as this screen starts. Unknown means no
	/// tutorial is pending.
	/// </summary>
	public static TutorialIDs LoadTutIndex = TutorialIDs.Unknown;

	public TextAsset TutorialAsset;
	
	
	public UIButton btn_BuildAmmo;
	public UIButton btn_BuildArmory;
	public UIButton btn_BuildCannon;
	public UIButton btn_BuildCarrier;
	public UIButton btn_BuildHarvester;
	public UIButton btn_BuildWalker;
	public UIButton btn_FireCannon;
	public UIButton btn_Introduction;
	public UIButton btn_MoveWalker;
	public UIButton btn_SelfDestruct;
	
	public UIButton btn_Back;
	
	public SpriteText lbl_Tutorial;
	
	public GameObject pPS_Ready;
	
	public GameObject G1;
	public GameObject G2;
	
	/// <summary>
	/// Scale given to both groups in mobile HUD mode.
	/// </summary>
	private Vector3 scaleVector = new Vector3(1.25f, 1.25f, 1.25f);
	
	/// <summary>
	/// Maps each tutorial id to its button so addCompletedIndicator can parent the marker. It is
	/// null until Awake builds it.
	/// </summary>
	private Dictionary<TutorialIDs, UIButton> dButtons;
	
	/// <summary>
	/// Set by the first accepted tap and never cleared here, so later taps do nothing while the
	/// scene changes.
	/// </summary>
	private bool Loading;
	
	void Awake()
	{
		// In mobile HUD mode both groups are enlarged by 1.25, and G1 moves to 72, 72.
		if(GfxSettings.HudMode == eHudMode.mobile)
		{
			G1.transform.localScale = scaleVector;
			G2.transform.localScale = scaleVector;
			
			G1.transform.localPosition = new Vector3(72.0f, 72.0f, 0.0f);
		}
		
		if(btn_BuildAmmo != null)
		{
			btn_BuildAmmo.SetInputDelegate(new EZInputDelegate(OnBtn_BuildAmmo_Input));
		}
		
		if(btn_BuildArmory != null)
		{
			btn_BuildArmory.SetInputDelegate(new EZInputDelegate(OnBtn_BuildArmory_Input));
		}
		
		if(btn_BuildCannon != null)
		{
			btn_BuildCannon.SetInputDelegate(new EZInputDelegate(OnBtn_BuildCannon_Input));
		}
		
		if(btn_BuildCarrier != null)
		{
			btn_BuildCarrier.SetInputDelegate(new EZInputDelegate(OnBtn_BuildCarrier_Input));
		}
		
		if(btn_BuildHarvester != null)
		{
			btn_BuildHarvester.SetInputDelegate(new EZInputDelegate(OnBtn_BuildHarvester_Input));
		}
		
		if(btn_BuildWalker != null)
		{
			btn_BuildWalker.SetInputDelegate(new EZInputDelegate(OnBtn_BuildWalker_Input));
		}

		if(btn_FireCannon != null)
		{
			btn_FireCannon.SetInputDelegate(new EZInputDelegate(OnBtn_FireCannon_Input));
		}
		
		if(btn_Introduction != null)
		{
			btn_Introduction.SetInputDelegate(new EZInputDelegate(OnBtn_Introduction_Input));
		}
		
		if(btn_MoveWalker != null)
		{
			btn_MoveWalker.SetInputDelegate(new EZInputDelegate(OnBtn_MoveWalker_Input));
		}
		
		if(btn_SelfDestruct != null)
		{
			btn_SelfDestruct.SetInputDelegate(new EZInputDelegate(OnBtn_SelfDestruct_Input));
		}
		
		if(btn_Back != null)
		{
			btn_Back.SetInputDelegate(new EZInputDelegate(OnBtn_Back_Input));
		}

		// Filled after the delegate hookup and holds all ten tutorial buttons, including any null
		// ones. The back button has no entry.
		dButtons = new Dictionary<TutorialIDs, UIButton>()
		{
			{ TutorialIDs.BuildAmmo,		btn_BuildAmmo },
			{ TutorialIDs.BuildArmory,		btn_BuildArmory },
			{ TutorialIDs.BuildCannon,		btn_BuildCannon },
			{ TutorialIDs.BuildCarrier,		btn_BuildCarrier },
			{ TutorialIDs.BuildHarvester,	btn_BuildHarvester },
			{ TutorialIDs.BuildWalker,		btn_BuildWalker },
			{ TutorialIDs.FireCannon,		btn_FireCannon },
			{ TutorialIDs.Introduction,		btn_Introduction },
			{ TutorialIDs.MoveWalker,		btn_MoveWalker },
			{ TutorialIDs.SelfDestruct,		btn_SelfDestruct }			
		};
	}
	
	// Use this for initialization
	void Start ()
	{	
		// Every button field and lbl_Tutorial must be assigned here, because their text is set
		// without null checks.
		btn_BuildAmmo.Text = Localizer.Localize("Label_TooltipBuildAmmo");
		btn_BuildArmory.Text = Localizer.Localize("Label_TooltipBuildArmory");
		btn_BuildCannon.Text = Localizer.Localize("Label_TooltipBuildCannon");
		btn_BuildCarrier.Text = Localizer.Localize("Label_TooltipBuildCarrier");
		btn_BuildHarvester.Text = Localizer.Localize("Label_TooltipBuildHarvester");
		btn_BuildWalker.Text = Localizer.Localize("Label_TooltipBuildWalker");
		btn_FireCannon.Text = Localizer.Localize("Label_TooltipFireCannon");
		btn_Introduction.Text = Localizer.Localize("Label_TutorialIntroduction");
		btn_MoveWalker.Text = Localizer.Localize("Label_TooltipMoveWalker");
		btn_SelfDestruct.Text = Localizer.Localize("Label_TooltipSelfDestruct");
		btn_Back.Text = Localizer.Localize("Label_Back");
		lbl_Tutorial.Text = Localizer.Localize("Label_Tutorial");
		
		if(Titles.GetTutorialState(TutorialIDs.BuildAmmo))
		{
			addCompletedIndicator(TutorialIDs.BuildAmmo);
		}
		
		if(Titles.GetTutorialState(TutorialIDs.BuildArmory))
		{
			addCompletedIndicator(TutorialIDs.BuildArmory);
		}
		
		if(Titles.GetTutorialState(TutorialIDs.BuildCannon))
		{
			addCompletedIndicator(TutorialIDs.BuildCannon);
		}
		
		if(Titles.GetTutorialState(TutorialIDs.BuildCarrier))
		{
			addCompletedIndicator(TutorialIDs.BuildCarrier);
		}
		
		// The harvester marker needs both its own tutorial and Undermine finished. The MoveWalker
		// check below likewise also needs MoveWalkersWithCarrier.
		if(Titles.GetTutorialState(TutorialIDs.BuildHarvester) && Titles.GetTutorialState(TutorialIDs.Undermine))
		{
			addCompletedIndicator(TutorialIDs.BuildHarvester);
		}
		
		if(Titles.GetTutorialState(TutorialIDs.BuildWalker))
		{
			addCompletedIndicator(TutorialIDs.BuildWalker);
		}

		if(Titles.GetTutorialState(TutorialIDs.FireCannon))
		{
			addCompletedIndicator(TutorialIDs.FireCannon);
		}
		
		if(Titles.GetTutorialState(TutorialIDs.Introduction))
		{
			addCompletedIndicator(TutorialIDs.Introduction);
		}
		
		if(Titles.GetTutorialState(TutorialIDs.MoveWalker) && Titles.GetTutorialState(TutorialIDs.MoveWalkersWithCarrier))
		{
			addCompletedIndicator(TutorialIDs.MoveWalker);
		}
		
		if(Titles.GetTutorialState(TutorialIDs.SelfDestruct))
		{
			addCompletedIndicator(TutorialIDs.SelfDestruct);
		}

		// Are we should load a tutorial from outside?
		if(LoadTutIndex != TutorialIDs.Unknown)
		{
			TutorialIDs index = LoadTutIndex;
			// Cleared before loading so that returning to this screen later doesn't start the same
			// tutorial again.
			LoadTutIndex = TutorialIDs.Unknown;
			LoadTutorial(index);
		}
		
		GfxSettings.DragThreshold();
	}

	public static void LoadTutorial(TutorialIDs tutorialId)
	{
		// The tutorial_info text asset is read from resources on every call and parsed for its
		// tutorial_map entries.
		var asset = (TextAsset)Resources.Load ("tutorial_info", typeof(TextAsset));

		var loader = new GameInfoLoader<TutorialMapInfo>(asset.text, "tutorial_map");
		// The enum value is used as the list index, so the entries must follow TutorialIDs order.
		// For example, an id with value 3 picks the fourth entry.
		var tutorialMapInfo = loader.Infos[(int)tutorialId];
		
		NativeWrapper.CurrentGameType = GameType.Tutorial;
		
		TileLoader.SelectedMapInfo = tutorialMapInfo;
		
		TurnTimer.TargetTime = TimeLimits.Unlimited;
		
		//Start the turn information and pause it so it doesnt auto-end the turn

		TurnTimer.StartTurn();
		TurnTimer.IsPaused = true;

		// The detector for this tutorial is created before the scene starts loading.
		TutorialManager.CurrentDetector = TutorialDetectorFactory.CreateDetector(tutorialId);
		
		PlayerInfos.SetupForTutorial(tutorialMapInfo);

		LoadingScript.StartLoadScene("CampaignInGame");
	}

	public void addCompletedIndicator(TutorialIDs whichTut)
	{
		GameObject ps_Ready = Instantiate(pPS_Ready) as GameObject;
		
		// whichTut must be one of the ten ids in dButtons. The marker is parented under that
		// tutorial's button.
		ps_Ready.transform.parent = dButtons[whichTut].gameObject.transform;
			
		// The offset is fixed relative to the button. Assigning a parent keeps world scale, so in
		// mobile mode the scale is then set to one to follow the parent's scale.
		ps_Ready.transform.localPosition = new Vector3( 220.0f, -2.0f, -1.0f);
		
		// Mobile scale should be 1, 1, 1
		if(GfxSettings.HudMode == eHudMode.mobile)
		{
			ps_Ready.transform.localScale = Vector3.one;	
		}
	}

	public void OnBtn_BuildAmmo_Input (ref POINTER_INFO ptr) {
		// Only taps act; every other pointer event returns early. Each handler below repeats this
		// pattern with its own tutorial id.
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
		{
			return;
		}

		
		// The first tap wins. The flag stays set because the scene is about to change.
		if (Loading) return;
		Loading = true;
		
		SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
		
		LoadTutorial(TutorialIDs.BuildAmmo);
	}
	
	public void OnBtn_BuildArmory_Input (ref POINTER_INFO ptr) {
		
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
		{
			return;
		}

		if (Loading) return;
		Loading = true;
		
		SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
		
		LoadTutorial(TutorialIDs.BuildArmory);
	}
	
	public void OnBtn_BuildCannon_Input (ref POINTER_INFO ptr) {
		
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
		{
			return;
		}

		if (Loading) return;
		Loading = true;
		
		SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
		
		LoadTutorial(TutorialIDs.BuildCannon);
	}
	
	public void OnBtn_BuildCarrier_Input (ref POINTER_INFO ptr) {
		
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
		{
			return;
		}

		if (Loading) return;
		Loading = true;
		
		SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
		
		LoadTutorial(TutorialIDs.BuildCarrier);
	}
	
	public void OnBtn_BuildHarvester_Input (ref POINTER_INFO ptr) {
		
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
		{
			return;
		}

		if (Loading) return;
		Loading = true;
		
		SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
		
		// LoadTutorial is static, so it reads no state from this screen.
		LoadTutorial(TutorialIDs.BuildHarvester);
	}
	public void OnBtn_BuildWalker_Input (ref POINTER_INFO ptr) {
		
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
		{
			return;
		}

		if (Loading) return;
		Loading = true;
		
		SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
		
		// Same flow as the other handlers: tap check, Loading guard, select sound, then load.
		LoadTutorial(TutorialIDs.BuildWalker);
	}
	
	public void OnBtn_FireCannon_Input (ref POINTER_INFO ptr) {
		
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
		{
			return;
		}

		if (Loading) return;
		Loading = true;
		
		SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
		
		LoadTutorial(TutorialIDs.FireCannon);
	}
	
	public void OnBtn_Introduction_Input (ref POINTER_INFO ptr) {
		
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
		{
			return;
		}

		if (Loading) return;
		Loading = true;
		
		SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
		
		LoadTutorial(TutorialIDs.Introduction);
	}
	
	public void OnBtn_MoveWalker_Input (ref POINTER_INFO ptr) {
		
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
		{
			return;
		}

		if (Loading) return;
		Loading = true;
		
		SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
		
		LoadTutorial(TutorialIDs.MoveWalker);
	}
	
	
	public void OnBtn_SelfDestruct_Input (ref POINTER_INFO ptr) {
		
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
		{
			return;
		}

		if (Loading) return;
		Loading = true;
		
		SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
		
		// SelfDestruct uses its own id directly; its completion marker in Start needs no second
		// tutorial.
		LoadTutorial(TutorialIDs.SelfDestruct);
	}

	public void OnBtn_Back_Input (ref POINTER_INFO ptr) {
		
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
		{
			return;
		}

		if (Loading) return;
		Loading = true;
		
		// Back plays the back sound and loads the main menu instead of a tutorial.
		SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Back);
		
		Application.LoadLevel("MainMenu");
	}
	
	// Update is called once per frame
	void Update () {
		// Escape returns to the main menu unless a common popup is open. This path neither checks
		// nor sets Loading.
		if(Input.GetKeyUp(KeyCode.Escape) && !CommonPopupManager.Instance.IsPopupOpen)
		{
			SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Back);
			Application.LoadLevel("MainMenu");
		}
	}
}
