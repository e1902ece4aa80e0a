/*
 * Name-entry content with a label chosen by mode, a text field and OK/Cancel buttons. The field's
 * commit and value-changed handlers keep fieldData equal to its latest content. A tap on either
 * button plays the select sound and passes that text to its callback, so cancel also receives what
 * was typed. Awake doubles the layout for the mobile HUD before the manager applies setMode and
 * the callbacks.
 */
using UnityEngine;

public class Cp_TextInput : MonoBehaviour
{
	public delegate void dOnCancelPressed(string tf);
    public delegate void dOnOkPressed(string tf);
    public enum eMode
    {
        setname,
        nametaken
    }

    public UIButton btn_Ok;
    public UIButton btn_Cancel;
    public SpriteText lbl_Desc;
    public UITextField tF_Input;

    eMode mode;

    public dOnCancelPressed OnCancelPressed = null;
    public dOnOkPressed OnOkPressed = null;
    Vector3 scaleVector = new Vector3(2f, 2f, 1f);

    /// <summary>
    /// Stays empty until the field reports a change or commit, so pressing OK right away passes an
    /// empty string.
    /// </summary>
    private string fieldData = string.Empty;

    void Awake()
    {
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
            btn_Ok.transform.localScale = scaleVector;
            btn_Cancel.transform.localScale = scaleVector;
            tF_Input.transform.localScale = scaleVector;
            lbl_Desc.transform.localScale = scaleVector;
            // Adds the label's own y to itself, doubling its vertical offset to match the doubled
            // scale.
            lbl_Desc.transform.localPosition += Vector3.up * lbl_Desc.transform.localPosition.y;

            btn_Ok.transform.localPosition = new Vector3(btn_Ok.transform.localPosition.x * 2f, btn_Ok.transform.localPosition.y * 2f, btn_Ok.transform.localPosition.z);
            btn_Cancel.transform.localPosition = new Vector3(btn_Cancel.transform.localPosition.x * 2f, btn_Cancel.transform.localPosition.y * 2f, btn_Cancel.transform.localPosition.z);
        }
        btn_Ok.SetInputDelegate(OnBtn_Ok_Input);
        btn_Cancel.SetInputDelegate(OnBtn_Cancel_Input);
        tF_Input.SetCommitDelegate(OnTf_Input_Commit);
        tF_Input.SetValueChangedDelegate(OnTf_Input_ValueChanged);
    }

    void Start()
    {
        btn_Ok.Text = Localizer.Localize("Label_WarningPopupButtonText");
        btn_Cancel.Text = Localizer.Localize("Label_Cancel");
    }

    /// <summary>
    /// Only these two modes set a label; the stored mode is not read anywhere else here.
    /// </summary>
    public void setMode(eMode mode)
    {
        this.mode = mode;
        switch (mode)
        {
            case eMode.nametaken:
                lbl_Desc.Text = Localizer.Localize("Label_NameTaken");
                break;
            case eMode.setname:
                lbl_Desc.Text = Localizer.Localize("Label_SetName");
                break;
        }
    }

    private void OnBtn_Ok_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
        if (OnOkPressed != null)
        {
            OnOkPressed(fieldData);
        }
    }
    private void OnBtn_Cancel_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
        if (OnCancelPressed != null)
        {
            OnCancelPressed(fieldData);
        }
    }
    
    private void OnTf_Input_Commit(IKeyFocusable field)
    {
        fieldData = field.Content;
    }

    public void OnTf_Input_ValueChanged(IUIObject obj)
    {
        UITextField field = obj as UITextField;
        fieldData = field.Content;
    }
}
