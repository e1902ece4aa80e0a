/*
 * Builds the settings screen from a sound panel and a video panel and routes its two buttons. Back
 * restores unsaved sound levels through each panel's back() and then raises OnBackTap. Apply
 * commits both panels, shows a saving popup, and raises OnBackTap only once that popup closes.
 */
using UnityEngine;

public class Settings : MonoBehaviour {
    public UIButton btn_Back;
    public UIButton btn_Apply;
    public SoundSettings soundSettings;
    public VideoSettings videoSettings;
    public GameObject background;
    public GameObject G1;
    public SpriteText lbl_Settings;
    /// <summary>
    /// Raised when the screen should be left; it may be null, so each call site checks it first.
    /// </summary>
    public dOnBackTap OnBackTap;

    private Vector3 scaleVector = new Vector3(1.25f, 1.25f, 1.25f);

    private void Awake()
    {
        // In mobile HUD mode both panels and G1 are enlarged by 1.25 and moved; other modes keep
        // the prefab layout.
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
            soundSettings.gameObject.transform.localScale = scaleVector;
            videoSettings.gameObject.transform.localScale = scaleVector;

            G1.gameObject.transform.localScale = scaleVector;
            G1.transform.localPosition = new Vector3(72, 72, 0);

            soundSettings.transform.localPosition = new Vector3(0, 420, -1);
            videoSettings.transform.localPosition = new Vector3(0, 185, -1);
        }

        if (btn_Back != null)
        {
            btn_Back.SetInputDelegate(OnBtn_Back_Input);
        }
        if (btn_Apply != null)
        {
            btn_Apply.SetInputDelegate(OnBtn_Apply_Input);
        }
    }

	// Use this for initialization
	void Start () {
        btn_Apply.Text = Localizer.Localize("Label_Accept");
        btn_Back.Text = Localizer.Localize("Label_Back");
        lbl_Settings.Text = Localizer.Localize("Label_Settings");
	}

    private void OnPopupClosed()
    {
        // The manager's callback is cleared before leaving, so a later popup does not call back
        // into this screen.
        CommonPopupManager.Instance.OnPopupClosed = null;
        if (OnBackTap != null)
        {
            OnBackTap();
        }
    }

    private void OnBtn_Back_Input(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.TAP:
                SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Back);
                soundSettings.back();
                videoSettings.back();
                if (OnBackTap != null)
                {
                    OnBackTap();
                }
                break;
        }
    }

    private void OnBtn_Apply_Input(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.TAP:
                // OnPopupClosed is registered here, so leaving the screen after Apply waits for
                // the saving popup to close. acceptChanges also marks the sound panel as accepted,
                // so a later back() keeps the new levels.
                CommonPopupManager.Instance.OnPopupClosed = OnPopupClosed;
                CommonPopupManager.Instance.throwSingleTextPopup(Localizer.Localize("Label_Saving"), 1);
                soundSettings.acceptChanges();
                videoSettings.acceptChanges();
                break;
        }
    }

    public delegate void dOnBackTap();
}
