/*
 * Shows a paged scoreboard fetched from the server communicator, with one ListMatchStats request
 * per page, tabs that choose the rating type, and Top, Next and Prev buttons that move between
 * pages. Every button handler changes lastQueriedPage or currQueryType and then calls queryLines.
 * QueryCB then either commits the page or rolls back to shownPage. A page of exactly ten rows
 * triggers a second request for the following page, and preCheckCB uses the answer to enable or
 * disable Next.
 */
using UnityEngine;
using System.Collections.Generic;

public class LeaderboardsMenu : MonoBehaviour
{
  /// <summary>
  /// This is a fixed set of row widgets, so a page never shows more rows than this list holds.
  /// </summary>
  public List<LboardInfoLine> lLboardInfoLines;

  public UIButton btn_Top;
  public UIButton btn_Next;
  public UIButton btn_Prev;
  public UIRadioBtn rBtn_Combined;
  public UIRadioBtn rBtn_2P;
  public UIRadioBtn rBtn_3P;
  public UIRadioBtn rBtn_4P;

  public SpriteText lbl_Lboard;
  public SpriteText lbl_No;
  public SpriteText lbl_Name;
  public SpriteText lbl_Matches;
  public SpriteText lbl_Sp;

  public GameObject G1;
  public GameObject G2;
  public GameObject G3;
  public GameObject G4;
  public GameObject G5;

  /// <summary>
  /// Zero-based page index; it is moved before the query is sent and set back to shownPage if the
  /// query fails.
  /// </summary>
  int lastQueriedPage;
  /// <summary>
  /// Page index whose rows are currently displayed; it changes only when a query succeeds.
  /// </summary>
  int shownPage;
  /// <summary>
  /// Rating type sent with every query; the tab handlers change it and restart from page 0.
  /// </summary>
  PlayerRatingType currQueryType;

  Vector3 scaleVector = new Vector3(1.25F, 1.25F, 1.25F);
  Vector3 scaleVectorBig = new Vector3(2.0F, 2.0F, 2.0F);

  void Awake()
  {
    // The mobile HUD doubles G1 and G2, enlarges G3 to G5 by a quarter, and moves all five to
    // fixed positions.
    if (GfxSettings.HudMode == eHudMode.mobile)
    {
      this.G1.transform.localScale = this.scaleVectorBig;
      this.G2.transform.localScale = this.scaleVectorBig;
      this.G3.transform.localScale = this.scaleVector;
      this.G4.transform.localScale = this.scaleVector;
      this.G5.transform.localScale = this.scaleVector;

      this.G1.transform.localPosition = new Vector3(-345F, -208F, 0F);
      this.G2.transform.localPosition = new Vector3(-345F, 197F, 0F);
      this.G3.transform.localPosition = new Vector3(72F, 72F, 0F);
      this.G4.transform.localPosition = new Vector3(50F, 0F, 0F);
      this.G5.transform.localPosition = new Vector3(30F, 0F, 0F);
    }
    if (btn_Top != null)
      btn_Top.SetInputDelegate(OnBtn_Top_Input);

    if (btn_Next != null)
      btn_Next.SetInputDelegate(OnBtn_Next_Input);

    if (btn_Prev != null)
    {
      btn_Prev.SetInputDelegate(OnBtn_Prev_Input);
      // Prev starts disabled because the first page shown is page 0; QueryCB updates it after each
      // successful query.
      btn_Prev.SetControlState(UIButton.CONTROL_STATE.DISABLED);
    }

    if (rBtn_Combined != null)
      rBtn_Combined.SetInputDelegate(OnBtn_Combined_Input);

    if (rBtn_2P != null)
      rBtn_2P.SetInputDelegate(OnBtn_2P_Input);

    if (rBtn_3P != null)
      rBtn_3P.SetInputDelegate(OnBtn_3P_Input);

    if (rBtn_4P != null)
      rBtn_4P.SetInputDelegate(OnBtn_4P_Input);
  }

  void Start()
  {
    lbl_Lboard.Text = Localizer.Localize("Label_Scoreboard");
    lbl_No.Text = Localizer.Localize("Label_Rank");
    lbl_Name.Text = Localizer.Localize("Label_Name");
    lbl_Matches.Text = Localizer.Localize("Label_Matches");
    lbl_Sp.Text = Localizer.Localize("Label_SkillPoints");
    btn_Top.Text = Localizer.Localize("Label_Top");

    rBtn_Combined.Text = Localizer.Localize("Button_Overall");
    rBtn_2P.Text = Localizer.Localize("Button_2Player");
    rBtn_3P.Text = Localizer.Localize("Button_3Player");
    rBtn_4P.Text = Localizer.Localize("Button_4Player");

    // The communicator has to exist before queryLines, which calls it directly.
    if (SystemPlayer.Communicator == null)
      SystemPlayer.CreateServerCommunicator();

    clearLines();
    lastQueriedPage = 0;
    currQueryType = PlayerRatingType.Combined;
    // Selects the Combined tab so that the UI matches currQueryType before the first query.
    rBtn_Combined.Value = true;   

    queryLines();
  }

  void clearLines()
  {
    foreach (LboardInfoLine lb in lLboardInfoLines)
      lb.setLbls(string.Empty, string.Empty, string.Empty, string.Empty);
  }

  void setLines(List<SCR_SingleStat> page)
  {
    // Clearing first blanks rows left over from a longer earlier page; for example, a 4-row page
    // shown after a 10-row page leaves rows 5 to 10 empty.
    clearLines();

    if (page == null || page.Count == 0)
      return;

    for (int i = 0; i < page.Count && i < lLboardInfoLines.Count; i++)
      lLboardInfoLines[i].setLbls(page[i].rank.ToString(), page[i].name, page[i].elo.ToString(), page[i].cnt.ToString());
  }

  void QueryCB(SCResult result, bool hasError)
  {
    // On failure the request is dropped: lastQueriedPage returns to the displayed page, so the
    // next Next or Prev counts from what is on screen. The button states stay as they were.
    if (hasError)
    {
      lastQueriedPage = shownPage;
      return;
    }

    shownPage = lastQueriedPage;
    SCR_ListMatchStats res = result as SCR_ListMatchStats;

    // Ten rows means the page is full and more may follow, so the next page is requested only to
    // learn whether it has rows. For example, page 2 with 10 rows checks page 3.
    if (res.results.Count == 10)
    {
      SystemPlayer.Communicator.ListMatchStats(SystemPlayer.GetUniqueId(), currQueryType, lastQueriedPage + 1, preCheckCB);
    }

    setLines(res.results);
    // Fewer than ten rows marks the last page. Prev depends on lastQueriedPage, which equals
    // shownPage after the commit above.
    btn_Next.SetControlState(res.results.Count < 10 ? UIButton.CONTROL_STATE.DISABLED : UIButton.CONTROL_STATE.NORMAL);
    btn_Prev.SetControlState(lastQueriedPage > 0 ? UIButton.CONTROL_STATE.NORMAL : UIButton.CONTROL_STATE.DISABLED);
  }

  /// <summary>
  /// Handles the look-ahead request started by QueryCB; its rows are never displayed, and only
  /// their count decides Next.
  /// </summary>
  void preCheckCB(SCResult result, bool hasError)
  {
    SCR_ListMatchStats res = result as SCR_ListMatchStats;

    // A failed pre-check leaves Next as QueryCB set it.
    if (hasError || res == null)
      return;

    if (res.results.Count == 0)
    {
      btn_Next.SetControlState(UIButton.CONTROL_STATE.DISABLED);
    }
    else
    {
      btn_Next.SetControlState(UIButton.CONTROL_STATE.NORMAL);
    }
  }

  void queryLines()
  {
    SystemPlayer.Communicator.ListMatchStats(SystemPlayer.GetUniqueId(), currQueryType, lastQueriedPage, QueryCB);
  }

  void OnBtn_Top_Input(ref POINTER_INFO ptr)
  {
    if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

    lastQueriedPage = 0;

    queryLines();
  }
  
  void OnBtn_Next_Input(ref POINTER_INFO ptr)
  {
    if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

    // The page moves before the reply arrives; QueryCB undoes the move if the request fails.
    lastQueriedPage++;

    queryLines();
  }

  void OnBtn_Prev_Input(ref POINTER_INFO ptr)
  {
    if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

    lastQueriedPage--;

    queryLines();
  }

  void OnBtn_Combined_Input(ref POINTER_INFO ptr)
  {
    if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

    // Switching tabs restarts at page 0 in the new rating type.
    lastQueriedPage = 0;
    currQueryType = PlayerRatingType.Combined;

    queryLines();
  }

  void OnBtn_2P_Input(ref POINTER_INFO ptr)
  {
    if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

    lastQueriedPage = 0;
    currQueryType = PlayerRatingType.TwoPlayer;

    queryLines();
  }

  void OnBtn_3P_Input(ref POINTER_INFO ptr)
  {
    if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

    lastQueriedPage = 0;
    currQueryType = PlayerRatingType.ThreePlayer;

    queryLines();
  }

  void OnBtn_4P_Input(ref POINTER_INFO ptr)
  {
    if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

    lastQueriedPage = 0;
    currQueryType = PlayerRatingType.FourPlayer;

    queryLines();
  }
}
