/*
 * Radio panel for the player count. Awake wires the four buttons, starts CURRENT at any and turns
 * the any button on. Each handler, when its button is on, writes its value to CURRENT and passes
 * the same value to OnPlayerNoSelected.
 */
using UnityEngine;

public class Popup_PlayerNo : MonoBehaviour {
	
	public delegate void dOnPlayerNoSelected( ePlayerNo no ) ;
	public dOnPlayerNoSelected OnPlayerNoSelected;
	
	public UIRadioBtn rBtn_Any;
	public UIRadioBtn rBtn_2;
	public UIRadioBtn rBtn_3;
	public UIRadioBtn rBtn_4;
	
	public SpriteText lbl_Players;
	
	/// <summary>
	/// Static, so the choice outlives this component and all instances share one value; Awake
	/// resets it to any.
	/// </summary>
	public static ePlayerNo CURRENT;
	
	private void Awake () {
		rBtn_Any.SetValueChangedDelegate( OnRBtn_Any_ValueChanged );
		rBtn_2.SetValueChangedDelegate( OnRBtn_2_ValueChanged );
		rBtn_3.SetValueChangedDelegate( OnRBtn_3_ValueChanged );
		rBtn_4.SetValueChangedDelegate( OnRBtn_4_ValueChanged );
		
		CURRENT = ePlayerNo.any;
		rBtn_Any.Value = true;
	}
	
	// Use this for initialization
	void Start () {
		lbl_Players.Text = Localizer.Localize("Label_Players");
	}
	
	public void OnRBtn_Any_ValueChanged( IUIObject obj ) {
		UIRadioBtn rBtn = obj as UIRadioBtn;
		// Changes to off are ignored, and without a listener only CURRENT changes.
		if ( rBtn.Value ) {
			CURRENT = ePlayerNo.any;
			if ( OnPlayerNoSelected != null ) {
				OnPlayerNoSelected( ePlayerNo.any );
			}
		}
	}
	
	public void OnRBtn_2_ValueChanged( IUIObject obj ) {
		UIRadioBtn rBtn = obj as UIRadioBtn;
		if ( rBtn.Value ) {
			CURRENT = ePlayerNo.two;
			if ( OnPlayerNoSelected != null ) {
				OnPlayerNoSelected( ePlayerNo.two );
			}
		}
	}
	
	public void OnRBtn_3_ValueChanged( IUIObject obj ) {
		UIRadioBtn rBtn = obj as UIRadioBtn;
		if ( rBtn.Value ) {
			CURRENT = ePlayerNo.three;
			if ( OnPlayerNoSelected != null ) {
				OnPlayerNoSelected( ePlayerNo.three );
			}
		}
	}
	
	public void OnRBtn_4_ValueChanged( IUIObject obj ) {
		UIRadioBtn rBtn = obj as UIRadioBtn;
		if ( rBtn.Value ) {
			CURRENT = ePlayerNo.four;
			if ( OnPlayerNoSelected != null ) {
				OnPlayerNoSelected( ePlayerNo.four );
			}
		}
	}
}
