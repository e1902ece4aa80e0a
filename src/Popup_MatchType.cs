/*
 * Radio panel that keeps the chosen match type in the static CURRENT, starting at friendly, and
 * reports each selection through OnMatchTypeSelected.
 */
using UnityEngine;

public class Popup_MatchType : MonoBehaviour {
	
	public delegate void dOnMatchTypeSelected() ;
	public dOnMatchTypeSelected OnMatchTypeSelected ;
	
	public UIRadioBtn rBtn_F;
	public UIRadioBtn rBtn_R;
	
	public SpriteText lbl_MType;
	
	public static eMatchType CURRENT;
	
	private void Awake() {
		rBtn_F.SetValueChangedDelegate( OnRBtn_F_ValueChanged );
		rBtn_R.SetValueChangedDelegate( OnRBtn_R_ValueChanged );
		CURRENT = eMatchType.friendly ;
		rBtn_F.Value = true;
	}
	
	void Start () {
		lbl_MType.Text = Localizer.Localize( "Label_MatchType" );
		rBtn_F.Text = Localizer.Localize( "Button_Friendly" );
		rBtn_R.Text = Localizer.Localize( "Button_Ranked" );
	}
	
	public void OnRBtn_F_ValueChanged( IUIObject obj ) {
		UIRadioBtn rBtn = obj as UIRadioBtn;
		// Only a button whose value is now on updates CURRENT and notifies; a change to off is
		// ignored, and a missing listener is allowed.
		if ( rBtn.Value ) {
			CURRENT = eMatchType.friendly;
			if ( OnMatchTypeSelected != null ) {
				OnMatchTypeSelected();
			}
		}
		
	}
	
	public void OnRBtn_R_ValueChanged( IUIObject obj ) {
		UIRadioBtn rBtn = obj as UIRadioBtn;
		if ( rBtn.Value ) {
			CURRENT = eMatchType.ranked;
			if ( OnMatchTypeSelected != null ) {
				OnMatchTypeSelected();
			}
		}
	}
}
