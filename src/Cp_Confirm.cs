/*
 * Yes/no confirmation content for CommonPopupManager. It shows a description and forwards OK and
 * cancel taps, plus the Escape key as cancel, to the callbacks the manager sets. Awake fits the
 * layout to the HUD mode and hooks up the buttons. Start localizes the labels, reading
 * lblYesString so the manager can change the OK text in between.
 */
using UnityEngine;

public class Cp_Confirm : MonoBehaviour
{
	public delegate void dOnCancelPressed();
    public delegate void dOnOkPressed();
    public UIButton btn_Ok;
    public UIButton btn_Cancel;
    public SpriteText lbl_Desc;
    public dOnCancelPressed OnCancelPressed = null;
    public dOnOkPressed OnOkPressed = null;
    Vector3 scaleVector = new Vector3(2f, 2f, 1f);

    /// <summary>
    /// This is the localization key for the OK label. It is read only in Start, so any change must
    /// be made before Start runs.
    /// </summary>
    public string lblYesString = "Label_Yes"; 

    void Awake()
    {
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
            btn_Ok.transform.localScale = scaleVector;
            btn_Cancel.transform.localScale = scaleVector;
            lbl_Desc.transform.localScale = scaleVector;

            // Doubles x and y of each button's offset to match the doubled scale, and keeps z.
            btn_Ok.transform.localPosition = new Vector3(btn_Ok.transform.localPosition.x * 2f, btn_Ok.transform.localPosition.y * 2f, btn_Ok.transform.localPosition.z);
            btn_Cancel.transform.localPosition = new Vector3(btn_Cancel.transform.localPosition.x * 2f, btn_Cancel.transform.localPosition.y * 2f, btn_Cancel.transform.localPosition.z);
        }
        btn_Ok.SetInputDelegate(OnBtn_Ok_Input);
        btn_Cancel.SetInputDelegate(OnBtn_Cancel_Input);

        if (GfxSettings.HudMode != eHudMode.mobile)
        {
            // Outside the mobile HUD the description is shifted 30 units down instead.
            lbl_Desc.transform.localPosition += Vector3.down * 30;
        }
    }

    void Start()
    {
        btn_Ok.Text = Localizer.Localize(lblYesString);
        btn_Cancel.Text = Localizer.Localize("Label_No");
    }

    public void setDesc(string desc)
    {
        lbl_Desc.Text = desc;
    }

    private void OnBtn_Ok_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
        if (OnOkPressed != null)
        {
            OnOkPressed();
        }
    }
    private void OnBtn_Cancel_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
        if (OnCancelPressed != null)
        {
            OnCancelPressed();
        }
    }

	/// <summary>
	/// Escape acts as cancel only when a cancel callback is set, and plays the sound only then,
	/// whereas a tap plays it every time.
	/// </summary>
	void Update () {
	    if(Input.GetKeyUp(KeyCode.Escape))
        {
            if (OnCancelPressed != null)
            {
                SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
                OnCancelPressed();
            }
        }
	}
}
