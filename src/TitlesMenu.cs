/*
 * Builds the selectable titles list. Start adds one row per title, marking locked ones as
 * disabled, then selects the title that Titles reports as current. Tapping an unlocked row's radio
 * button stores that row's index as the chosen title through Titles.SetTitle and raises
 * OnTitleChanged.
 */
using UnityEngine;

public class TitlesMenu : MonoBehaviour
{
  public UIScrollList scL_Titles;
  public GameObject pTitleItem;

  public delegate void dOnTitleChanged(int idx);
  /// <summary>
  /// Raised with the chosen index after Titles.SetTitle, and only when a radio button turns on.
  /// </summary>
  public event dOnTitleChanged OnTitleChanged;

  Vector3 scaleVector = new Vector3(1.25F, 1.25F, 1.25F);

  void Awake()
  {
    if (GfxSettings.HudMode == eHudMode.mobile)
    {
      gameObject.transform.localScale = this.scaleVector;
    }
  }

  void Start()
  {
    // Rows must be added in idx order from 0 upward, because AddItem reads each new row back with
    // GetItem(idx) as a list position.
    AddItem(0, "Title_Recruit", "Desc_Recruit", Titles.GetTitleState(eTitles.Recruit));
    AddItem(1, "Title_Chief", "Desc_Chief", Titles.GetTitleState(eTitles.Chief));
    AddItem(2, "Title_Admiral", "Desc_Admiral", Titles.GetTitleState(eTitles.Admiral));
    AddItem(3, "Title_Baron", "Desc_Baron", Titles.GetTitleState(eTitles.Baron));
    AddItem(4, "Title_Emperor", "Desc_Emperor", Titles.GetTitleState(eTitles.Emperor));
    AddItem(5, "Title_Traveler", "Desc_Traveler", Titles.GetTitleState(eTitles.Traveler));
    AddItem(6, "Title_Explorer", "Desc_Explorer", Titles.GetTitleState(eTitles.Explorer));
    AddItem(7, "Title_Navigator", "Desc_Navigator", Titles.GetTitleState(eTitles.Navigator));

    // These titles use the overload that fills the [pos] and [match] placeholders; for example,
    // General gets 25 and 100.
    AddItem(8, "Title_General", "Desc_General", Titles.GetTitleState(eTitles.General), 25, 100);
    AddItem(9, "Title_Colonel", "Desc_Colonel", Titles.GetTitleState(eTitles.Colonel), 100, 90);
    AddItem(10, "Title_Major", "Desc_Major", Titles.GetTitleState(eTitles.Major), 200, 80);
    AddItem(11, "Title_Captain", "Desc_Captain", Titles.GetTitleState(eTitles.Captain), 350, 70);
    AddItem(12, "Title_Lieutenant", "Desc_Lieutenant", Titles.GetTitleState(eTitles.Lieutenant), 500, 60);
    AddItem(13, "Title_Sergeant", "Desc_Sergeant", Titles.GetTitleState(eTitles.Sergeant), 700, 50);
    AddItem(14, "Title_Corporal", "Desc_Corporal", Titles.GetTitleState(eTitles.Corporal), 1000, 40);
    AddItem(15, "Title_Private","Desc_Private", Titles.GetTitleState(eTitles.Private), 5000, 20);
    AddItem(16, "Title_Champion", "Desc_Champion", Titles.GetTitleState(eTitles.Champion), 1000, 40);
    AddItem(17, "Title_Hero", "Desc_Hero", Titles.GetTitleState(eTitles.Hero), 5000, 20);
    AddItem(18, "Title_President", "Desc_President", Titles.GetTitleState(eTitles.President), 1000, 40);
    AddItem(19, "Title_Minister", "Desc_Minister", Titles.GetTitleState(eTitles.Minister), 5000, 20);
    AddItem(20, "Title_Tyrant", "Desc_Tyrant", Titles.GetTitleState(eTitles.Tyrant), 1000, 40);
    AddItem(21, "Title_Dictator", "Desc_Dictator", Titles.GetTitleState(eTitles.Dictator), 5000, 20);
    AddItem(22, "Title_Crusader", "Desc_Crusader", Titles.GetTitleState(eTitles.Crusader));
    AddItem(23, "Title_Medalist", "Desc_Medalist", Titles.GetTitleState(eTitles.Medalist));
    AddItem(24, "Title_Veteran", "Desc_Veteran", Titles.GetTitleState(eTitles.Veteran));

    // A negative index skips selection, so no row is marked.
    int activeIdx = Titles.GetSelectedTitleIdx();
    if (activeIdx >= 0) this.SetActiveItem(activeIdx);
  }

  public void AddItem(int idx, string title, string desc, bool avaliable)
  {
    GameObject go = GameObject.Instantiate(pTitleItem) as GameObject;
    TitleItem item = go.gameObject.GetComponent<TitleItem>();

    item.setLables(title, desc);
    // Locked rows are disabled and get no delegate, so they can never change the chosen title.
    item.rBtn_Item.controlIsEnabled = avaliable;

    if (avaliable)
      item.rBtn_Item.SetValueChangedDelegate(OnRBtn_Item_ValueChanged);

    scL_Titles.AddItem(go);
    // OnRBtn_Item_ValueChanged later reads back the index stored here on the list container.
    scL_Titles.GetItem(idx).Data = idx;
  }

  public void AddItem(int idx, string title, string desc, bool avaliable, int pos, int match)
  {
    GameObject go = GameObject.Instantiate(pTitleItem) as GameObject;
    TitleItem item = go.gameObject.GetComponent<TitleItem>();

    item.setLables(title, desc);
    // Replacement runs after localization, so the localized description must keep the literal
    // [pos] and [match] tokens. Text without them is left unchanged.
    item.lbl_Desc.Text = item.lbl_Desc.Text.Replace("[pos]", pos.ToString());
    item.lbl_Desc.Text = item.lbl_Desc.Text.Replace("[match]", match.ToString());
    item.rBtn_Item.controlIsEnabled = avaliable;

    if (avaliable)
      item.rBtn_Item.SetValueChangedDelegate(OnRBtn_Item_ValueChanged);

    scL_Titles.AddItem(go);
    scL_Titles.GetItem(idx).Data = idx;
  }

  public void SetActiveItem(int idx)
  {
    scL_Titles.SetSelectedItem(idx);
    scL_Titles.GetItem(idx).gameObject.GetComponent<TitleItem>().rBtn_Item.SetState(0);
  }

  public void OnRBtn_Item_ValueChanged(IUIObject obj)
  {
    UIRadioBtn rBtn = obj as UIRadioBtn;

    // Changes of Value to false are ignored.
    if (rBtn.Value)
    {
      // The cast to eTitles relies on each row's idx equalling the value of the eTitles member
      // that Start paired with it.
      int idx = (int)rBtn.gameObject.transform.parent.GetComponent<UIListItemContainer>().Data;
      Titles.SetTitle((eTitles)idx);

      if (OnTitleChanged != null)
        OnTitleChanged(idx);
    }
  }

}
