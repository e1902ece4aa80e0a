/*
 * Wraps one cancel button. Awake hooks its input, Start gives it a localized label, and a tap
 * plays the select sound and then calls OnCancelTapped if set.
 */
using UnityEngine;

public class Cancel : MonoBehaviour {

    #region members

    public UIButton btn_Cancel;

    public delegate void dOnCancelTapped();
    /// <summary>
    /// A plain delegate field, not an event, so callers can assign it directly and replace any
    /// earlier handler.
    /// </summary>
    public dOnCancelTapped OnCancelTapped;

    #endregion

    #region inherited
    void Awake() {
        if (btn_Cancel != null) {
            btn_Cancel.SetInputDelegate(OnBtn_Cancel_Input);
        }
    }

    void Start() {
        btn_Cancel.Text = Localizer.Localize("Label_Cancel");
    }
    #endregion

    #region public methods
    public void setCancelState(bool isEnabled) {
        btn_Cancel.SetControlState(isEnabled ? UIButton.CONTROL_STATE.NORMAL : UIButton.CONTROL_STATE.DISABLED);
    }
    public void showCancel(bool visible) {
        // Hides by moving rather than deactivating. Vector3.down * -5000 points up, so the hidden
        // spot is 5000 units above this object's local position; the shown position is fixed.
        btn_Cancel.transform.localPosition = visible ? new Vector3(95.5f, -31.0f, -1.0f) : gameObject.transform.localPosition + Vector3.down * -5000f;
    }
    #endregion

    #region events
    public void OnBtn_Cancel_Input(ref POINTER_INFO ptr) {
        switch (ptr.evt) {
            case POINTER_INFO.INPUT_EVENT.TAP:
                SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);

                if (OnCancelTapped != null) {
                    OnCancelTapped();
                }
                break;
        }
    }
    #endregion

}
