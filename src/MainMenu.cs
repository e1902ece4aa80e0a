/*
 * Runs the main menu scene. Awake wires tap handlers onto the assigned buttons, adjusts the layout
 * groups for the mobile HUD and hides the quit and download buttons. Start localizes the labels,
 * asks for a player name if none is stored, and resumes queueing when JoinQueue is set. Create
 * Battle and Join Battle need a server-checked name: the target scene is kept in targetLevel and
 * loaded from OnNameChecked_CreateBattle once the name proves unique. The fields targetName,
 * targetLevel and forceCheck carry state between the popup callbacks, and closeGameRoomTarget
 * holds the scene to load after the player confirms leaving an open game room.
 */
using UnityEngine;
using System.Collections;

public class MainMenu : MonoBehaviour
{
    public UIButton btn_Campaign;
    public UIButton btn_CreateBattle;
    public UIButton btn_Credits;
    public UIButton btn_HowToPlay;
    public UIButton btn_JoinBattle;
    public UIButton btn_Progress;
    public UIButton btn_Quit;
    public UIButton btn_Settings;
    public UIButton btn_Tutorial;

    public UIButton btn_News;
    public UIButton btn_DlNow;
    public SpriteText lbl_MainMenu;

    //neu für tablet und Phone
    public GameObject G1, G2, G3, G4, G5, G6;

    /// <summary>
    /// Applied in mobile HUD mode to G1–G4 and G6. G5 keeps its scale and is placed only by
    /// positionThis.
    /// </summary>
    Vector3 scaleVector = new Vector3(1.25f, 1.25f, 1.25f);

    public GameObject newsParent;
    public GameObject pNewsSection;

    //The button that will act as container for the thumbnail and to display the it's borders
    public UIButton btn_ThumbBorder;
    public UIButton btn_News2;
    //The Mesh that will have the thumnail texture
    public MeshRenderer thumbnail;

    //from queue if true join the queue
    public static bool JoinQueue = false;
    /// <summary>
    /// The name waiting for the server check. It is set by OnOkPressed and the Create/Join
    /// handlers, and stored only after OnNameChecked_CreateBattle finds it unused.
    /// </summary>
    private string targetName;
    /// <summary>
    /// The scene loaded once a name is accepted. It stays empty for the first-run prompt from
    /// Start, so accepting a name there loads nothing.
    /// </summary>
    private string targetLevel;
    /// <summary>
    /// Starts false, so the first name typed in is stored without a server check. It turns true
    /// after a taken name, and from then on every entry goes through CheckName.
    /// </summary>
    private bool forceCheck = false;

    /// <summary>
    /// Set by the Create/Join handlers just before they raise the confirm popup. OnCloseGameRoomOk
    /// reads it.
    /// </summary>
    private string closeGameRoomTarget;

    void Awake()
    {
        Resources.UnloadUnusedAssets();

        Debug.Log(string.Format("System Language: {0}", Application.systemLanguage));
        Application.runInBackground = true;
        // This runs before any button can be tapped, because the Create/Join handlers call
        // SystemPlayer.Communicator.
        SystemPlayer.CreateServerCommunicator();
        // register input delegate
        if (btn_Campaign != null)
            btn_Campaign.SetInputDelegate(OnBtn_Campaign_Input);
        if (btn_CreateBattle != null)
            btn_CreateBattle.SetInputDelegate(OnBtn_CreateBattle_Input);
        if (btn_Credits != null)
            btn_Credits.SetInputDelegate(OnBtn_Credits_Input);
        if (btn_HowToPlay != null)
            btn_HowToPlay.SetInputDelegate(OnBtn_HowToPlay_Input);
        if (btn_JoinBattle != null)
            btn_JoinBattle.SetInputDelegate(OnBtn_JoinBattle_Input);
        if (btn_Progress != null)
            btn_Progress.SetInputDelegate(OnBtn_Progress_Input);
        if (btn_Quit != null)
            btn_Quit.SetInputDelegate(OnBtn_Quit_Input);
        if (btn_Settings != null)
            btn_Settings.SetInputDelegate(OnBtn_Settings_Input);
        if (btn_Tutorial != null)
            btn_Tutorial.SetInputDelegate(OnBtn_Tutorial_Input);
        // Both news buttons share one handler, which reuses an existing news section.
        if (btn_News != null)
            btn_News.SetInputDelegate(OnBtn_NewsInput);
        if (btn_News2 != null)
            btn_News2.SetInputDelegate(OnBtn_NewsInput);
        if (btn_DlNow != null)
            btn_DlNow.SetInputDelegate(OnBtn_DlNowInput);

        // The thumbnail border stays hidden until OnThumbnailArrived receives a non-null texture.
        btn_ThumbBorder.gameObject.SetActiveRecursively(false);

        // In mobile HUD mode G1–G4 and G6 are scaled by 1.25. G1–G3 move to local y -115 and G4 to
        // y -108.
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
            G1.transform.localScale = scaleVector;
            G2.transform.localScale = scaleVector;
            G3.transform.localScale = scaleVector;
            G4.transform.localScale = scaleVector;
            G6.transform.localScale = scaleVector;
            //the last one bacuse conly 3 buttons anymore
            G1.transform.localPosition = new Vector3(0f, -115f, 0f);
            G2.transform.localPosition = new Vector3(0f, -115f, 0f);
            G3.transform.localPosition = new Vector3(0f, -115f, 0f);
            G4.transform.localPosition = new Vector3(0f, -108f, 0f);
        }
        // The quit button is always hidden here; Update quits on Escape instead.
        btn_Quit.gameObject.SetActiveRecursively(false);

        // The download button stays visible only in the lite version.
        if (!GfxSettings.isLiteVersion)
        {
            btn_DlNow.gameObject.SetActiveRecursively(false);
        }
     

        SoundManager.Instance.SetMusicMode(MusicModes.Menu);
        PlayerCommon.TrackPageView("/MainMenu");
    }

    void Start()
    {
        PlayerCommon.DisplayTokenCounter();
        btn_Campaign.Text = Localizer.Localize("Button_Campaign");
        btn_CreateBattle.Text = Localizer.Localize("Button_CreateGame");
        btn_Credits.Text = Localizer.Localize("Button_Credits");
        btn_HowToPlay.Text = Localizer.Localize("Button_Help");
        btn_JoinBattle.Text = Localizer.Localize("Label_JoinGame");
        btn_Progress.Text = Localizer.Localize("Button_Progress");
        btn_Settings.Text = Localizer.Localize("Button_Settings");
        btn_Tutorial.Text = Localizer.Localize("Label_Tutorial");
        lbl_MainMenu.Text = Localizer.Localize("Label_MainMenu");
        btn_DlNow.Text = Localizer.Localize("Label_DownLoadNow");
        btn_Quit.Text = Localizer.Localize("Button_Quit");


        // A first-run prompt. With forceCheck still false, OK stores the name locally without
        // marking it checked, so a later Create/Join tap still runs the server check.
        if (!SystemPlayer.HasName())
        {
            CommonPopupManager.Instance.throwTextInputPopup(Cp_TextInput.eMode.setname, OnCancelPressed, OnOkPressed);
        }

        // The static flag is cleared before acting, so the next visit to the menu does not queue
        // again. Saved room settings are preferred; without them the player joins a battle.
        if (JoinQueue)
        {
            JoinQueue = false;
            if (CreateBattle.LastRoomSettings != null)
            {
                CreateBattle.RecreateWithLastRoomSettings();
            }
            else
            {
                JoinBattle.StartJoinBattle();
            }
        }
        GfxSettings.DragThreshold();

    }

    /// <summary>
    /// Null textures are ignored, so the border stays hidden if loading fails.
    /// </summary>
    private void OnThumbnailArrived(Texture2D tex)
    {
        if (tex != null)
        {
            btn_ThumbBorder.gameObject.SetActiveRecursively(true);
            thumbnail.material.mainTexture = tex;
        }
    }

    private void OnCancelPressed(string tf)
    {
        CommonPopupManager.Instance.closePopup();
    }

    private void OnOkPressed(string tf)
    {
        // Names that have fewer than 3 characters after trimming are rejected. For example, " ab "
        // trims to "ab" (length 2), and the error popup's OK reopens the input. Accepted names are
        // kept untrimmed.
        if (tf.Trim().Length < 3)
        {
            CommonPopupManager.Instance.throwErrorPopup(Localizer.Localize("Label_NameTaken"), () =>
            {
                CommonPopupManager.Instance.throwTextInputPopup(Cp_TextInput.eMode.setname, OnCancelPressed, OnOkPressed);
                return;
            });
            return;
        }
        targetName = tf;
        // The server path leaves the input popup open until OnNameChecked_CreateBattle closes it.
        if (forceCheck)
        {
            SystemPlayer.Communicator.CheckName(SystemPlayer.GetUniqueId(), tf, OnNameChecked_CreateBattle);
        }
        else
        {
            // Stored without SetNameChecked, so IsNameChecked stays false and Create/Join will
            // still ask the server.
            SystemPlayer.SetName(tf);
            CommonPopupManager.Instance.closePopup();

            if (!string.IsNullOrEmpty(targetLevel))
            {
                Application.LoadLevel(targetLevel);
            }
        }
    }

    /// <summary>
    /// Handles checks started both by OnOkPressed and by the Create/Join handlers. A null result or
    /// an error shows a connection error. A found name shows the taken popup, whose OK switches on
    /// forceCheck and reopens the input. A unique name is stored, marked checked, and targetLevel
    /// is loaded.
    /// </summary>
    private void OnNameChecked_CreateBattle(SCResult result, bool hasError)
    {
        Debug.Log(string.Format("OnNameChecked_CreateBattle - result: {0} hasError: {1}", result, hasError));
        if (result == null || hasError)
        {
            
			// Returns before the closePopup call at the end of the method; the error popup opens
			// one frame later.
			StartCoroutine(StartErrorPopup(Localizer.Localize("Label_CantConnectToLeaderboard"), OnNameCheckFailedErrorPopup));
			return;
        }

        // The result is assumed to be a SCR_CheckNameResult. Any other type makes data null and
        // data.found throws.
        SCR_CheckNameResult data = result as SCR_CheckNameResult;
        if (data.found)
        {
            // name already exists
			StartCoroutine(StartErrorPopup(Localizer.Localize("Label_NameTaken"), OnNameAlreadyTakenErrorPopup));
        }
        else
        {
            // name is unique
            SystemPlayer.SetName(targetName);
            SystemPlayer.SetNameChecked();
            if (!string.IsNullOrEmpty(targetLevel))
            {
                Application.LoadLevel(targetLevel);
            }
        }
        // Runs in the same frame as StartErrorPopup is started, so the taken-name popup opens only
        // after this close.
        CommonPopupManager.Instance.closePopup();
    }

    private void OnNameCheckFailedErrorPopup()
    {
        CommonPopupManager.Instance.closePopup();
    }

    /// <summary>
    /// forceCheck stays true from here on, so later OK presses query the server instead of storing
    /// the name directly.
    /// </summary>
    private void OnNameAlreadyTakenErrorPopup()
    {
        CommonPopupManager.Instance.closePopup();
        forceCheck = true;
		
        // reopen text input popup for another change
		StartCoroutine(StartTextInput(Cp_TextInput.eMode.setname, OnCancelPressed, OnOkPressed));
    }

	/// <summary>
	/// Waits one frame before raising the popup, so it opens after any closePopup the caller runs
	/// in the same frame.
	/// </summary>
	private IEnumerator StartErrorPopup(string str, Cp_Error.dOnOkPressed ok)
	{
            yield return 0;
            CommonPopupManager.Instance.throwErrorPopup(str, ok);
	}
	
	/// <summary>
	/// Closes the current popup, then opens the input popup one frame later, after the close.
	/// </summary>
	private IEnumerator StartTextInput(Cp_TextInput.eMode mode, Cp_TextInput.dOnCancelPressed cancelCb, Cp_TextInput.dOnOkPressed okCb)
	{
            CommonPopupManager.Instance.closePopup();
            yield return 0;
            CommonPopupManager.Instance.throwTextInputPopup(mode, cancelCb, okCb);
	}

    /// <summary>
    /// Clears LastRoomSettings, destroys the first BattleGui and the first FindBattleGui found,
    /// then loads the scene chosen by the tapped button.
    /// </summary>
    private void OnCloseGameRoomOk()
    {
        CreateBattle.LastRoomSettings = null;
        var foundInGameGui = FindSceneObjectsOfType(typeof(BattleGui));
        if (foundInGameGui.Length > 0)
        {
            Destroy((foundInGameGui[0] as BattleGui).gameObject);
        }

        var foundFindBattle = FindSceneObjectsOfType(typeof(FindBattleGui));
        if (foundFindBattle.Length > 0)
        {
            Destroy((foundFindBattle[0] as FindBattleGui).gameObject);
        }

        CommonPopupManager.Instance.closePopup();
        Application.LoadLevel(closeGameRoomTarget);
    }

    private void OnCloseGameRoomCancel()
    {
        CommonPopupManager.Instance.closePopup();
    }

    /// <summary>
    /// Escape quits only while no popup is open.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (!CommonPopupManager.Instance.IsPopupOpen)
                Application.Quit();
        }
    }

    /// <summary>
    /// Like every button handler here, it reacts only to TAP and ignores all other pointer events.
    /// </summary>
    void OnBtn_Campaign_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;
        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
        Application.LoadLevel("CampaignScreen");
    }

    /// <summary>
    /// The checks run in order: the lite version opens the buy popup, a missing or unchecked name
    /// starts a server check, an open BattleGui or FindBattleGui asks for confirmation, and
    /// otherwise the scene loads.
    /// </summary>
    void OnBtn_CreateBattle_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;
        if (GfxSettings.isLiteVersion)
        {
            PlayerCommon.OpenBuyPopup();
            return;
        }

        if (!SystemPlayer.HasName() || !SystemPlayer.IsNameChecked())
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log(string.Format("HasName: {0} IsChecked: {1}", SystemPlayer.HasName(), SystemPlayer.IsNameChecked()));
            }
            targetLevel = "CreateBattleScreen";
            targetName = SystemPlayer.GetName();
            // On success the check callback loads CreateBattleScreen directly; the open-room
            // confirmation is not asked on this path.
            SystemPlayer.Communicator.CheckName(SystemPlayer.GetUniqueId(), SystemPlayer.GetName(), OnNameChecked_CreateBattle);
        }
        else if (FindSceneObjectsOfType(typeof(BattleGui)).Length > 0 ||
                 FindSceneObjectsOfType(typeof(FindBattleGui)).Length > 0  )
        {
            // Remembered so OnCloseGameRoomOk knows which scene to load after the player confirms.
            closeGameRoomTarget = "CreateBattleScreen";
            CommonPopupManager.Instance.throwConfirmPopup(Localizer.Localize("Label_CancelQueueConfirmationQuestion"),
                OnCloseGameRoomCancel, OnCloseGameRoomOk);
        }
        else
        {
            Application.LoadLevel("CreateBattleScreen");
        }
    }

    /// <summary>
    /// Same order of checks as Create Battle, with JoinBattleScene as the target scene.
    /// </summary>
    void OnBtn_JoinBattle_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;
        if (GfxSettings.isLiteVersion)
        {
            PlayerCommon.OpenBuyPopup();
            return;
        }

        if (!SystemPlayer.HasName() || !SystemPlayer.IsNameChecked())
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log(string.Format("HasName: {0} IsChecked: {1}", SystemPlayer.HasName(), SystemPlayer.IsNameChecked()));
            }
            targetLevel = "JoinBattleScene";
            targetName = SystemPlayer.GetName();
            SystemPlayer.Communicator.CheckName(SystemPlayer.GetUniqueId(), SystemPlayer.GetName(), OnNameChecked_CreateBattle);
        }
        else if (FindSceneObjectsOfType(typeof(BattleGui)).Length > 0 || 
                 FindSceneObjectsOfType(typeof(FindBattleGui)).Length > 0)
        {
            closeGameRoomTarget = "JoinBattleScene";
            CommonPopupManager.Instance.throwConfirmPopup(Localizer.Localize("Label_CancelQueueConfirmationQuestion"),
                OnCloseGameRoomCancel, OnCloseGameRoomOk);
        }
        else
        {
            Application.LoadLevel("JoinBattleScene");
        }
    }

    void OnBtn_Credits_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;
        Application.LoadLevel("Credits");
    }

    void OnBtn_HowToPlay_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;
        Application.LoadLevel("HowToPlay");
    }

    void OnBtn_Progress_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;
        Application.LoadLevel("ProgressScene");
    }

    void OnBtn_Quit_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;
        Application.Quit();
    }

    void OnBtn_Settings_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;
        Application.LoadLevel("OptionsScene");
    }

    void OnBtn_Tutorial_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;
        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
        Application.LoadLevel("TutorialSelectScreen");        
    }

    void OnBtn_NewsInput(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

        // The news section is created only once. Later taps call Show(true) on the existing
        // NewsMain.
        NewsMain newsMain = GameObject.FindObjectOfType(typeof(NewsMain)) as NewsMain;
        if (newsMain == null)
        {
            GameObject pNewsSec = Instantiate(pNewsSection) as GameObject;
            pNewsSec.transform.parent = newsParent.transform;
            // Placed at local z 3 under newsParent.
            pNewsSec.transform.localPosition = new Vector3(0, 0, 3);
        }
        else
        {
            newsMain.Show(true);
        }
    }

    void OnBtn_DlNowInput(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;
        PlayerCommon.OpenMarket();
    }

    //neu für phone und tablet
    public void OnLayoutChanged()
    {
        positionThis();
    }

    /// <summary>
    /// Pins G5 to the bottom-left corner and G6 to the bottom-right of the GUI camera view, with G6
    /// raised 4 units.
    /// </summary>
    private void positionThis()
    {
        float camWidth = 0;
        float camHeight = 0;
        if (GuiManagerExtra.guiCam != null)
        {
            camHeight = GuiManagerExtra.guiCam.orthographicSize;
            // Half-width equals the orthographic size times the aspect ratio. For example, size
            // 160 at 1280×720 gives 160 × 1.778 ≈ 284.4, so G5 sits at (-284.4, -160). Without a
            // GUI camera, both values are 0 and G5 and G6 end up at the centre.
            camWidth = (GuiManagerExtra.guiCam.orthographicSize) * ((float)Screen.width / (float)Screen.height);
        }

        if (G5 != null) G5.gameObject.transform.localPosition = new Vector3(-camWidth, -camHeight, 0);
        if (G6 != null) G6.gameObject.transform.localPosition = new Vector3(camWidth, -camHeight + 4, 0);
    }
}
