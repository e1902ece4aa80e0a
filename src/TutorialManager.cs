/*
 * Sets up and drives the tutorial UI for a detector that must be placed in the static
 * CurrentDetector before this component wakes. Awake links the detector to this manager and
 * creates the tutorial panel and module, using the touch module in mobile HUD mode. It then clears
 * the visibility mask and reports the start. The other methods show and hide the panel and an
 * error popup and pass callbacks through, and OnDisable reports the quit.
 */
using System;
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
  public static TutorialDetectorBase CurrentDetector;

  public TutorialDetectorBase LocalDetector;
  public TutorialPanel tutPanel;
  public TutorialModule tutModule;
  public GameObject weP;     // pref of WErrorPopupTuT

  void Awake()
  {
    if (TutorialManager.CurrentDetector == null)
      throw new NullReferenceException("CurrentDetector == null");

    LocalDetector = TutorialManager.CurrentDetector;
    LocalDetector.Manager = this;
    GameObject tutPanelGO = Instantiate(Resources.Load("TutorialPanel")) as GameObject;
    tutPanelGO.transform.parent = GameObject.Find("TutorialNode").transform;
    tutPanelGO.transform.localPosition = new Vector3(0, 0, tutPanelGO.transform.localPosition.z);
    tutPanel = tutPanelGO.GetComponent<TutorialPanel>();

    GameObject tutModuleGO;
    if(GfxSettings.HudMode == eHudMode.mobile)
    {
    	tutModuleGO = Instantiate(Resources.Load("TutorialModuleTouch")) as GameObject;
    }
    else
    {
    	tutModuleGO = Instantiate(Resources.Load("TutorialModule")) as GameObject;
    }
    tutModuleGO.transform.parent = GameObject.Find("IngameScreen").transform;
    tutModule = tutModuleGO.GetComponent<TutorialModule>();

    VisibilityManager.Instance.VisibilityMask = 0x00000000;
    LocalDetector.NotifyTutorialStart();
  }

  public void ShowWeP(string desc, string btnText, string exclamationMarks, WErrorPopup.dOnOKTap okCallback)
  {
    // Only one popup exists at a time. The old one is destroyed at once, so it is gone before the
    // new one is created.
    if (weP != null)
      DestroyImmediate(weP);

    weP = Instantiate(Resources.Load("WErrorPopup")) as GameObject;
    weP.transform.parent = GameObject.Find("IngameScreen").transform;
    weP.transform.localPosition = new Vector3(0, 0, weP.transform.localPosition.z);
    WErrorPopup we = weP.GetComponent<WErrorPopup>();
    we.setExlamations(exclamationMarks);
    we.setDesc(desc);
    we.setBtnString(btnText);
    we.onOKTap = okCallback;
  }

  public void HideWeP()
  {
    if (weP != null)
      Destroy(weP);
  }

  public void showTutPanel(string title, string num, string desc, eTutorialPics pics)
  {
    VisibilityManager.Instance.VisibilityMask = VisibilityManager.vTUTORIAL_WINDOW;
    tutPanel.setTitle(title);
    tutPanel.setNum(num);
    tutPanel.setDesc(desc);
    tutPanel.turnTutCam(true);
    tutPanel.setPic(pics);
  }

  public void hideTutPanel()
  {
    // turnTutCam(false) sets the same HUD mask and also repositions the HUD labels.
    VisibilityManager.Instance.VisibilityMask = VisibilityManager.vINGAME_HUD;
    tutPanel.turnTutCam(false);
  }

  public void setOkDelegate(TutorialPanel.dOnOKTap callback)
  {
    tutPanel.onOKTap = callback;
  }

  public void setResetMapDelegate(TutorialModule.dOnResetMapTap callback)
  {
    tutModule.OnResetMapTap = callback;
  }

  public void setRepeatInfoDelegate(TutorialModule.dOnRepeatInfoTap callback)
  {
    tutModule.OnRepeatInfoTap = callback;
  }

  void OnDisable()
  {
    // notify detector
    LocalDetector.NotifyTutorialQuit();
    // Clearing the OK callback stops the panel from invoking a callback that was set for this
    // session.
    tutPanel.onOKTap = null;
    LocalDetector = null;
  }
}
