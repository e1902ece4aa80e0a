/*
 * Fills a campaign map results panel. Start sets the four caption labels from localized keys, and
 * setAmounts writes the three value labels from strings supplied by the caller.
 */
using UnityEngine;

public class CampaignMatchResults : MonoBehaviour {

    #region members

    public SpriteText lbl_Before;
    public SpriteText lbl_BeforeAmount;
    public SpriteText lbl_CpEarned;
    public SpriteText lbl_CurrentCp;
    public SpriteText lbl_CurrentCpAmount;
    public SpriteText lbl_Now;
    public SpriteText lbl_NowAmount;

    #endregion

    #region inherited
    void Start() {
        lbl_Before.Text = Localizer.Localize("Label_EmoPointsEarnedOnThisMapBefore");
        lbl_Now.Text = Localizer.Localize("Label_EmoPointsEarnedOnThisMapNow");
        lbl_CpEarned.Text = Localizer.Localize("Label_EarnedEmoPoints");
        lbl_CurrentCp.Text = Localizer.Localize("Label_TotalEmoPoints");
    }
    #endregion

    #region public methods
    /// <summary>
    /// Strings are shown exactly as given. Start never touches these labels, so this can be called
    /// before or after Start.
    /// </summary>
    public void setAmounts(string beforeA, string nowA, string cCpA) {
        lbl_BeforeAmount.Text = beforeA;
        lbl_NowAmount.Text = nowA;
        lbl_CurrentCpAmount.Text = cCpA;
    }
    #endregion
}
