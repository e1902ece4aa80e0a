/*
 * Tutorial window showing a number, a title, a description and one picture chosen by eTutorialPics
 * from a prefab list, scaled by 1.5 in mobile HUD mode. Tapping OK switches visibility back to the
 * in-game HUD before it calls the onOKTap delegate.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialPanel : MonoBehaviour
{
  public delegate void dOnOKTap();

  public UIButton btn_Ok;
  // labels
  public SpriteText lbl_Num;            // 04
  public SpriteText lbl_Title;          // History
  public SpriteText lbl_Desc;           // In 1880, the first light bulb was invented
  // pictures
  public List<GameObject> lPref_pS_TutPics;
  private Dictionary<eTutorialPics, GameObject> dTutPics;
  public GameObject Parent_pS_Pic;      // holds the picture
  GameObject tutPic;                    // a prefab
    
  public dOnOKTap onOKTap;

  Vector3 scaleVector = new Vector3(1.5f, 1.5f, 1.0f);

  void Awake()
  {
    if(GfxSettings.HudMode == eHudMode.mobile)
    {
      gameObject.transform.localScale = scaleVector;
    }

    if (btn_Ok != null)
      btn_Ok.SetInputDelegate(On_Btn_Ok_Input);
  }

  void Start()
  {
    btn_Ok.Text = Localizer.Localize("Label_WarningPopupButtonText");
  }

  public void turnTutCam(bool on)
  {
    if (on)
    {
      VisibilityManager.Instance.VisibilityMask = VisibilityManager.vTUTORIAL_WINDOW;
    }
    else
    {
      VisibilityManager.Instance.VisibilityMask = VisibilityManager.vINGAME_HUD;
      // Turning the camera off also repositions the HUD's info labels on the current map.
      Map.actualMap.IngameHUD.labelModule.positionInfos();
    }
  }

  public void setNum(string s)
  {
    lbl_Num.Text = s;
  }

  public void setTitle(string s)
  {
    lbl_Title.Text = s;
  }

  public void setDesc(string s)
  {
    lbl_Desc.Text = s;
  }

  public void setPic(eTutorialPics pics)
  {
    // Values at or beyond the prefab count are ignored, and the current picture stays. Otherwise
    // the old picture is destroyed at once and replaced.
    if (pics < (eTutorialPics)lPref_pS_TutPics.Count)
    {
      if (tutPic != null)
      {
        DestroyImmediate(tutPic);
      }
      tutPic = Instantiate(lPref_pS_TutPics[(int)pics]) as GameObject;
      tutPic.transform.parent = Parent_pS_Pic.transform;
      tutPic.transform.localPosition = Vector3.zero;
      if(GfxSettings.HudMode == eHudMode.mobile)
      {
        tutPic.transform.localScale = Vector3.one;
      }
    }
  }

  public void On_Btn_Ok_Input(ref POINTER_INFO ptr) {
    switch (ptr.evt)
    {
    case POINTER_INFO.INPUT_EVENT.TAP:
      // The HUD mask is set before the callback runs, so any mask the callback sets is the one
      // left in place.
      turnTutCam(false);

      if (onOKTap != null)
        onOKTap();
      break;
    }
  }
}
