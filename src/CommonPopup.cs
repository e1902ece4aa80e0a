/*
 * Forwards taps on the popup's input-eater and background buttons to one optional callback, which
 * CommonPopupManager.addBackgroundTapWatcher installs. Other pointer events are ignored.
 */
using UnityEngine;

public class CommonPopup : MonoBehaviour
{
	public delegate void dOnTapInputEaten();
    public UIButton btn_InputEater;
    public UIButton btn_Bgr;
    public dOnTapInputEaten OnTapInputEaten = null;

    void Awake()
    {
        btn_InputEater.SetInputDelegate(OnBtn_Background_Input);
        btn_Bgr.SetInputDelegate(OnBtn_Background_Input);
    }

    public void OnBtn_Background_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

        if (OnTapInputEaten != null)
        {
            OnTapInputEaten();
        }
    }
}
