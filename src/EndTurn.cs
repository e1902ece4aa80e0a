/*
 * End-turn button with a sliding Ok/Cancel confirmation panel. Tapping End Turn raises OnSpeedUp
 * in speed-up mode, otherwise slides the panel. In both cases it enables Ok and Cancel. Ok slides
 * the panel and raises OnEndTurn, Cancel only slides it, and both then disable Ok and Cancel.
 * playSlideAnims reverses direction on every call, so calls must alternate to match the panel's
 * state.
 */
using UnityEngine;

public class EndTurn : MonoBehaviour {

    #region members

    public UIButton btn_EndTurn;
    public UIButton btn_Ok;
    public UIButton btn_Cancel;
    public SpriteText lbl_WarFounds;
    public GameObject OkCancel;

    private bool isSpeedUpMode = false;
    /// <summary>
    /// Starts at -1, so the first playSlideAnims call flips it to +1 and plays forward.
    /// </summary>
    private float animSpeed = -1.0f;

    public delegate void dOnEndTurn();
    public event dOnEndTurn OnEndTurn = null;

    public delegate void dOnSpeedUp();
    public event dOnSpeedUp OnSpeedUp = null;
    #endregion

    #region inherited
    void Awake() {
        if (btn_Cancel != null) {
            btn_Cancel.SetInputDelegate(OnBtn_Cancel_Input);
        }
        if (btn_Ok != null) {
            btn_Ok.SetInputDelegate(OnBtn_Ok_Input);
        }
        if (btn_EndTurn != null) {
            btn_EndTurn.SetInputDelegate(OnBtn_EndTurn_Input);
        }
    }
    #endregion



    #region public methods
    void playSlideAnims() {
        animSpeed *= -1.0f;

        float time = 0.0f;

        // Playing backward must start from the clip's end rather than 0.
        if (animSpeed == -1.0f) {
            animSpeed = -1.0f;
            time = OkCancel.animation["Anim_EndTurnOkCancelSlide"].length;
        }

        // A slide still running is reversed from its current time, so it does not jump.
        if (OkCancel.animation.isPlaying) {
            time = OkCancel.animation["Anim_EndTurnOkCancelSlide"].time;
        }

        OkCancel.animation["Anim_EndTurnOkCancelSlide"].speed = animSpeed;
        OkCancel.animation["Anim_EndTurnOkCancelSlide"].time = time;
        OkCancel.animation.Play("Anim_EndTurnOkCancelSlide");
    }
    public void setWarFounds(int amount) {
        // Example: 250 is shown as "+250".
        lbl_WarFounds.Text = "+" + amount;
    }

    public void setEndTurnButtonState(bool isEnabled)
    {
        // Hides the renderer as well as disabling the button.
        btn_EndTurn.gameObject.renderer.enabled = isEnabled;
        if (isEnabled)
        {
            btn_EndTurn.SetControlState(UIButton.CONTROL_STATE.NORMAL);
        }
        else
        {
            btn_EndTurn.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        }
    }

    /// <summary>
    /// Write-only; decides whether the End Turn tap raises OnSpeedUp or slides the panel.
    /// </summary>
    public bool IsSpeedUpMode { set { isSpeedUpMode = value; } }
    #endregion

    #region events
    public void OnBtn_Cancel_Input(ref POINTER_INFO ptr) {
        switch (ptr.evt) {
            case POINTER_INFO.INPUT_EVENT.TAP:
                SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
                playSlideAnims();
                btn_Cancel.SetControlState(UIButton.CONTROL_STATE.DISABLED);
                btn_Ok.SetControlState(UIButton.CONTROL_STATE.DISABLED);
                break;
        }
    }

    public void OnBtn_Ok_Input(ref POINTER_INFO ptr) {
        switch (ptr.evt) {
            // Ok and End Turn react to RELEASE as well as TAP; Cancel reacts to TAP only.
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.TAP:
                playSlideAnims();
                if (OnEndTurn != null) {
                    OnEndTurn();
                }
                btn_Ok.SetControlState(UIButton.CONTROL_STATE.DISABLED);
                btn_Cancel.SetControlState(UIButton.CONTROL_STATE.DISABLED);
                break;
        }
    }

    public void OnBtn_EndTurn_Input(ref POINTER_INFO ptr) {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.TAP:
                if (isSpeedUpMode)
                {
                    if (OnSpeedUp != null)
                    {
                        OnSpeedUp();
                    }
                }
                else
                {
                    playSlideAnims();
                }
                
                // Enabled even in speed-up mode, where the panel did not slide.
                btn_Ok.SetControlState(UIButton.CONTROL_STATE.NORMAL);
                btn_Cancel.SetControlState(UIButton.CONTROL_STATE.NORMAL);
                break;
        }
    }
    #endregion
}
