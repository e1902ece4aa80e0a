/*
 * Shows the selected command's localized tooltip and price in the GUI camera's top-left corner,
 * and hides by shifting the object down.
 */
using UnityEngine;

public class ActionInfo : MonoBehaviour 
{
	public SpriteText lbl_SelectedCommand;
	public SpriteText lbl_Price;
	public PackedSprite pS_Money;

	private bool isVisible = false;
	private Vector3 showPos = Vector3.zero;
	
	private void Awake()
	{
		Deselect();
		
	}
	
	public void setVisibility(bool isVisible)
	{
		
		this.isVisible = isVisible;
		// Hiding adds -10000 to y from the current position, and showing restores showPos.
		gameObject.transform.localPosition = isVisible ? showPos : gameObject.transform.localPosition + Vector3.up * -10000;
	}
	
	#region Utilities
	
	public void setCommandText(string s)
	{
		// An empty string clears the label without a lookup; s must not be null.
		if (s.Length > 0)
			lbl_SelectedCommand.Text = Localizer.Localize(s);
		else
			lbl_SelectedCommand.Text = string.Empty;
	}
	
	
	public void setPrice(int price)
	{
		if (price <= 0)
		{
			lbl_Price.Text = string.Empty;
			pS_Money.gameObject.renderer.enabled = false;
		}
		else
		{
			lbl_Price.Text = price.ToString();
			pS_Money.gameObject.renderer.enabled = true;
			lbl_SelectedCommand.Text = Color.yellow.ToString() + lbl_SelectedCommand.Text;
		}
	}
	#endregion
	
	public void Deselect()
	{
		setPrice(0);
		lbl_SelectedCommand.Text = string.Empty;
	}
	
	public void OnLayoutChanged()
	{
		positionThis();
	}
	
	private void positionThis()
	{
		
		float width = 0;
		float height = 0;
		
		if (GuiManagerExtra.guiCam != null)
		{
			height = GuiManagerExtra.guiCam.orthographicSize;
			// orthographicSize is half the view height, so multiplying by the aspect ratio gives
			// half the width: size 5 at 1600x900 yields showPos (-8.89, 5, z). Without guiCam,
			// showPos is (0, 0, z).
			width = GuiManagerExtra.guiCam.orthographicSize * (Screen.width / (float)Screen.height);
		}
		
		showPos = new Vector3(-width, height, gameObject.transform.localPosition.z);
		
		if (isVisible)
			gameObject.transform.localPosition = showPos;
	}
}
