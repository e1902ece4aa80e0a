/*
 * Runs the pause menu: Escape or a tap on the pause control opens it and freezes game time, and
 * its buttons open help, settings or progress screens or ask before quitting to the main menu.
 * Showing and hiding all go through the single visibility mask. Opening sets the mask to the menu
 * flag alone and closing sets it to the HUD flag alone. Sub-screens clear the mask while they are
 * open and restore the menu flag when their back callback fires. Time.timeScale stays 0 from
 * opening until Continue or a second Escape.
 */
using UnityEngine;

public class IngameMenu : MonoBehaviour
{
    /// <summary>
    /// Parent for the settings, help and progress screens, each placed at its origin.
    /// </summary>
    public Camera GuiCam;

    public UIButton btn_Bgr;
    public UIButton btn_Continue;
    public UIButton btn_HowToPlay;
    public UIButton btn_Settings;
    public UIButton btn_Progress;
    public UIButton btn_Quit;

    public GameObject pSettings;
    private Settings settings;

    public GameObject pHtp;
    private HowToPlay htp;

    public GameObject pProgress;
    private Progress progress;

    #region MonoBehaviour

    void Awake()
    {
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
            gameObject.transform.localScale = new Vector3(1.25f, 1.25f, 1f);
        }

        // Tints the background button near-black at 20% alpha.
        btn_Bgr.gameObject.renderer.material.color = new Color(0.1f, 0.1f, 0.1f, 0.2f);

        if (btn_Continue != null)
        {
            btn_Continue.SetInputDelegate(On_Btn_Continue_Input);
        }
        if (btn_HowToPlay != null)
        {
            btn_HowToPlay.SetInputDelegate(On_Btn_HowToPlay_Input);
        }
        if (btn_Settings != null)
        {
            btn_Settings.SetInputDelegate(On_Btn_Settings_Input);
        }
        if (btn_Progress != null)
        {
            btn_Progress.SetInputDelegate(On_Btn_Progress_Input);
        }
        if (btn_Quit != null)
        {
            btn_Quit.SetInputDelegate(On_Btn_Quit_Input);
        }

        // Finds one Pause in the scene and replaces its OnPauseTapped callback with this menu's
        // handler; without a Pause object only Escape can open the menu.
        Pause p = FindObjectOfType(typeof(Pause)) as Pause;
        if (p != null)
        {
            p.OnPauseTapped = OnPauseTapped;
        }
    }

    void Start()
    {
        // Each of the five buttons must be assigned here, or setting its caption throws.
        btn_Continue.Text = Localizer.Localize("Label_Continue");
        btn_HowToPlay.Text = Localizer.Localize("Button_Help");
        btn_Settings.Text = Localizer.Localize("Button_Settings");
        btn_Progress.Text = Localizer.Localize("Button_Progress");
        btn_Quit.Text = Localizer.Localize("Button_Quit");
    }

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            // Escape is ignored while campaign, tutorial or multiplayer-result flags are set,
            // while the mask is 0 (as during the settings, help and progress screens), before the
            // map's HUD is initialized, or while a common popup is open. Map.actualMap must exist,
            // since it is read first.
            if (Map.actualMap.IsPausable() &&
                (VisibilityManager.Instance.VisibilityMask & VisibilityManager.vCAMPAIGN_WINDOWS) == 0 &&
                (VisibilityManager.Instance.VisibilityMask & VisibilityManager.vTUTORIAL_WINDOW) == 0 &&
                (VisibilityManager.Instance.VisibilityMask & VisibilityManager.vMULTI_RESULT) == 0 &&
                VisibilityManager.Instance.VisibilityMask != 0 && Map.hudInited == true && CommonPopupManager.Instance.IsPopupOpen == false)
            {
                // Toggles the menu: with the menu flag clear it opens, otherwise a second Escape
                // closes it.
                if ((VisibilityManager.Instance.VisibilityMask & VisibilityManager.vINGAME_MENU) == 0)
                {
                    // Assignment rather than OR clears every other flag, the HUD flag included,
                    // until HideIngameMenu sets the HUD flag back.
                    VisibilityManager.Instance.VisibilityMask = VisibilityManager.vINGAME_MENU;
                    btn_Continue.SetControlState(UIButton.CONTROL_STATE.NORMAL);
                    // Stops scaled time for the whole game until HideIngameMenu sets the scale
                    // back to 1.
                    Time.timeScale = 0f;
                }
                else
                {
                    HideIngameMenu();
                }
            }
        }
    }

    #endregion

    #region Event Handler

    /// <summary>
    /// Unlike the Escape path, a tap does not check IsPausable, open popups or the
    /// multiplayer-results flag, and it always opens the menu without toggling.
    /// </summary>
    public void OnPauseTapped()
    {
        if ((VisibilityManager.Instance.VisibilityMask & VisibilityManager.vCAMPAIGN_WINDOWS) == 0 &&
            (VisibilityManager.Instance.VisibilityMask & VisibilityManager.vTUTORIAL_WINDOW) == 0 &&
            VisibilityManager.Instance.VisibilityMask != 0 &&
            Map.hudInited == true)
        {
            SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
            VisibilityManager.Instance.VisibilityMask = VisibilityManager.vINGAME_MENU;
            btn_Continue.SetControlState(UIButton.CONTROL_STATE.NORMAL);
            Time.timeScale = 0f;
        }
    }

    private void LoadSettings()
    {
        // A new settings screen is created on each tap and destroyed again in SettingsBackTap.
        settings = (Instantiate(pSettings) as GameObject).GetComponent<Settings>();
        settings.transform.parent = GuiCam.transform;
        settings.transform.localPosition = Vector3.zero;
        settings.OnBackTap = SettingsBackTap;
        // Clearing the mask takes the menu flag away under the sub-screen and makes Update and
        // OnPauseTapped ignore input until the back callback restores it; the time scale stays 0
        // throughout.
        VisibilityManager.Instance.VisibilityMask = 0;
    }

    private void SettingsBackTap()
    {
        Destroy(settings.gameObject);
        // Restores the same single-flag state that the menu was opened with.
        VisibilityManager.Instance.VisibilityMask = VisibilityManager.vINGAME_MENU;
    }

    /// <summary>
    /// Follows the same create, hook and clear-mask steps as LoadSettings, for the help screen.
    /// </summary>
    private void LoadHtp()
    {
        htp = (Instantiate(pHtp) as GameObject).GetComponent<HowToPlay>();
        htp.transform.parent = GuiCam.transform;
        htp.transform.localPosition = Vector3.zero;
        htp.OnBackTap = HtpBackTap;
        VisibilityManager.Instance.VisibilityMask = 0;
    }

    private void HtpBackTap()
    {
        Destroy(htp.gameObject);
        VisibilityManager.Instance.VisibilityMask = VisibilityManager.vINGAME_MENU;
    }

    /// <summary>
    /// Follows the same steps again for the progress screen.
    /// </summary>
    private void LoadProgress()
    {
        progress = (Instantiate(pProgress) as GameObject).GetComponent<Progress>();
        progress.transform.parent = GuiCam.transform;
        progress.transform.localPosition = Vector3.zero;
        progress.OnBackTap = ProgressBackTap;
        VisibilityManager.Instance.VisibilityMask = 0;
    }

    private void ProgressBackTap()
    {
        Destroy(progress.gameObject);
        VisibilityManager.Instance.VisibilityMask = VisibilityManager.vINGAME_MENU;
    }

    private void ConfirmYes()
    {
        CommonPopupManager.Instance.closePopup();
        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
        // Drops the stored room settings before the main menu scene is loaded through
        // LoadingScript.
        CreateBattle.LastRoomSettings = null;
        LoadingScript.StartLoadScene("MainMenu");
    }

    private void ConfirmNo()
    {
        CommonPopupManager.Instance.closePopup();
    }

    #endregion

    #region Helper

    /// <summary>
    /// Shared by Continue and by the second Escape: only the HUD flag is set and normal time
    /// resumes.
    /// </summary>
    private void HideIngameMenu()
    {
        VisibilityManager.Instance.VisibilityMask = VisibilityManager.vINGAME_HUD;
        Time.timeScale = 1f;
    }

    #endregion

    #region Button Input Handler
    /// <summary>
    /// Behandelt das Input-Event des Continue-Buttons.
    /// </summary>
    /// <param name="ptr">Parameter mit dem Type des ausgeführten Events</param>
    public void On_Btn_Continue_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
        {
            return;
        }
        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
        HideIngameMenu();
    }

    /// <summary>
    /// Behandelt das Input-Event des HowToPlay-Buttons.
    /// </summary>
    /// <param name="ptr">Parameter mit dem Type des ausgeführten Events</param>
    public void On_Btn_HowToPlay_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
        {
            return;
        }
        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
        LoadHtp();
    }

    /// <summary>
    /// Behandelt das Input-Event des Settings-Buttons.
    /// </summary>
    /// <param name="ptr">Parameter mit dem Type des ausgeführten Events</param>
    public void On_Btn_Settings_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
        {
            return;
        }
        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
        LoadSettings();
    }

    /// <summary>
    /// Behandelt das Input-Event des Progress-Buttons.
    /// </summary>
    /// <param name="ptr">Parameter mit dem Type des ausgeführten Events</param>
    public void On_Btn_Progress_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
        {
            return;
        }
        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
        LoadProgress();
    }

    /// <summary>
    /// Behandelt das Input-Event des Quit-Buttons.
    /// </summary>
    /// <param name="ptr">Parameter mit dem Type des ausgeführten Events</param>
    public void On_Btn_Quit_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
        {
            return;
        }
        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
        // The popup takes the no handler before the yes handler; only ConfirmYes leaves the match.
        CommonPopupManager.Instance.throwConfirmPopup(Localizer.Localize("Label_QuitGameAndReturn"), ConfirmNo, ConfirmYes);
    }

    #endregion
}
