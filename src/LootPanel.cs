/*
 * Shows a timed loot summary. setInfosAndPLay fills the money, taxi and tile labels and starts a
 * coroutine that plays the background animation forward, waits, plays it backward and then fires
 * OnAnimDone. Both callbacks are static, so every LootPanel notifies the same subscribers.
 */
using UnityEngine;
using System.Collections;

public class LootPanel : MonoBehaviour
{
    public delegate void dOnAnimDone();
    public delegate void dOnShowLootPanel();

    /// <summary>
    /// Shared by all instances and counted from when the forward clip starts, so it includes the
    /// clip's own length.
    /// </summary>
    public static float Duration = 4f;

    public SpriteText lbl_Bonus;
    public SpriteText lbl_Money;
    public SpriteText lbl_Taxies;
    public SpriteText lbl_Tiles;

    public GameObject pS_Bgr;

    public string animName;

    public static dOnAnimDone OnAnimDone;
    public static dOnShowLootPanel OnShowLootPanel;

    void Start()
    {
        lbl_Bonus.Text = Localizer.Localize("Label_Bonus");
    }

    private IEnumerator PlayAnim()
    {
        pS_Bgr.gameObject.animation[animName].speed = 1f;
        pS_Bgr.gameObject.animation[animName].time = 0f;
        pS_Bgr.gameObject.animation.Play(animName);
        yield return new WaitForSeconds(Duration);
        // Negative speed with time set to the clip length plays the same clip backward from its
        // end; waiting one clip length lets it reach the start before animDone runs.
        pS_Bgr.gameObject.animation[animName].speed = -1f;
        pS_Bgr.gameObject.animation[animName].time = pS_Bgr.gameObject.animation[animName].length;
        pS_Bgr.gameObject.animation.Play(animName);
        yield return new WaitForSeconds(pS_Bgr.gameObject.animation[animName].length);

        animDone();
    }

    public void setInfosAndPLay(int money, int taxies, int tiles)
    {
        if (OnShowLootPanel != null)
        {
            // Subscribers are notified before the labels change.
            OnShowLootPanel();
        }

        this.lbl_Money.Text = money.ToString();
        this.lbl_Taxies.Text = taxies + "x";
        this.lbl_Tiles.Text = tiles + "x";
        // The coroutine is started by name, so a second call while one is running stops it and
        // starts the display again.
        StopCoroutine("PlayAnim");
        StartCoroutine("PlayAnim");
    }

    private void animDone()
    {
        if (OnAnimDone != null)
        {
            OnAnimDone();
        }
    }
}
