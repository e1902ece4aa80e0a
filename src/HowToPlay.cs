/*
 * Runs the how-to-play screen in three modes: a main panel and two submenus, general info and tile
 * options. changeMode switches mode by moving panels far to the side rather than deactivating
 * them. It creates each submenu from its prefab on first use and reuses it afterwards. It also
 * points the back handler at the routine for the new mode. Back in a submenu returns to main,
 * while back in main or Escape raises OnBackTap for the owner.
 */
using UnityEngine;

public class HowToPlay : MonoBehaviour {
	//***********************************************************************//
	// Constants
	//***********************************************************************//

	//***********************************************************************//
	// Declaration
	//***********************************************************************//

	private enum eHtpModes {
		main,
		generalInfo,
		tileOptions
	}

	public delegate void dOnBackTap();
	/// <summary>
	/// A plain delegate field, so the owner assigns its handler directly; HowToPlayBase sets it to
	/// leave the scene.
	/// </summary>
	public dOnBackTap OnBackTap;

	private delegate void dOnBtn_BackTapped();
	/// <summary>
	/// Holds the back routine for the current mode; changeMode replaces it on every switch.
	/// </summary>
	private dOnBtn_BackTapped OnBtn_BackTapped;

	public UIButton btn_Back;
	public UIButton btn_GeneralInfo;
	public UIButton btn_TileOptions;
	public SpriteText lbl_Htp;

	public GameObject Main;

	public GameObject pGeneralInfoMenu;
	private GeneralInfoMenu gim;
	public GameObject pTileOptionsMenu;
	private TileOptionsMenu tom;

	public GameObject theParentGo;

	//Scaling
	private Vector3 scaleVector = new Vector3(1.25f, 1.25f, 1.25f);
	public GameObject background;
	public GameObject G1;




	//***********************************************************************//
	// Init Methods
	//***********************************************************************//

	void Awake() {
		// rescaling
		if(GfxSettings.HudMode == eHudMode.mobile){
			G1.transform.localScale = scaleVector;
			Main.transform.localScale = scaleVector;
			G1.transform.localPosition = new Vector3(72f, 72f, 0f);
		}

		if (btn_Back != null) {
			btn_Back.SetInputDelegate(new EZInputDelegate(OnBtn_Back_Input));
		}
		if (btn_GeneralInfo != null) {
			btn_GeneralInfo.SetInputDelegate(new EZInputDelegate(OnBtn_GeneralInfo_Input));
		}
		if (btn_TileOptions != null) {
			btn_TileOptions.SetInputDelegate(new EZInputDelegate(OnBtn_TileOptions_Input));
		}
	}

	// Use this for initialization
	void Start () {
		btn_Back.Text = Localizer.Localize("Label_Back");
		btn_GeneralInfo.Text = Localizer.Localize("Button_GeneralInfo");
		btn_TileOptions.Text = Localizer.Localize("Button_TileOptions");
		lbl_Htp.Text = Localizer.Localize("Label_HowToPlay");
		
		// Start ends in main mode, which also installs the back routine. Until then
		// OnBtn_BackTapped is null and back taps do nothing.
		changeMode(eHtpModes.main);
	}
	
	//***********************************************************************//
	// My Methods
	//***********************************************************************//

	private void changeMode(eHtpModes newMode) {
		switch(newMode) {
			case eHtpModes.main:
				// Hidden panels sit at x = -10000 and return to the origin when shown. The
				// submenus use z = -1, apart from the main panel's z of 0.
				Main.transform.localPosition = Vector3.zero;
				OnBtn_BackTapped = btn_BackTappedInMainMode;
				if(gim != null) {gim.gameObject.transform.localPosition = new Vector3(-10000,0,-1);}
				if(tom != null) {tom.gameObject.transform.localPosition = new Vector3(-10000,0,-1);}
				break;
			case eHtpModes.generalInfo:
				Main.transform.localPosition = new Vector3(-10000,0,0);
				OnBtn_BackTapped = btn_BackTappedInSubMode;
				if(gim == null) {
					// The first visit instantiates the prefab under theParentGo. Later visits only
					// move the same instance back into view, so it is not rebuilt.
					gim = ((GameObject)Instantiate(pGeneralInfoMenu)).GetComponent<GeneralInfoMenu>();
					gim.gameObject.transform.parent = theParentGo.transform;
					gim.gameObject.transform.localPosition = new Vector3(0,0,-1);
				}else {
					gim.transform.localPosition = new Vector3(0,0,-1);
				}
				break;
			case eHtpModes.tileOptions:
				Main.transform.localPosition = new Vector3(-10000,0,0);
				OnBtn_BackTapped = btn_BackTappedInSubMode;
				if(tom == null) {
					tom = ((GameObject)Instantiate(pTileOptionsMenu)).GetComponent<TileOptionsMenu>();
					tom.gameObject.transform.parent = theParentGo.transform;
					tom.gameObject.transform.localPosition = new Vector3(0,0,-1);
				}else {
					tom.transform.localPosition = new Vector3(0,0,-1);
				}
				break;
		}
	}

	/// <summary>
	/// Back from main leaves the screen by raising OnBackTap, if the owner assigned it.
	/// </summary>
	private void btn_BackTappedInMainMode() {
		if(OnBackTap != null) {
			OnBackTap();
		}
	}
	/// <summary>
	/// Back from a submenu stays on this screen and shows the main panel again.
	/// </summary>
	private void btn_BackTappedInSubMode() {
		changeMode(eHtpModes.main);
	}

	//***********************************************************************//
	// Callbacks
	//***********************************************************************//

	void OnBtn_Back_Input(ref POINTER_INFO ptr) {
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) {return;}

		// The back sound plays on every back tap, whichever mode handles it.
		SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Back);

		if(OnBtn_BackTapped != null) {
			OnBtn_BackTapped();
		}
	}

	void OnBtn_GeneralInfo_Input(ref POINTER_INFO ptr) {
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) {return;}
		
		// Opening a submenu plays the same Menu_Back sound as going back.
		SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Back);

		changeMode(eHtpModes.generalInfo);
	}

	void OnBtn_TileOptions_Input(ref POINTER_INFO ptr) {
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) {return;}
		
		SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Back);

		changeMode(eHtpModes.tileOptions);
	}

	//***********************************************************************//
	// Callbacks
	//***********************************************************************//

	private void Update() {
		// Escape calls OnBackTap directly in every mode, even inside a submenu. It does nothing
		// while CommonPopupManager reports an open popup.
		if(Input.GetKeyUp(KeyCode.Escape)) {
			if(OnBackTap != null && CommonPopupManager.Instance.IsPopupOpen == false) {
				OnBackTap();
			}
		}
	}

	//***********************************************************************//
	// Private Methods
	//***********************************************************************//
}
