/*
 * Faction picker whose four buttons map F to Freemen, P to Pirates, C to Cartel and E to Empire,
 * with each tap reported through OnSidePicked. Start wires the buttons and greys out any faction
 * that CreateBattle.AVALIABLE_FACTIONS marks as unavailable.
 */
using UnityEngine;

public class SideSelect : MonoBehaviour {

    public UIButton btn_F;
    public UIButton btn_P;
    public UIButton btn_C;
    public UIButton btn_E;
    public delegate void dOnSidePicked(Factions whichOne);
    public dOnSidePicked OnSidePicked;

    void Start()
    {
        if (btn_F != null) btn_F.SetInputDelegate(OnBtn_F_Input);
        if (btn_P != null) btn_P.SetInputDelegate(OnBtn_P_Input);
        if (btn_C != null) btn_C.SetInputDelegate(OnBtn_C_Input);
        if (btn_E != null) btn_E.SetInputDelegate(OnBtn_E_Input);

        //Unavailable factions are greyed out
        if (!CreateBattle.AVALIABLE_FACTIONS[Factions.Freemen])     btn_F.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        // Availability is read only once, here in Start, and the tap handlers do not check it
        // again. A later change to AVALIABLE_FACTIONS shows only when Start runs on a new
        // instance.
        if (!CreateBattle.AVALIABLE_FACTIONS[Factions.Cartel])      btn_C.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        if (!CreateBattle.AVALIABLE_FACTIONS[Factions.Empire])      btn_E.SetControlState(UIButton.CONTROL_STATE.DISABLED);
        if (!CreateBattle.AVALIABLE_FACTIONS[Factions.Pirates])     btn_P.SetControlState(UIButton.CONTROL_STATE.DISABLED);
    }
	
    public void OnBtn_F_Input(ref POINTER_INFO ptr)
    {
        // Only TAP events pass, and with no OnSidePicked subscriber the tap is dropped.
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

        if (OnSidePicked != null) OnSidePicked(Factions.Freemen);
    }

    public void OnBtn_P_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

        if (OnSidePicked != null) OnSidePicked(Factions.Pirates);
    }

    public void OnBtn_C_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

        if (OnSidePicked != null) OnSidePicked(Factions.Cartel);
    }

    public void OnBtn_E_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

        if (OnSidePicked != null) OnSidePicked(Factions.Empire);
    }
}
