/*
 * Shows a help page for seven tile types. Each radio button puts a localized description in
 * lbl_Info and swaps in an example commands panel built from a prefab. Awake attaches the tap
 * handlers and loads the seven prefabs from Resources, using the PC-suffixed set unless the HUD is
 * mobile. Start labels the buttons and selects the first tile. showCommands keeps one panel
 * instance at a time under commandsParent.
 */
using UnityEngine;

public class TileOptionsMenu : MonoBehaviour {
	//***********************************************************************//
	// Constants
	//***********************************************************************//
	
	//***********************************************************************//
	// Declaration
	//***********************************************************************//

	public UIRadioBtn rBtn_0;
	public UIRadioBtn rBtn_1;
	public UIRadioBtn rBtn_2;
	public UIRadioBtn rBtn_3;
	public UIRadioBtn rBtn_4;
	public UIRadioBtn rBtn_5;
	public UIRadioBtn rBtn_6;

	public SpriteText lbl_Info;

	public GameObject commandsParent;
	/// <summary>
	/// The panel instance now shown; null until the first showCommands call in Start.
	/// </summary>
	private GameObject actCommands;
	
	/// <summary>
	/// Prefab references loaded in Awake; showCommands copies them and never changes them.
	/// </summary>
	private GameObject pCommands_Ammo;
	private GameObject pCommands_Armory;
	private GameObject pCommands_Cannon;
	private GameObject pCommands_Carrier;
	private GameObject pCommands_Harvester;
	private GameObject pCommands_PowerHarvest;
	private GameObject pCommands_Walker;

	//Scaling
	private Vector3 scaleVector = new Vector3(1.25f, 1.25f, 1.25f);

	//***********************************************************************//
	// Init Methods
	//***********************************************************************//
	
	void Awake() {
		// rescaling
		if(GfxSettings.HudMode == eHudMode.mobile){
			// On mobile the whole menu is enlarged by a quarter, and showCommands resets each
			// panel's local scale so the panel follows this enlargement.
			transform.localScale = scaleVector;
		}

		if (rBtn_0 != null) {
			rBtn_0.SetInputDelegate(new EZInputDelegate(OnRBtn_0_Input));
		}
		if (rBtn_1 != null) {
			rBtn_1.SetInputDelegate(new EZInputDelegate(OnRBtn_1_Input));
		}
		if (rBtn_2 != null) {
			rBtn_2.SetInputDelegate(new EZInputDelegate(OnRBtn_2_Input));
		}
		if (rBtn_3 != null) {
			rBtn_3.SetInputDelegate(new EZInputDelegate(OnRBtn_3_Input));
		}
		if (rBtn_4 != null) {
			rBtn_4.SetInputDelegate(new EZInputDelegate(OnRBtn_4_Input));
		}
		if (rBtn_5 != null) {
			rBtn_5.SetInputDelegate(new EZInputDelegate(OnRBtn_5_Input));
		}
		if (rBtn_6 != null) {
			rBtn_6.SetInputDelegate(new EZInputDelegate(OnRBtn_6_Input));
		}

		// load the commands prefabs
		if(GfxSettings.HudMode != eHudMode.mobile) {
			pCommands_Ammo = Resources.Load("Commands_AmmoPC") as GameObject;
			pCommands_Armory = Resources.Load("Commands_ArmoryPC") as GameObject;
			pCommands_Cannon = Resources.Load("Commands_CannonPC") as GameObject;
			pCommands_Carrier = Resources.Load("Commands_CarrierPC") as GameObject;
			pCommands_Harvester = Resources.Load("Commands_HarvesterPC") as GameObject;
			pCommands_PowerHarvest = Resources.Load("Commands_PowerHarvestPC") as GameObject;
			pCommands_Walker = Resources.Load("Commands_WalkerPC") as GameObject;
		}else{
			pCommands_Ammo = Resources.Load("Commands_Ammo") as GameObject;
			pCommands_Armory = Resources.Load("Commands_Armory") as GameObject;
			pCommands_Cannon = Resources.Load("Commands_Cannon") as GameObject;
			pCommands_Carrier = Resources.Load("Commands_Carrier") as GameObject;
			pCommands_Harvester = Resources.Load("Commands_Harvester") as GameObject;
			pCommands_PowerHarvest = Resources.Load("Commands_PowerHarvest") as GameObject;
			pCommands_Walker = Resources.Load("Commands_Walker") as GameObject;
		}
	}
	
	// Use this for initialization
	void Start () {
		// Labels are set in Start, after Awake has loaded the prefabs that the first showCommands
		// call below needs.
		rBtn_0.Text = Localizer.Localize("Button_Harvester");
		rBtn_1.Text = Localizer.Localize("Button_PowerHarvest");
		rBtn_2.Text = Localizer.Localize("Button_Cannon");
		rBtn_3.Text = Localizer.Localize("Button_Ammo");
		rBtn_4.Text = Localizer.Localize("Button_Barrack");
		rBtn_5.Text = Localizer.Localize("Button_Unit");
		rBtn_6.Text = Localizer.Localize("Button_Airship");

		// Selects the first radio button so the selected button matches the harvester description
		// and panel shown at start.
		rBtn_0.Value = true;
		lbl_Info.Text = Localizer.Localize("Desc_Harvester");
		
		showCommands(pCommands_Harvester);
	}
	
	//***********************************************************************//
	// My Methods
	//***********************************************************************//

	private void showCommands(GameObject commands) {
		// DestroyImmediate removes the old panel at once, so two panels never overlap under
		// commandsParent within the same frame.
		if(actCommands != null){DestroyImmediate(actCommands);}
		actCommands = Instantiate(commands) as GameObject;
		// Parenting keeps the world transform, so the local position is set right after. z = -1
		// offsets the panel from the parent's plane.
		actCommands.transform.parent = commandsParent.transform;
		actCommands.transform.localPosition = new Vector3(0,0,-1);
		// Only on mobile is the local scale reset to one. The panel then takes on the menu's 1.25
		// enlargement instead of keeping the scale it got from parenting.
		if(GfxSettings.HudMode == eHudMode.mobile){actCommands.transform.localScale = Vector3.one;}
	}

	//***********************************************************************//
	// Callbacks
	//***********************************************************************//
	
	void OnRBtn_0_Input(ref POINTER_INFO ptr) {
		// Each handler follows this pattern: ignore events other than a tap, then show the
		// matching description and panel.
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) {return;}
		
		lbl_Info.Text = Localizer.Localize("Desc_Harvester");
		showCommands(pCommands_Harvester);
	}
	
	void OnRBtn_1_Input(ref POINTER_INFO ptr) {
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) {return;}
		
		lbl_Info.Text = Localizer.Localize("Desc_PowerHarvest");
		showCommands(pCommands_PowerHarvest);
	}
	
	void OnRBtn_2_Input(ref POINTER_INFO ptr) {
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) {return;}
		
		lbl_Info.Text = Localizer.Localize("Desc_Cannon");
		showCommands(pCommands_Cannon);
	}
	
	void OnRBtn_3_Input(ref POINTER_INFO ptr) {
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) {return;}
		
		lbl_Info.Text = Localizer.Localize("Desc_Ammo");
		showCommands(pCommands_Ammo);
	}
	
	void OnRBtn_4_Input(ref POINTER_INFO ptr) {
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) {return;}
		
		lbl_Info.Text = Localizer.Localize("Desc_Barrack");
		// The barrack button shows the armory commands panel.
		showCommands(pCommands_Armory);
	}
	
	void OnRBtn_5_Input(ref POINTER_INFO ptr) {
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) {return;}
		
		lbl_Info.Text = Localizer.Localize("Desc_Unit");
		// The unit button shows the walker commands panel.
		showCommands(pCommands_Walker);
	}
	
	void OnRBtn_6_Input(ref POINTER_INFO ptr) {
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) {return;}
		
		lbl_Info.Text = Localizer.Localize("Desc_Airship");
		// The airship button shows the carrier commands panel.
		showCommands(pCommands_Carrier);
	}
	
	//***********************************************************************//
	// Callbacks
	//***********************************************************************//
	
	//***********************************************************************//
	// Private Methods
	//***********************************************************************//
}
