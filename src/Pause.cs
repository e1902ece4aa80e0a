/*
 * Wires a pause button so that a tap plays the menu-select sound and then calls whoever is
 * assigned to OnPauseTapped, while setPauseState switches the button between usable and hidden.
 */
using UnityEngine;

public class Pause : MonoBehaviour
{
    public UIButton btn_Pause;
    public PackedSprite pS_Bgr;

    public delegate void dOnPauseTapped();

    public dOnPauseTapped OnPauseTapped;

    void Awake()
    {
        if (btn_Pause != null)
        {
            btn_Pause.SetInputDelegate(OnBtn_Pause_Input);
        }

    }

    public void setPauseState(bool isEnabled)
    {
        btn_Pause.SetControlState(isEnabled? UIButton.CONTROL_STATE.NORMAL: UIButton.CONTROL_STATE.DISABLED);
        // Turning off the renderer as well as disabling the control makes a disabled button
        // invisible.
        btn_Pause.gameObject.renderer.enabled = isEnabled;
    }

    public void OnBtn_Pause_Input(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.TAP:
            {
                SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
                if (OnPauseTapped != null)
                {
                    OnPauseTapped();
                }
            }break;
        }
    }
}
