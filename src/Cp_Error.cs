/*
 * Single-button error content. It shows a description, and a tap on OK plays the select sound and
 * calls the OK callback if one is set. In the mobile HUD, Awake doubles the label and button scale
 * and the button's x and y offset; Start sets the localized button text.
 */
using UnityEngine;

public class Cp_Error : MonoBehaviour
{
	public delegate void dOnOkPressed();
    public UIButton btn_Ok;
    public SpriteText lbl_Desc;
    public dOnOkPressed OnOkPressed = null;
    Vector3 scaleVector = new Vector3(2f, 2f, 1f);

    void Awake()
    {
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
            lbl_Desc.transform.localScale = scaleVector;
            btn_Ok.transform.localScale = scaleVector;

            btn_Ok.transform.localPosition = new Vector3(btn_Ok.transform.localPosition.x * 2f, btn_Ok.transform.localPosition.y * 2f, btn_Ok.transform.localPosition.z);
        }
        btn_Ok.SetInputDelegate(OnBtn_Ok_Input);
    }

    void Start()
    {
        btn_Ok.Text = Localizer.Localize("Label_WarningPopupButtonText");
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
}
