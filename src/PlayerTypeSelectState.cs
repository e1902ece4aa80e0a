/*
 * Player-type picker whose four radio buttons report taps as ePlayerTypeSelectButton values
 * through OnBtnTapped. setActiveButton lets the caller show the current type. Taps are passed on
 * even when the button is already selected, because the handlers use input events rather than
 * value changes.
 */
using UnityEngine;

public enum ePlayerTypeSelectButton{
	clear,computer,local,online,none
}

public class PlayerTypeSelectState : MonoBehaviour {

    public UIRadioBtn rBtn_Clear;
    public UIRadioBtn rBtn_Comp;
    public UIRadioBtn rBtn_Local;
    public UIRadioBtn rBtn_Online;
    public SpriteText lbl_PType;
    public delegate void dOnBtnTapped(ePlayerTypeSelectButton btn);
    /// <summary>
    /// Each handler null-checks this, so with nothing assigned a tap is dropped.
    /// </summary>
    public dOnBtnTapped OnBtnTapped;

    void Awake()
    {
        rBtn_Clear.SetInputDelegate(OnBtn_Clear_Input);
        rBtn_Comp.SetInputDelegate(OnBtn_Comp_Input);
        rBtn_Local.SetInputDelegate(OnBtn_Local_Input);
        rBtn_Online.SetInputDelegate(OnBtn_Online_Input);
    }

    void Start()
    {
        rBtn_Clear.Text = Localizer.Localize("Button_ClearSlot");
        rBtn_Comp.Text = Localizer.Localize("Button_CpuPlayer");
        rBtn_Local.Text = Localizer.Localize("Button_LocalPlayer");
        rBtn_Online.Text = Localizer.Localize("Button_OnlinePlayer");
        lbl_PType.Text = Localizer.Localize("Label_PlayerType");
    }

    /// <summary>
    /// Only computer, local and online select a button. Clear and none leave the group's current
    /// selection as it is.
    /// </summary>
    public void setActiveButton(ePlayerTypeSelectButton selected)
    {
        switch (selected)
        {
            case ePlayerTypeSelectButton.computer: rBtn_Comp.Value = true; break;
            case ePlayerTypeSelectButton.local: rBtn_Local.Value = true; break;
            case ePlayerTypeSelectButton.online: rBtn_Online.Value = true; break;
        }
    }

    public void OnBtn_Clear_Input(ref POINTER_INFO ptr)
    {
        // Only a completed TAP counts, and every other pointer event returns here.
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

        if(OnBtnTapped != null) OnBtnTapped(ePlayerTypeSelectButton.clear);
    }


    public void OnBtn_Comp_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

        if(OnBtnTapped != null) OnBtnTapped(ePlayerTypeSelectButton.computer);
    }

    public void OnBtn_Local_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

        if(OnBtnTapped != null) OnBtnTapped(ePlayerTypeSelectButton.local);
    }

    public void OnBtn_Online_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

        if(OnBtnTapped != null) OnBtnTapped(ePlayerTypeSelectButton.online);
    }


}
