/*
 * Time-limit picker whose three radio buttons write the chosen TimeLimits into the static
 * TIMELIMIT, which can be read without a reference to this component. Awake defaults it to 60 and
 * selects that button.
 */
using UnityEngine;

public class TimeLimit : MonoBehaviour {
	
	static public TimeLimits TIMELIMIT;
	
	public UIRadioBtn rBtn_60;
	public UIRadioBtn rBtn_90;
	public UIRadioBtn rBtn_Unlimited;
    public SpriteText lbl_TimeLimit;

	void Awake(){
		if(rBtn_60 != null) rBtn_60.SetValueChangedDelegate(OnRBtn_60_ValueChanged);
		if(rBtn_90 != null) rBtn_90.SetValueChangedDelegate(OnRBtn_90_ValueChanged);
		if(rBtn_Unlimited != null) rBtn_Unlimited.SetValueChangedDelegate(OnRBtn_Unlimited_ValueChanged);
		
		TIMELIMIT = TimeLimits.Limit60;
		rBtn_60.Value = true;
	}

    private void Start()
    {
        lbl_TimeLimit.Text = Localizer.Localize("Label_TimeLimit");
    }

	/// <summary>
	/// Enables or disables all three buttons together. True also selects 60. False unchecks it but
	/// leaves TIMELIMIT at its last value, since the handlers ignore deselection.
	/// </summary>
	public void setButtons(bool val){
		rBtn_60.controlIsEnabled = val; 
		rBtn_90.controlIsEnabled = val; 
		rBtn_Unlimited.controlIsEnabled = val; 

		rBtn_60.controlIsEnabled = val; 
		rBtn_90.controlIsEnabled = val; 
		rBtn_Unlimited.controlIsEnabled = val; 

		rBtn_60.Value = val; 
	}
	
	/// <summary>
	/// An unlisted value selects nothing, so TIMELIMIT then changes only through the button
	/// handlers.
	/// </summary>
	public void setTimeLimit(TimeLimits tl){
		switch(tl){
			case TimeLimits.Limit60:
				rBtn_60.Value = true;
				break;
			case TimeLimits.Limit90:
				rBtn_90.Value = true;
				break;
			case TimeLimits.Unlimited:
				rBtn_Unlimited.Value = true;
				break;
		}
	}
	
	private void OnRBtn_60_ValueChanged(IUIObject obj){
		UIRadioBtn selectedRBtn = obj as UIRadioBtn;
		if(selectedRBtn.Value) TIMELIMIT = TimeLimits.Limit60;
	}
	
	private void OnRBtn_90_ValueChanged(IUIObject obj){
		UIRadioBtn selectedRBtn = obj as UIRadioBtn;
		if(selectedRBtn.Value) TIMELIMIT = TimeLimits.Limit90;
	}
	
	private void OnRBtn_Unlimited_ValueChanged(IUIObject obj){
		UIRadioBtn selectedRBtn = obj as UIRadioBtn;
		if(selectedRBtn.Value) TIMELIMIT = TimeLimits.Unlimited;
	}
	
}
