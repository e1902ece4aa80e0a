/*
 * Displays one leaderboard row; setLbls overwrites all four labels at once, and empty strings
 * blank the row.
 */
using UnityEngine;

public class LboardInfoLine : MonoBehaviour
{
  public SpriteText lbl_No;
  public SpriteText lbl_Name;
  public SpriteText lbl_SP;
  public SpriteText lbl_Matches;


  public void setLbls(string no, string name, string sp, string  matches)
  {
    lbl_No.Text = no;
    lbl_Name.Text = name;
    lbl_SP.Text = sp;
    lbl_Matches.Text = matches;
  }
}
