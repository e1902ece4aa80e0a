/*
 * CPU-difficulty picker with the same shape as the player-type picker. Three radio buttons each
 * report a tap as an eCpuStrenght through OnCpuLvlSelected, and setActiveButton reflects a level
 * chosen elsewhere. Its heading reuses the Button_CpuPlayer string.
 */
using UnityEngine;

public class SelectCpuStrenght : MonoBehaviour {

    public UIRadioBtn rBtn_Beginner;
    public UIRadioBtn rBtn_Skilled;
    public UIRadioBtn rBtn_Expert;
    public SpriteText lbl_CpuP;
    public delegate void dOnCpuLvlSelected(eCpuStrenght str);
    /// <summary>
    /// Receives the chosen level; when null, no handler is listening.
    /// </summary>
    public dOnCpuLvlSelected OnCpuLvlSelected;

    void Awake()
    {
        rBtn_Beginner.SetInputDelegate(OnBtn_Beginner_Input);
        rBtn_Skilled.SetInputDelegate(OnBtn_Skilled_Input);
        rBtn_Expert.SetInputDelegate(OnBtn_Expert_Input);
    }

    void Start()
    {
        rBtn_Beginner.Text = Localizer.Localize("Button_Beginner");
        rBtn_Skilled.Text = Localizer.Localize("Button_Skilled");
        rBtn_Expert.Text = Localizer.Localize("Button_Expert");
        lbl_CpuP.Text = Localizer.Localize("Button_CpuPlayer");
    }
    /// <summary>
    /// A value outside the three cases changes no button.
    /// </summary>
    public void setActiveButton(eCpuStrenght selected)
    {
        switch (selected)
        {
            case eCpuStrenght.beginner: rBtn_Beginner.Value = true; break;
            case eCpuStrenght.skilled: rBtn_Skilled.Value = true; break;
            case eCpuStrenght.expert: rBtn_Expert.Value = true; break;
        }
    }

    public void OnBtn_Beginner_Input(ref POINTER_INFO ptr)
    {
        // Non-tap events return, and with no subscriber the tap is dropped. Re-tapping the
        // selected level reports it again.
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

        if(OnCpuLvlSelected != null) OnCpuLvlSelected(eCpuStrenght.beginner);
    }

    public void OnBtn_Skilled_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

        if(OnCpuLvlSelected != null) OnCpuLvlSelected(eCpuStrenght.skilled);
    }

    public void OnBtn_Expert_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

        if(OnCpuLvlSelected != null) OnCpuLvlSelected(eCpuStrenght.expert);
    }

}
