using UnityEngine;

	// Usage instruction:
	// in C# scripts:
	// 
	//	 1. Check for button clicks :	public delegate void dOnOKTap();
	//									WErrorPopup.dOnOKTap  onOKTap;
	//
	//	 2. Usage of onOKTap		:	ep.onOKTap = new WErrorPopup.dOnOKTap(OnEPOkTap);
	//
	//   3. Methodes of the Instance:	public void setDesc(string)			// desc = description
	//									public void setExlamations(string)	// exlamations = text displayed parallelly to the error-symbol
	//									public void setBtnString(string)	// Button on the bottom of the popup can have a custom text too

public class WErrorPopup : MonoBehaviour {

	public UIButton btn_Ok;
	public SpriteText lbl_Desc;
	public SpriteText lbl_ExclamationMark;
	
	public dOnOKTap onOKTap;
	public delegate void dOnOKTap() ;

	private void Awake()
	{
		// Mobile HUD doubles the popup in x and y only, so depth ordering on z stays as authored.
		if( GfxSettings.HudMode == eHudMode.mobile ) 
		{
			gameObject.transform.localScale = new Vector3( 2f , 2f , 1f );
		}
		
		// An unassigned button is left unwired, but setBtnString would still fail on it.
		if ( btn_Ok != null ) {
			btn_Ok.SetInputDelegate( OnBtn_Ok_Input );
		}		
	}
	
	public void setBtnString(string s){ // set the text on the bottom
			btn_Ok.Text = s;
	}
	
	
	public void setDesc(string s){ // set description
		lbl_Desc.Text = s;
	}
	
	public void setExlamations(string s){ // sets a !!
		lbl_ExclamationMark.Text = s;
	}
	

	/// <summary>
	/// Only a TAP fires the callback; press, drag and release events are ignored. With no onOKTap
	/// set, the tap does nothing.
	/// </summary>
	public void OnBtn_Ok_Input ( ref POINTER_INFO ptr ) {	
		if ( ptr.evt != POINTER_INFO.INPUT_EVENT.TAP )	{
			return;
		}		
		if ( onOKTap != null ) {
			onOKTap();						
		}				
	}
			
}
