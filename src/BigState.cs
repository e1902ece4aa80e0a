/*
 * Builds a slot display by creating prefab copies as children of basicParent. Each Set method adds
 * its own pieces: the nothing-selected marker; the online marker with a loading animation; or the
 * faction's prefab with a CPU or local marker. setNameAndTitle adds a name label and a title
 * label. None of these methods removes earlier children, so each call adds to what is already
 * there. A tap on btn_BigState is passed on through OnBtnTapped.
 */
using System.Collections.Generic;
using UnityEngine;

public class BigState : MonoBehaviour {
  public delegate void dOnBtnTapped();
  public GameObject lbl_Name;
  public GameObject lbl_Title;
  public GameObject lbl_TitleMobile;
  public GameObject pLoadingAnim;
  public GameObject pPS_NothingSelected;
  public GameObject pPS_C;
  public GameObject pPS_F;
  public GameObject pPS_E;
  public GameObject pPS_P;
  public GameObject pPS_Cpu;
  public GameObject pPS_Local;
  public GameObject pPS_Online;
  public UIButton btn_BigState;
  public GameObject basicParent;

  public Dictionary<Factions, GameObject> dFactions;

  public dOnBtnTapped OnBtnTapped;

  void Awake() {
    if (btn_BigState != null)
      btn_BigState.SetInputDelegate(this.OnBtn_BigState_Input); //Zuweiung callBack-Methode controlHandle an UIButton

    // Only these four factions are mapped, so SetToLocalSlot with any other Factions value throws
    // KeyNotFoundException from the indexer.
    dFactions = new Dictionary<Factions, GameObject>() { { Factions.Cartel, pPS_C }, { Factions.Empire, pPS_E }, { Factions.Freemen, pPS_F }, { Factions.Pirates, pPS_P } };
  }

  public void SetToBaseMode() {
    CreateObject(pPS_NothingSelected, basicParent);
  }

  public void SetToOnlineSlot() {
    CreateObject(pPS_Online, basicParent);
    GameObject obj = CreateObject(pLoadingAnim, basicParent);
    // Only z is overridden; x and y stay as CreateObject copied them from the prefab.
    obj.transform.localPosition = new Vector3(obj.transform.localPosition.x, obj.transform.localPosition.y, -6);
  }

  public void SetToLocalSlot(Factions faction, bool isCpu) {
    CreateObject(dFactions[faction], basicParent);
    CreateObject(isCpu ? pPS_Cpu : pPS_Local, basicParent);
  }

  public void setNameAndTitle(string title, string pName) {
    GameObject obj = CreateObject(lbl_Name, basicParent);
    obj.GetComponent<SpriteText>().Text = pName;
    // The title prefab depends on the HUD mode, but the name label is the same in both modes.
    if (GfxSettings.HudMode == eHudMode.mobile) {
      obj = CreateObject(lbl_TitleMobile, basicParent);
    } else {
      obj = CreateObject(lbl_Title, basicParent);
    }
    obj.GetComponent<SpriteText>().Text = title;
  }

  public GameObject CreateObject(GameObject prefab, GameObject parent) {
    GameObject obj = Instantiate(prefab) as GameObject;

    // Assigning parent keeps the world position, so the prefab's own local position is copied back
    // afterwards to place the copy relative to basicParent.
    obj.transform.parent = parent.transform;
    obj.transform.localPosition = prefab.transform.localPosition;
    if (GfxSettings.HudMode == eHudMode.mobile) {
      // On mobile, any scale change caused by reparenting is reset to one.
      obj.transform.localScale = Vector3.one;
    }
    return obj;
  }

  public void OnBtn_BigState_Input(ref POINTER_INFO ptr) {
    // Only taps are forwarded; other pointer events are ignored.
    if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
      return;
    if (OnBtnTapped != null) {
      OnBtnTapped();
    }
  }
}
