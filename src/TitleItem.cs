/*
 * One row of the titles list; setLables takes localization keys and stores the localized text.
 */
using UnityEngine;

public class TitleItem : MonoBehaviour
{
  public SpriteText lbl_Title;
  public SpriteText lbl_Desc;
  public UIRadioBtn rBtn_Item;

  public void setLables(string title, string desc)
  {
    lbl_Title.Text = Localizer.Localize(title);
    lbl_Desc.Text = Localizer.Localize(desc);
  }
}
