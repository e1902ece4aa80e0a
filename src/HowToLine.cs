/*
 * Shows one how-to line, enlarging its label on mobile HUDs; setDesc appends text rather than
 * replacing it.
 */
using UnityEngine;

public class HowToLine : MonoBehaviour 
{
	public SpriteText lbl_Desc;
	
	private void Awake() 
	{
		if( GfxSettings.HudMode == eHudMode.mobile )
		{
			lbl_Desc.characterSize = 26;
		}
	}
	
	public void setDesc( string desc ) 
	{
		lbl_Desc.Text += desc;
	}
}
