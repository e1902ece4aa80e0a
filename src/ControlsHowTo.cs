/*
 * Fills the controls how-to panel's labels with localized text. On start only the tablet camera
 * headings are set, so the description labels keep the text they already hold.
 */
using UnityEngine;

public class ControlsHowTo : MonoBehaviour {


    public SpriteText lbl_ChangeCam;
    public SpriteText lbl_ChangeCamDesc;
    public SpriteText lbl_MoveCam;
    public SpriteText lbl_MoveCamDesc;
    public SpriteText lbl_Pause;
    public SpriteText lbl_PauseDesc;
    void Start()
    {
        TabletDesc();
    }

    /// <summary>
    /// Sets all three heading and description pairs from the desktop strings.
    /// </summary>
    void MacDesc()
    {

        lbl_ChangeCam.Text = Localizer.Localize("Label_ChangeCam");
        lbl_ChangeCamDesc.Text = Localizer.Localize("Label_ChangeCamera");

        lbl_MoveCam.Text = Localizer.Localize("Label_MoveCam");
        lbl_MoveCamDesc.Text = Localizer.Localize("Label_MoveCamera");

        lbl_Pause.Text = Localizer.Localize("Label_HtPPause");
        lbl_PauseDesc.Text = Localizer.Localize("Label_HtPPauseDesc");
    }

    /// <summary>
    /// Replaces only the two camera headings and leaves the pause labels as they are.
    /// </summary>
    void TabletDesc()
    {
        lbl_ChangeCam.Text = Localizer.Localize("Label_ChangeCamTablet");
        lbl_MoveCam.Text = Localizer.Localize("Label_MoveCamTablet");
    }
}
