/*
 * Tutorial HUD module with an upper goal area, a lower how-to panel holding one description line,
 * a progress label and a 'completed' marker. Awake adapts the layout to mobile HUD mode and wires
 * three buttons. Repeat-info and reset-map taps go to delegates set from outside, while the goal
 * button toggles the how-to area itself. Most parts are hidden by moving them to y = -10000 or by
 * scaling to zero. The lower panel is the exception: it starts inactive and is turned on by the
 * first how-to text or headline.
 */
using UnityEngine;

public class TutorialModule : MonoBehaviour
{
  public delegate void dOnRepeatInfoTap();
  public delegate void dOnResetMapTap();

  public GameObject pHowToLine;               // HowToLine types prefabs 
  // labels
  public SpriteText lbl_LowerHeadline;        // 'How to play?'
  public SpriteText lbl_UpperHeadline;
  public SpriteText lbl_UpperDesc;
  public SpriteText lbl_Progress;             // 67 %
  public SpriteText lbl_Completed;            // 'completed'

  // panels
  public GameObject howToPanelLower;
  public GameObject howToPanelUpper;
  // inputs
  public UIButton btn_RepeatInfo;
  public UIButton btn_ResetMap;
  public UIButton btn_ShowGoalAndDesc;

  // the green words 'completed'
  public GameObject completed;

  HowToLine howTo;           // a prefab

  public GameObject howToStuff;

  bool isHowToUp = false;

  Vector3 scaleVector = new Vector3(1.25f, 1.25f, 1.0f);

  public dOnRepeatInfoTap OnRepeatInfoTap;
  public dOnResetMapTap OnResetMapTap;

  void Awake()
  {
    if(GfxSettings.HudMode == eHudMode.mobile)
    {
      // On a high-resolution mobile screen the panels grow by 1.25 and the goal button's parent is
      // moved off-screen. On a low-resolution one the how-to area starts off-screen instead, and
      // positionThis places the button.
      if(!GfxSettings.LowResolutionScreen)
      {
        howToPanelLower.transform.localScale = scaleVector;
        howToPanelUpper.transform.localScale = scaleVector;
        howToStuff.transform.localPosition = new Vector3(-393,-520,0);
        btn_ShowGoalAndDesc.gameObject.transform.parent.localPosition = new Vector3(0,-10000,0);
      }
      else
      {
        howToStuff.transform.localPosition = new Vector3(0,-10000,0);
      }
    }


    if (btn_RepeatInfo != null)
      btn_RepeatInfo.SetInputDelegate(On_Btn_RepeatInfo_Input);
    if (btn_ResetMap != null)
      btn_ResetMap.SetInputDelegate(On_Btn_ResetMap_Input);
    if (btn_ShowGoalAndDesc != null)
      btn_ShowGoalAndDesc.SetInputDelegate(On_Btn_ShowGoalAndDesc_Input);

    howToPanelLower.SetActiveRecursively(false);  
  }

  void Start()
  {
    lbl_Completed.Text = Localizer.Localize("Label_TutorialCompleted");
  }

  public void addHowTo(string desc)
  {
    // The first call creates the single HowToLine. Later calls hand the text, with a leading
    // newline, to that same line instead of creating another.
    if (howTo == null)
    {
      howToPanelLower.SetActiveRecursively(true);
      GameObject howToGO = Instantiate(pHowToLine) as GameObject;
      howToGO.transform.parent = howToPanelLower.transform;
      howToGO.transform.localPosition = new Vector3(5, -35, 1);
      if(GfxSettings.HudMode == eHudMode.mobile)
      {
        howToGO.transform.localScale = Vector3.one;
      }
      howTo = howToGO.GetComponent<HowToLine>();
      howTo.setDesc(desc);
    }
    else
      howTo.setDesc("\n" + desc);
  }

  /// <summary>
  /// Needs a prior addHowTo, since only addHowTo creates howTo.
  /// </summary>
  public void clearHowToLines()
  {
    howTo.setDesc(string.Empty);
  }

  public void setLowerHeadline(string s)
  {
    if (!howToPanelLower.active)
    {
      howToPanelLower.SetActiveRecursively(true);
    }

    howToPanelLower.SetActiveRecursively(true);
    lbl_LowerHeadline.Text = s;
  }

  public void setUpperHeadline(string s)
  {
    lbl_UpperHeadline.Text = s;
  }

  public void setUpperDesc(string s)
  {
    lbl_UpperDesc.Text = s;
  }

  public void setProgress(string s)
  {
    lbl_Progress.Text = s;
  }

  public void setProgessAndPlayAnim(string s)
  {
    setProgress(s);
    lbl_Progress.gameObject.animation.Play();
  }

  public void playCompleted()
  {
    setVisibility(true);
    lbl_Completed.gameObject.animation.Play();
  }

  public void setVisibility(bool isVisible)
  {
    // Scaling to zero hides the module while its object stays active.
    gameObject.transform.localScale = (isVisible) ? Vector3.one : Vector3.zero;
  }

  public void OnLayoutChanged()
  {
    positionThis();
  }

  /// <summary>
  /// Places the module at the GUI camera's half-width and half-height, then moves the progress
  /// label and the completed marker back by the half-width. Example: orthographic size 384 on a
  /// 1024x768 screen gives safeW 512 and safeH 384. Without a GUI camera both stay 0.
  /// </summary>
  void positionThis()
  {
    float safeW = 0.0f;
    float safeH = 0.0f;
    if(GuiManagerExtra.guiCam != null)
    {
      safeH = GuiManagerExtra.guiCam.orthographicSize;
      safeW = GuiManagerExtra.guiCam.orthographicSize * ((float)Screen.width / (float)Screen.height);
    }

    gameObject.transform.localPosition = new Vector3(safeW, safeH, gameObject.transform.localPosition.z);

    if(GfxSettings.HudMode == eHudMode.mobile)
    {
      lbl_Progress.transform.localPosition = new Vector3(-safeW, -96, lbl_Progress.gameObject.transform.localPosition.z);

      if(GfxSettings.LowResolutionScreen)
      {
        // Only on low-resolution mobile screens is the goal button placed here.
        btn_ShowGoalAndDesc.gameObject.transform.parent.localPosition = new Vector3(0, -180, btn_ShowGoalAndDesc.transform.parent.localPosition.z);
      }
    }
    else
    {
      lbl_Progress.transform.localPosition = new Vector3(-safeW, -10, lbl_Progress.gameObject.transform.localPosition.z);
    }

    completed.transform.localPosition = new Vector3(-safeW, -421, completed.transform.localPosition.z);      
  }

  public void On_Btn_RepeatInfo_Input(ref POINTER_INFO ptr) {
    switch (ptr.evt)
    {
    case POINTER_INFO.INPUT_EVENT.TAP:
      if (this.OnRepeatInfoTap != null)
        OnRepeatInfoTap();
      break;
    }
  }

  public void On_Btn_ResetMap_Input(ref POINTER_INFO ptr) {
    switch (ptr.evt)
    {
    case POINTER_INFO.INPUT_EVENT.TAP:
      if (this.OnResetMapTap != null)
        OnResetMapTap();
      break;
    }
  }

  public void On_Btn_ShowGoalAndDesc_Input(ref POINTER_INFO ptr) {
    switch (ptr.evt)
    {
    case POINTER_INFO.INPUT_EVENT.TAP:
      // Each tap flips between hiding the how-to area off-screen and placing it at minus the
      // camera's half-width and half-height. The position is recomputed on every show, so it
      // follows the current screen size.
      if(isHowToUp)
      {
        isHowToUp = false;
        howToStuff.transform.localPosition = new Vector3(0, -10000, 0); 
      }
      else
      {
        float safeW = 0.0f;
        float safeH = 0.0f;
        if(GuiManagerExtra.guiCam != null)
        {
          safeH = GuiManagerExtra.guiCam.orthographicSize;
          safeW = GuiManagerExtra.guiCam.orthographicSize * ((float)Screen.width / (float)Screen.height);
        }

        isHowToUp = true;
        howToStuff.transform.localPosition = new Vector3(-safeW, -safeH, 0); 
      }     
      break;
    }
  }
}
