/*
 * Drives one player's panel in the row HUD, which holds name, title and money labels, a turn-time
 * progress bar and a row of taxi icons. A coroutine started in Start polls the shared turn timer
 * ten times a second, and it only changes the bar while isMyTurn is set. The owning layout sets
 * isMyTurn on each turn change. setTaxies keeps one icon per holder and swaps between the active
 * and inactive prefabs as the counts change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class PlayerPanelPc : MonoBehaviour
{
    public SpriteText lbl_money;
    public SpriteText lbl_name;
    public SpriteText lbl_title;
    public UIProgressBar progressBar;
    public PackedSprite pS_ProgressBgr;
    List<TaxiSign> lTaxies;
    public List<GameObject> lTaxiHolders;
    public GameObject TaxiesBase;
	public GameObject lootSlot;
    
    public bool isMyTurn;
    public float progressVal = 1f;
    float t;
	
    WaitForSeconds w = new WaitForSeconds(0.1f);
    Material mat;
    Factions faction;
    public Factions Faction
    {
        get;
        set;
    }
    void Awake()
    {
        if (pS_ProgressBgr != null)pS_ProgressBgr.gameObject.renderer.material.color = Color.black;
        progressBar.Value = 1f;
        // Caches the material instance recoloured above so the flash below can tint it directly on
        // every tick.
        mat = pS_ProgressBgr.gameObject.renderer.material;
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
			lootSlot.transform.localPosition += Vector3.right*10;
        }
    }

    void Start()
    {
        StartCoroutine(UpdateBar());
    }

    IEnumerator UpdateBar()
    {
        while (true)
        {
            if (isMyTurn)
            {
                if (TurnTimer.TargetTime != TimeLimits.Unlimited)
                {
                    // This is the fraction of the turn left, 1 at the start. Unlimited turns leave
                    // the bar untouched.
                    progressVal = TurnTimer.RemainingTime / (int) TurnTimer.TargetTime;
                    if (progressBar != null)
                    {
                        progressBar.Value = progressVal;
                        if (progressVal <= .333f)
                        {
                            // PingPong over 0..0.5, doubled, gives a factor that rises from 0 to 1
                            // and back each second; at 0.25 s it is 0.5, a half-red tint. Below a
                            // third of the time left, the background flashes this way.
                            t = Mathf.PingPong(Time.time, .5f)*2;
                            mat.color = Color.Lerp(Color.black, Color.red, t);
                        }
                    }
                }
            }
            yield return w;
        }
    }



    /// <summary>
    /// Reconciles the icons with the counts: the first active slots get active icons and the rest
    /// get inactive ones. Example: three icons with two active, then a call with total 2 and active
    /// 1, keeps slot 0, rebuilds slot 1 as inactive and destroys slot 2. Only newly added inactive
    /// icons play the slide-in clip. lTaxiHolders needs at least total entries.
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
                newTaxi = createTaxi((isActive? pActiveTaxi: pInactiveTaxi), lTaxiHolders[i]);
                lTaxies.Add(new TaxiSign(isActive, newTaxi));
                if (!isActive)
                {
                    newTaxi.animation.Play(TaxiSign.AnimName);
                }
                continue;
            }
            if (lTaxies[i].isActive != isActive)
            {
                lTaxies[i].isActive = isActive;
                // Removed at once rather than at frame end, before the rebuilt icon is put under
                // the same holder.
                DestroyImmediate(lTaxies[i].taxi);
                lTaxies[i].taxi = createTaxi((isActive ? pActiveTaxi : pInactiveTaxi), lTaxiHolders[i]);
            }
        }
        if (total < lTaxies.Count)
        {
            for (int i = lTaxies.Count-1; i >= total; i--)
            {
                Destroy(lTaxies[i].taxi);
                lTaxies.RemoveAt(i);
            }
        }
    }
    GameObject createTaxi(GameObject pTaxi, GameObject parent)
    {
        GameObject newTaxi = Instantiate(pTaxi) as GameObject;
        // The icon is snapped onto its holder with zero offset and no rotation, and only the
        // mobile HUD forces unit local scale.
        newTaxi.transform.parent = parent.transform;
        newTaxi.transform.localPosition = Vector3.zero;
		newTaxi.transform.localRotation = Quaternion.identity;
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
            newTaxi.transform.localScale = Vector3.one;
        }
        return newTaxi;
    }

	//ugly
	private class TaxiSign{
		public bool isActive;
		public GameObject taxi;
		public TaxiSign(bool isActive, GameObject taxi)
		{
			this.isActive = isActive;
			this.taxi = taxi;
		}
		public static string AnimName = "Anim_SlideInTaxiIndicatorPc";	
	}
}
