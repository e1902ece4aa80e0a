/*
 * Tabbed how-to-play screen in which seven radio buttons each swap the text shown in one info
 * label. Tab 1 instead instantiates the controls prefab under the info background. Every other tab
 * destroys that instance before writing its text, so at most one copy exists at a time. Start
 * selects tab 0 and shows the background overview.
 */
using UnityEngine;

public class GeneralInfoMenu : MonoBehaviour {
	
	/// <summary>
	/// Enlarges the whole menu by a quarter on the mobile HUD.
	/// </summary>
	private Vector3 scaleVector = new Vector3(1.25f, 1.25f, 1.25f);
	
	public UIRadioBtn rBtn_0;
	public UIRadioBtn rBtn_1;
	public UIRadioBtn rBtn_2;
	public UIRadioBtn rBtn_3;
	public UIRadioBtn rBtn_4;
    public UIRadioBtn rBtn_5;
    public UIRadioBtn rBtn_6;
	public SpriteText lbl_Info;
	public PackedSprite pS_InfoAreaBgr;
	public GameObject pControlsHowTo;
	/// <summary>
	/// Live instance of pControlsHowTo, null while a text tab is shown.
	/// </summary>
	private GameObject controlsHowTo;
	
	void Awake(){
		if (GfxSettings.HudMode == eHudMode.mobile) gameObject.transform.localScale = scaleVector;
		
		if(rBtn_0 != null) rBtn_0.SetInputDelegate(OnRBtn_0_Input);
		if(rBtn_1 != null) rBtn_1.SetInputDelegate(OnRBtn_1_Input);
		if(rBtn_2 != null) rBtn_2.SetInputDelegate(OnRBtn_2_Input);
		if(rBtn_3 != null) rBtn_3.SetInputDelegate(OnRBtn_3_Input);
		if(rBtn_4 != null) rBtn_4.SetInputDelegate(OnRBtn_4_Input);
        if (rBtn_5 != null) rBtn_5.SetInputDelegate(OnRBtn_5_Input);
        if (rBtn_6 != null) rBtn_6.SetInputDelegate(OnRBtn_6_Input);
	}

    void Start()
    {
        rBtn_0.Text = Localizer.Localize("Button_Overview");
        rBtn_1.Text = Localizer.Localize("Button_Controls");
        rBtn_2.Text = Localizer.Localize("Button_VictoryConditions");
        rBtn_3.Text = Localizer.Localize("Button_BuildingCapturing");
        rBtn_4.Text = Localizer.Localize("Button_SupportingFunds");
        rBtn_5.Text = Localizer.Localize("Button_ChainReaction");
        rBtn_6.Text = Localizer.Localize("Label_EliminationBonus");

		rBtn_0.Value = true;
        lbl_Info.Text = Localizer.Localize("Label_HowToPlayBackgroundInformation");

    }

    /// <summary>
    /// Destroys the controls how to.
    /// </summary>
	void DestroyHowTo(){
		if(controlsHowTo != null) Destroy(controlsHowTo);
	}
	
	/// <summary>
	/// Each tab handler reacts only to TAP events and ignores every other pointer event the button
	/// delivers.
	/// </summary>
	void OnRBtn_0_Input(ref POINTER_INFO ptr){
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			DestroyHowTo();
			lbl_Info.Text = Localizer.Localize("Label_HowToPlayBackgroundInformation");
		}
	}
	
	void OnRBtn_1_Input(ref POINTER_INFO ptr){
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			// The null check makes repeated taps on this tab reuse the existing panel instead of
			// stacking copies.
			if(controlsHowTo == null){
				// Clears the label so its text does not appear alongside the panel.
				lbl_Info.Text = string.Empty;
				controlsHowTo = Instantiate(pControlsHowTo) as GameObject;
				controlsHowTo.transform.parent = pS_InfoAreaBgr.transform;
				// Centres the panel on the background, one unit off it on z.
				controlsHowTo.transform.localPosition = new Vector3(0f, 0f, -1f);
                // Assigning a parent keeps the world scale, so under the 1.25-scaled mobile menu
                // the local scale drops to about 0.8. Resetting it to one lets the panel take on
                // the menu's enlargement.
                if (GfxSettings.HudMode == eHudMode.mobile) controlsHowTo.transform.localScale = Vector3.one;
			}
		}
	}
	
	void OnRBtn_2_Input(ref POINTER_INFO ptr){
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			DestroyHowTo();
			lbl_Info.Text = Localizer.Localize("Desc_VictoryConditions");
		}
	}
	
	void OnRBtn_3_Input(ref POINTER_INFO ptr){
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			DestroyHowTo();
			lbl_Info.Text = Localizer.Localize("Desc_BuildingCapturing");
		}
	}
	
	void OnRBtn_4_Input(ref POINTER_INFO ptr){
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			DestroyHowTo();
			lbl_Info.Text = Localizer.Localize("Desc_SupportingFunds");
		}
	}

    void OnRBtn_5_Input(ref POINTER_INFO ptr){
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			DestroyHowTo();
			lbl_Info.Text = Localizer.Localize("Desc_ChainReaction");
		}
	}

    void OnRBtn_6_Input(ref POINTER_INFO ptr){
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			DestroyHowTo();
			lbl_Info.Text = Localizer.Localize("Desc_EliminationBonus");
		}
	}
}
