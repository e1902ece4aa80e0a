/*
 * A lazily created singleton that shows one modal popup at a time. Its constructor loads seven
 * prefabs from Resources and throws if any is missing. Each throw method destroys the current
 * popup and instantiates the shared CommonPopup frame, or the CrossPromo prefab. It then parents
 * the chosen content under the frame, wires the caller's callbacks into the content script and
 * marks a popup open. closePopup clears that mark, destroys the frame with its content and raises
 * OnPopupClosed. The single-text popup wires closePopup as its own expiry callback; other popups
 * close only when something calls it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CommonPopupManager
{
    public delegate void dOnPopupClosed();
    private static CommonPopupManager instance;
    /// <summary>
    /// This is the local position given to every popup frame and cross-promo root.
    /// </summary>
    Vector3 popupPos = new Vector3(0f, 0f, 3f);
    public dOnPopupClosed OnPopupClosed = null;
    
    GameObject pCommonPopup;
    GameObject pCp_TextInput;
    GameObject pCp_SingleText;
    GameObject pCp_Error;
    GameObject pCp_Confirm;
    GameObject pCp_BuyThis;
    GameObject pCrossPromo;

    /// <summary>
    /// Holds the one live popup root. Destroying it also removes its content, since the content is
    /// parented under it.
    /// </summary>
    GameObject actualBasePopup;
    GameObject content;

    /// <summary>
    /// Every throw method sets this true and only closePopup sets it false; replacing one popup
    /// with another keeps it true.
    /// </summary>
    bool isPopupOpen = false;

    public CommonPopupManager()
    {
        pCommonPopup = Resources.Load("CommonPopup") as GameObject;
        pCp_TextInput = Resources.Load("Cp_TextInput") as GameObject;
        pCp_SingleText = Resources.Load("Cp_SingleText") as GameObject;
        pCp_Error = Resources.Load("Cp_Error") as GameObject;
        pCp_Confirm = Resources.Load("Cp_Confirm") as GameObject;
        pCp_BuyThis = Resources.Load("Cp_BuyThis") as GameObject;
        pCrossPromo = Resources.Load("CrossPromo") as GameObject;

        // Each missing prefab throws with its own message, so the first failure points to the
        // resource that did not load.
        if (pCommonPopup == null) throw new NullReferenceException(String.Format("pCommonPopup == null"));
        if (pCp_TextInput == null) throw new NullReferenceException(String.Format("pCp_TextInput == null"));
        if (pCp_SingleText == null) throw new NullReferenceException(String.Format("pCp_SingleText == null"));
        if (pCp_Error == null) throw new NullReferenceException(String.Format("pCp_Error == null"));
        if (pCp_Confirm == null) throw new NullReferenceException(String.Format("pCp_ConfirmError == null"));
        if (pCp_BuyThis == null) throw new NullReferenceException(String.Format("pCp_BuyThis == null"));
        if (pCrossPromo == null) throw new NullReferenceException(String.Format("pCrossPromo == null"));
	}

    public static CommonPopupManager Instance
    {
        get
        {
            // The instance is built on first access, which is when the prefabs are loaded and
            // checked.
            if (instance == null)
            {
                instance = new CommonPopupManager();
            }
            return instance;
        }
    }

    public bool IsPopupOpen
    {
        get
        {
            return isPopupOpen;
        }
    }

    public void throwTextInputPopup(Cp_TextInput.eMode mode, Cp_TextInput.dOnCancelPressed cancelCb, Cp_TextInput.dOnOkPressed okCb)
    {
        // Destroying the previous frame keeps at most one popup alive, but this path does not
        // raise OnPopupClosed.
        if (actualBasePopup != null)
        {
            UnityEngine.Object.Destroy(actualBasePopup);
        }
        actualBasePopup = UnityEngine.Object.Instantiate(pCommonPopup) as GameObject;
        actualBasePopup.transform.localPosition = popupPos;

        // In the mobile HUD the frame's x and y scale are doubled and the depth scale stays 1.
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
            actualBasePopup.transform.localScale = new Vector3(2, 2, 1);
        }

        content = UnityEngine.Object.Instantiate(pCp_TextInput) as GameObject;
        content.transform.parent = actualBasePopup.transform;
        content.transform.localPosition = Vector3.zero;
        Cp_TextInput script = content.GetComponent<Cp_TextInput>();
        // Content Awake has already run inside Instantiate, so these setters act on a prepared
        // component. Its Start, which sets the button labels, runs later.
        script.setMode(mode);
        script.OnOkPressed = okCb;
        script.OnCancelPressed = cancelCb;

        isPopupOpen = true;
    }

    public void throwSingleTextPopup(string desc, float lifetime)
    {
        if (actualBasePopup != null)
        {
            UnityEngine.Object.Destroy(actualBasePopup);
        }
        actualBasePopup = UnityEngine.Object.Instantiate(pCommonPopup) as GameObject;
        actualBasePopup.transform.localPosition = popupPos;
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
            actualBasePopup.transform.localScale = new Vector3(2, 2, 1);
        }

        content = UnityEngine.Object.Instantiate(pCp_SingleText) as GameObject;
        content.transform.parent = actualBasePopup.transform;
        content.transform.localPosition = Vector3.zero;
        Cp_SingleText script = content.GetComponent<Cp_SingleText>();
        script.setDesc(desc);
        // The popup closes itself through closePopup when its lifetime ends, which also raises
        // OnPopupClosed.
        script.OnGotOld = closePopup;

        // This flag is set before StartLife because a lifetime of 0 or less makes the countdown
        // call closePopup inside StartLife. Setting the flag afterwards would leave it true with
        // no popup shown.
        isPopupOpen = true;
        script.StartLife(lifetime);
    }

    public void throwErrorPopup(string desc, Cp_Error.dOnOkPressed okCb)
    {
        if (actualBasePopup != null)
        {
            UnityEngine.Object.Destroy(actualBasePopup);
        }
        actualBasePopup = UnityEngine.Object.Instantiate(pCommonPopup) as GameObject;
        actualBasePopup.transform.localPosition = popupPos;
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
            actualBasePopup.transform.localScale = new Vector3(2, 2, 1);
        }

        content = UnityEngine.Object.Instantiate(pCp_Error) as GameObject;
        content.transform.parent = actualBasePopup.transform;
        content.transform.localPosition = Vector3.zero;
        Cp_Error script = content.GetComponent<Cp_Error>();
        script.setDesc(desc);
        script.OnOkPressed = okCb;

        isPopupOpen = true;
    }

    public void throwConfirmPopup(string desc, Cp_Confirm.dOnCancelPressed cancelCb, Cp_Confirm.dOnOkPressed okCb)
    {
        if (actualBasePopup != null)
        {
            UnityEngine.Object.Destroy(actualBasePopup);
        }
        actualBasePopup = UnityEngine.Object.Instantiate(pCommonPopup) as GameObject;
        actualBasePopup.transform.localPosition = popupPos;
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
            actualBasePopup.transform.localScale = new Vector3(2, 2, 1);
        }

        content = UnityEngine.Object.Instantiate(pCp_Confirm) as GameObject;
        content.transform.parent = actualBasePopup.transform;
        content.transform.localPosition = Vector3.zero;
        Cp_Confirm script = content.GetComponent<Cp_Confirm>();
        script.setDesc(desc);
        script.OnOkPressed = okCb;
        script.OnCancelPressed = cancelCb;

        isPopupOpen = true;
    }

    public void throwBuyThisPopup(string desc, Cp_Confirm.dOnCancelPressed cancelCb, Cp_Confirm.dOnOkPressed okCb)
    {
        if (actualBasePopup != null)
        {
            UnityEngine.Object.Destroy(actualBasePopup);
        }
        actualBasePopup = UnityEngine.Object.Instantiate(pCommonPopup) as GameObject;
        actualBasePopup.transform.localPosition = popupPos;
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
            actualBasePopup.transform.localScale = new Vector3(2, 2, 1);
        }

        content = UnityEngine.Object.Instantiate(pCp_BuyThis) as GameObject;
        content.transform.parent = actualBasePopup.transform;
        content.transform.localPosition = Vector3.zero;
        // The buy popup has its own prefab but reuses the Cp_Confirm script.
        Cp_Confirm script = content.GetComponent<Cp_Confirm>();
        script.setDesc(desc);
        script.OnOkPressed = okCb;
        script.OnCancelPressed = cancelCb;
        // This works because Cp_Confirm reads lblYesString in Start, which has not run yet. The OK
        // label becomes the localized Button_OpenMarket text, and the button is made 100 units
        // wider.
        script.lblYesString = "Button_OpenMarket";
        script.btn_Ok.width += 100;

        isPopupOpen = true;
    }

    public void throwCrossPromo(float height, CrossPromo.dOnClose closeCb, CrossPromo.dOnInputEaten inputEatenCb)
    {
        if (actualBasePopup != null)
        {
            UnityEngine.Object.Destroy(actualBasePopup);
        }

        PlayerCommon.RemoveTokenCounter();
        // The CrossPromo prefab is its own root, with no CommonPopup frame and no mobile scaling.
        // The height argument is in screen pixels, and CrossPromo converts it in Start.
        actualBasePopup = UnityEngine.Object.Instantiate(pCrossPromo) as GameObject;
        actualBasePopup.transform.localPosition = popupPos;
        CrossPromo script = actualBasePopup.GetComponent<CrossPromo>();
        script.SetBarHeight(height);
        script.OnClose = closeCb;
        script.OnInputEaten = inputEatenCb;

        isPopupOpen = true;
    }

    /// <summary>
    /// Waits time seconds of scaled game time, then calls closePopup.
    /// </summary>
    IEnumerator WaitAndClose(float time)
    {
        yield return new UnityEngine.WaitForSeconds(time);
        closePopup();
    }

    public void closePopup()
    {
        // With no popup present, this still clears the flag and raises OnPopupClosed.
        isPopupOpen = false;
        if (actualBasePopup != null)
        {
            UnityEngine.Object.Destroy(actualBasePopup);
        }
        if (OnPopupClosed != null)
        {
            OnPopupClosed();
        }
    }

    /// <summary>
    /// Returns false when no popup exists; otherwise it replaces any earlier watcher on the current
    /// frame. The watcher is dropped when the popup is replaced, because its frame is destroyed.
    /// </summary>
    public bool addBackgroundTapWatcher(CommonPopup.dOnTapInputEaten eaterCb)
    {
        if (actualBasePopup == null)
        {
            return false;
        }
        actualBasePopup.GetComponent<CommonPopup>().OnTapInputEaten = eaterCb;

        return true;
    }
}
