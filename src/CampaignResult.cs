/*
 * Shows a campaign result banner for a fixed time and then removes itself. Start localizes the
 * result key, waits Duration seconds, raises OnResultsClose and destroys the GameObject. The
 * setters fill the side picture, title and name.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class CampaignResult : MonoBehaviour {

    #region members

    public PackedSprite pSprite_Side;
    public SpriteText lbl_Name;
    public SpriteText lbl_Title;
    public SpriteText lbl_Result;
	public string result;
	
	/// <summary>
	/// Shared by all instances; Start reads it once when the wait begins.
	/// </summary>
	static public float Duration=5.0f;

    public delegate void dOnResultsClose();
    public event dOnResultsClose OnResultsClose = null;

    #endregion

    #region inherited
    IEnumerator Start() {
        lbl_Result.Text = Localizer.Localize(result);
        yield return new WaitForSeconds(Duration);

        if(OnResultsClose != null) OnResultsClose();
        Destroy(this.gameObject);
    }
    #endregion

    #region public methods
    public void setSidePic(eCampaign side)
    {
        // The enum value is used directly as the sprite state index, so the enum order must match
        // the sprite's state order.
        pSprite_Side.SetState((int)side);
    }
    public void setTitle(string title) {
        lbl_Title.Text = title;
    }
    public void setName(string name) {
        lbl_Name.Text = name;
    }

    #endregion
}
