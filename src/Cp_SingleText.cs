/*
 * Message-only content that removes itself. StartLife begins a countdown, and when it ends
 * OnGotOld fires; CommonPopupManager sets that callback to closePopup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Cp_SingleText : MonoBehaviour
{
	public delegate void dOnGotOld();
    public SpriteText lbl_Desc;
    public dOnGotOld OnGotOld = null;
    private float lifetime;
    Vector3 scaleVector = new Vector3(2f, 2f, 1f);

    void Awake()
    {
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
            lbl_Desc.transform.localScale = scaleVector;
        }
    }

    public void setDesc(string desc)
    {
        lbl_Desc.Text = desc;
    }

    public void StartLife(float lifetime)
    {
        this.lifetime = lifetime;
        StartCoroutine(WaitAndClose(lifetime));
    }

    /// <summary>
    /// Counts frames, not seconds: each frame subtracts 0.02, so a lifetime of 1 lasts about 50
    /// frames however long they take. With a lifetime of 0 or less, the callback runs at once
    /// inside StartLife.
    /// </summary>
    IEnumerator WaitAndClose(float time)
    {
        while (lifetime > 0)
        {
            lifetime -= 0.02f;
            yield return 0;
        }
        if (OnGotOld != null)
        {
            OnGotOld();
        }
    }
}
