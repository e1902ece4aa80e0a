/*
 * Credits screen with a back button. The tap handler and CreditsFinshed both return to the main
 * menu, but only CreditsFinshed records a page view first.
 */
using UnityEngine;

public class Credits : MonoBehaviour {

    public UIButton btn_Back;
	
	void Awake(){
        btn_Back.SetInputDelegate(OnBtn_Back_Input);
        // Alpha zero makes the button's material transparent while the button still receives taps.
        btn_Back.renderer.material.color = new Color(0, 0, 0, 0);
    }

    void Start()
    {
    }

    void CreditsFinshed()
    {
        PlayerCommon.TrackPageView("/Credits");
        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Back);
        Application.LoadLevel("MainMenu");
    }

    private void OnBtn_Back_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;
        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Back);
        Application.LoadLevel("MainMenu");

    }
}
