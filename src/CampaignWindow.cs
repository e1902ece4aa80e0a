/*
 * Campaign mission window that shows a description and a mission name. A tap on Continue clears
 * both labels, destroys the window, raises OnContinuePressed and plays the menu select sound.
 */
using UnityEngine;

public class CampaignWindow : MonoBehaviour {

    #region members

    public UIButton btn_Continue;
    public SpriteText lbl_Desc;
    public SpriteText lbl_MissionName;

    public delegate void dOnContinuePressed();
    public event dOnContinuePressed OnContinuePressed = null;	

    #endregion

    #region inherited
    void Awake() {
        if (btn_Continue != null) {
            btn_Continue.SetInputDelegate(OnBtn_Continue_Input);
        }
    }
    #endregion

    #region public methods
    public void setDesc(string desc) {
        lbl_Desc.Text = desc;
    }
    public void setMissionName(string missionName) {
        lbl_MissionName.Text = missionName;
    }
    /// <summary>
    /// Sets the description, then activates the GameObject; the mission name keeps whatever was
    /// last set.
    /// </summary>
    public void setDescriptionAndOpen(string desc, int faction) {
        setDesc(desc);
        gameObject.SetActive(true);
    }
    #endregion

    #region events
    public void OnBtn_Continue_Input(ref POINTER_INFO ptr) {
        switch (ptr.evt) {
            case POINTER_INFO.INPUT_EVENT.TAP:
                lbl_Desc.Text = string.Empty;
                lbl_MissionName.Text = string.Empty;

                // Destroy is deferred to the end of the frame, so the event and the sound below
                // still run in this call.
                Destroy(this.gameObject);

                if (OnContinuePressed != null) {
                    OnContinuePressed();
                }

                SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
                break;
        }
    }
    #endregion

}
