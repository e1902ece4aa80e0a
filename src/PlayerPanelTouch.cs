/*
 * Drives one player's panel in the stacked touch HUD. The panel has a full view for the player
 * whose turn it is and a small view for the others. Both views report animation ends through
 * AnimUtil, and this panel re-raises them as its own OnAnimFinished, which the stack layout uses
 * to sequence turn changes. Update recomputes the turn-time bar, and setTaxies keeps the taxi
 * icons in step with the counts.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerPanelTouch : MonoBehaviour
{
    public delegate void dOnAnimFinished();

    public event dOnAnimFinished OnAnimFinished;
    public GameObject full;
    public GameObject small;

    public SpriteText money_Small;
    public SpriteText money_Full;
    public SpriteText lbl_name;
    public SpriteText title;
    public UIProgressBar progressBar;
    public PackedSprite pS_ProgressBgr;

    List<TaxiSign> lTaxies;
    public List<GameObject> lTaxiHolders;

    public GameObject TaxiesBase;
    float t;
    public bool isMyTurn;
    Factions faction;

    public float progressVal = 1f;

    public Factions Faction
    {
        get;
        set;
    }
    void Awake()
    {
        // Both views feed the same event, so a listener learns only that one of them finished.
        full.GetComponent<AnimUtil>().OnAnimFinished += AnimFinished;
        small.GetComponent<AnimUtil>().OnAnimFinished += AnimFinished;
        if (pS_ProgressBgr != null)pS_ProgressBgr.gameObject.renderer.material.color = Color.black;
        progressBar.Value = 1f;
    }

    void Update()
    {
        // Unlike the row panel, this runs every frame whether or not it is this player's turn.
        if (TurnTimer.TargetTime != TimeLimits.Unlimited)
        {
            progressVal = TurnTimer.RemainingTime / (int)TurnTimer.TargetTime;
            if (progressBar != null)
            {
                progressBar.Value = progressVal;
                if (progressVal <= .333f)
                {
                    t = Mathf.PingPong(Time.time, .5f) * 2;
                    pS_ProgressBgr.gameObject.renderer.material.color = Color.Lerp(Color.black, Color.red, t);
                }
            }
        }
    }

    public void AnimFinished()
    {
        if (OnAnimFinished != null)
        {
            OnAnimFinished();
        }
    }


    /// <summary>
    /// With isBackward false the clip plays reversed, at speed -1 from its end. With true it plays
    /// forward from time 0. The taxi row runs its matching clip with the same speed and start, so
    /// both move together.
    /// </summary>
    public void playFull(bool isBackward)
    {
        float animSpeed = 1;
        float animTime = 0f;
        if (!isBackward)
        {
            animSpeed = -1;
            animTime = full.animation["Anim_PlayerPanelFull"].length;
        }
        // Clears any red flash left from the previous turn whenever the full view is replayed.
        pS_ProgressBgr.gameObject.renderer.material.color = Color.black;
        full.GetComponent<AnimUtil>().IsLastFrameInteresting = isBackward;

        full.animation["Anim_PlayerPanelFull"].speed = animSpeed;
        full.animation["Anim_PlayerPanelFull"].time = animTime;
        full.animation.Play("Anim_PlayerPanelFull");

        TaxiesBase.animation["Anim_TaxiPanelFull"].speed = animSpeed;
        TaxiesBase.animation["Anim_TaxiPanelFull"].time = animTime;
        TaxiesBase.animation.Play("Anim_TaxiPanelFull");
    }
    /// <summary>
    /// Uses the same speed and start rules as playFull, but for the small view, and leaves the
    /// progress background colour as it is.
    /// </summary>
    public void playSimple(bool isBackward)
    {
        float animSpeed = 1;
        float animTime = 0f;
        if (!isBackward)
        {
            animSpeed = -1;
            animTime = small.animation["Anim_PlayerPanelSimple"].length;
        }
        small.GetComponent<AnimUtil>().IsLastFrameInteresting = isBackward;

        small.animation["Anim_PlayerPanelSimple"].speed = animSpeed;
        small.animation["Anim_PlayerPanelSimple"].time = animTime;
        small.animation.Play("Anim_PlayerPanelSimple");
                     
        TaxiesBase.animation["Anim_TaxiPanelSimple"].speed = animSpeed;
        TaxiesBase.animation["Anim_TaxiPanelSimple"].time = animTime;
        TaxiesBase.animation.Play("Anim_TaxiPanelSimple");
    }

    /// <summary>
    /// Does the same reconciliation as the row panel, except that every inactive icon, new or
    /// rebuilt, is shifted 30 units left of its holder. Only newly added inactive icons also play
    /// the slide-in clip. Example: total 3 with active 1 on an empty list adds one active icon and
    /// two shifted inactive icons, and both inactive ones slide in.
    /// </summary>
    public void setTaxies(int total, int active, GameObject pActiveTaxi, GameObject pInactiveTaxi)
    {
        if (lTaxies == null) lTaxies = new List<TaxiSign>();
        bool isActive;
        GameObject newTaxi;
        for (int i = 0; i < total; i++)
        {
            isActive = i < active;
            if (lTaxies.Count <= i)
            {
                newTaxi = createTaxi((isActive ? pActiveTaxi : pInactiveTaxi), lTaxiHolders[i]);
                lTaxies.Add(new TaxiSign(isActive, newTaxi));
                
                if (!isActive)
                {
                    lTaxies[i].taxi.transform.localPosition += Vector3.left*30;
                    newTaxi.animation.Play(TaxiSign.AnimName);
                }
                continue;
            }
            if (lTaxies[i].isActive != isActive)
            {
                lTaxies[i].isActive = isActive;
                // Removed at once rather than at frame end, before the rebuilt icon takes the
                // holder.
                DestroyImmediate(lTaxies[i].taxi);
                lTaxies[i].taxi = createTaxi((isActive ? pActiveTaxi : pInactiveTaxi), lTaxiHolders[i]);
                if (!isActive)
                {
                    lTaxies[i].taxi.transform.localPosition += Vector3.left*30;
                }
            }
        }
        if (total < lTaxies.Count)
        {
            for (int i = lTaxies.Count - 1; i >= total; i--)
            {
                Destroy(lTaxies[i].taxi);
                lTaxies.RemoveAt(i);
            }
        }
    }
    GameObject createTaxi(GameObject pTaxi, GameObject parent)
    {
        GameObject newTaxi = Instantiate(pTaxi) as GameObject;
        // Scale is set before parenting, and the parent setter keeps world scale, so the 1.2 holds
        // in world terms rather than relative to the holder.
        newTaxi.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
        newTaxi.transform.parent = parent.transform;
        newTaxi.transform.localPosition = Vector3.zero;
        return newTaxi;
    }
    //ugly somehow
    private class TaxiSign
    {
        public bool isActive;
        public GameObject taxi;
        public TaxiSign(bool isActive, GameObject taxi)
        {
            this.isActive = isActive;
            this.taxi = taxi;
        }

        public static string AnimName = "Anim_SlideInTaxiIndicator";
    }
}
