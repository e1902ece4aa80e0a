/*
 * Runs the progress hub: a main panel with buttons that open the titles, trophies and scoreboard
 * submenus, plus a Back button. changeMode switches views by moving panels to x = -10000, off
 * screen, or back into place. It creates each submenu from its prefab on first use and keeps it
 * afterwards. Back calls whatever OnBtn_BackTapped points to, and changeMode rebinds it: in the
 * main view Back raises OnBackTap for the owner, and in a submenu it returns to the main view.
 */
using UnityEngine;

public class Progress : MonoBehaviour
{
  public UIButton btn_Back;
  public UIButton btn_Titles;
  public UIButton btn_Achievments;
  public UIButton btn_Leaderboard;

  public SpriteText lbl_Progress;

  public GameObject Main;
  public GameObject pTitlesMenu;
  /// <summary>
  /// Each submenu instance stays null until its view is first opened, and is reused after that.
  /// </summary>
  TitlesMenu titlesM;
  public GameObject pAchievmentsMenu;
  AchievmentsMenu achM;
  public GameObject pLeaderboardsMenu;
  LeaderboardsMenu lBoardM;

  public GameObject theParentGo;

  public GameObject background;

  public GameObject G1;

  enum eProgreesModes
  {
    main,
    titles,
    achs,
    lBoards,
  }


  public delegate void dOnBackTap();
  /// <summary>
  /// Set by the owner; raised only when Back is tapped in the main view.
  /// </summary>
  public dOnBackTap OnBackTap;

  delegate void dOnBtn_BackTapped();
  /// <summary>
  /// Holds the current Back behaviour, which changeMode swaps; it stays null until Start first
  /// calls changeMode.
  /// </summary>
  dOnBtn_BackTapped OnBtn_BackTapped;

  Vector3 scaleVector = new Vector3(1.25F, 1.25F, 1.25F);

  void Awake()
  {
    if (GfxSettings.HudMode == eHudMode.mobile)
    {
      this.G1.transform.localScale = this.scaleVector;
      this.Main.transform.localScale = this.scaleVector;

      this.G1.transform.localPosition = new Vector3(72F, 72F, 0F);
    }
    if (btn_Back != null)
      btn_Back.SetInputDelegate(OnBtn_Back_Input);

    if (btn_Titles != null)
      btn_Titles.SetInputDelegate(OnBtn_Titles_Input);

    if (btn_Achievments != null)
      btn_Achievments.SetInputDelegate(OnBtn_Achievments_Input);

    if (btn_Leaderboard != null)
      btn_Leaderboard.SetInputDelegate(OnBtn_Leaderboard_Input);
  }
  
  void Start()
  {
    btn_Back.Text = Localizer.Localize("Label_Back");
    btn_Titles.Text = Localizer.Localize("Button_Titles");
    btn_Achievments.Text = Localizer.Localize("Button_Trophies");
    btn_Leaderboard.Text = Localizer.Localize("Button_Scoreboards");

    lbl_Progress.Text = Localizer.Localize("Label_ProgressTitle");

    // Entering main mode here binds the Back handler and parks any submenu off screen.
    changeMode(eProgreesModes.main);
  }

  void changeMode(eProgreesModes newMode)
  {
    switch (newMode)
    {
      // Submenus are moved away, not destroyed, so each keeps its state, such as the leaderboard's
      // current page, for the next visit.
      case eProgreesModes.main:
        
        Main.transform.localPosition = Vector3.zero;
        OnBtn_BackTapped = btn_BackTappedInMainMode;

        if (titlesM != null)
        {
          titlesM.gameObject.transform.localPosition = new Vector3(-10000F, 0F, -1F);
        }

        if (achM != null)
        {
          achM.gameObject.transform.localPosition = new Vector3(-10000F, 0F, -1F);
        }

        if (lBoardM != null)
        {
          lBoardM.gameObject.transform.localPosition = new Vector3(-10000F, 0F, -1F);
        }

        lbl_Progress.Text = Localizer.Localize("Label_ProgressTitle");

        break;

      case eProgreesModes.titles:
        Main.transform.localPosition = new Vector3(-10000F, 0F, 0F);
        OnBtn_BackTapped = btn_BackTappedInSubMode;

        // The first visit instantiates the prefab under theParentGo at z = -1. Later visits only
        // move the existing panel back, so its Awake and Start, which build its list, do not run
        // again.
        if (titlesM == null)
        {
          titlesM = (GameObject.Instantiate(pTitlesMenu) as GameObject).GetComponent<TitlesMenu>();
          titlesM.gameObject.transform.parent = theParentGo.transform;
          titlesM.gameObject.transform.localPosition = new Vector3(0F, 0F, -1);
        }
        else
        {
          titlesM.transform.localPosition = new Vector3(0F, 0F, -1);
        }

        lbl_Progress.Text = Localizer.Localize("Button_Titles");
        // Every entry into a submenu reports a page view, repeat visits included.
        PlayerCommon.TrackPageView("/Titles");

        break;
      case eProgreesModes.achs:
        Main.transform.localPosition = new Vector3(-10000F, 0F, 0F);
        OnBtn_BackTapped = btn_BackTappedInSubMode;

        if (achM == null)
        {
          achM = (GameObject.Instantiate(pAchievmentsMenu) as GameObject).GetComponent<AchievmentsMenu>();
          achM.gameObject.transform.parent = theParentGo.transform;
          achM.gameObject.transform.localPosition = new Vector3(0F, 0F, -1);
        }
        else
        {
          achM.transform.localPosition = new Vector3(0F, 0F, -1);
        }

        lbl_Progress.Text = Localizer.Localize("Button_Trophies");
        PlayerCommon.TrackPageView("/Achievements");

        break;

      case eProgreesModes.lBoards:
        Main.transform.localPosition = new Vector3(-10000F, 0F, 0F);
        OnBtn_BackTapped = btn_BackTappedInSubMode;

        if (lBoardM == null)
        {
          lBoardM = (GameObject.Instantiate(pLeaderboardsMenu) as GameObject).GetComponent<LeaderboardsMenu>();
          lBoardM.gameObject.transform.parent = theParentGo.transform;
          lBoardM.gameObject.transform.localPosition = new Vector3(0F, 0F, -1);
        }
        else
        {
          lBoardM.transform.localPosition = new Vector3(0F, 0F, -1);
        }

        lbl_Progress.Text = Localizer.Localize("Button_Scoreboards");
        PlayerCommon.TrackPageView("/Leaderboard");

        break;
    }
  }

  void btn_BackTappedInMainMode()
  {
    if (OnBackTap != null)
      OnBackTap();
  }

  void btn_BackTappedInSubMode()
  {
    changeMode(eProgreesModes.main);
  }

  void OnBtn_Back_Input(ref POINTER_INFO ptr)
  {
    if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

    SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Back);
    // Guards against a tap arriving before Start has bound a handler.
    if (OnBtn_BackTapped != null)
      OnBtn_BackTapped();
  }

  void OnBtn_Titles_Input(ref POINTER_INFO ptr)
  {
    if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

    SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Back);

    changeMode(eProgreesModes.titles);
  }
  
  void OnBtn_Achievments_Input(ref POINTER_INFO ptr)
  {
    if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

    SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Back);

    changeMode(eProgreesModes.achs);
  }

  void OnBtn_Leaderboard_Input(ref POINTER_INFO ptr) 
  {
    if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

    SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Back);

    changeMode(eProgreesModes.lBoards);
  }
}
