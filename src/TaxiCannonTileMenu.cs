/*
 * Runs a tile panel with a faction-specific buy button, a sliding Ok/Cancel pair, a cannon-range
 * toggle and a hold-to-view tile height sprite. Awake collects the buy-button prefabs and wires
 * the input handlers, and setBuySide swaps in a fresh buy button for the given faction. Tapping
 * buy, Ok or Cancel plays the same slide clip, alternating forward and backward, and Ok also
 * raises OnBuyTaxi. Cannon-range and tile-height input flip sprite states and report to their
 * delegates.
 */
using UnityEngine;
using System.Collections.Generic;

public class TaxiCannonTileMenu : MonoBehaviour 
{
	public UnityEngine.GameObject pBtn_BuyTaxi_Freemen;
	public UnityEngine.GameObject pBtn_BuyTaxi_Pirate;
	public UnityEngine.GameObject pBtn_BuyTaxi_Cartel;
	public UnityEngine.GameObject pBtn_BuyTaxi_Empire;

	private UnityEngine.GameObject goBtn_BuyTaxi;

	public UIButton btn_BuyTaxi;
	public UIButton btn_Ok;
	public UIButton btn_Cancel;
	
	public UnityEngine.GameObject OkCancel;

	private List<UnityEngine.GameObject> buyBtns;

	public PackedSprite pS_TileHeight;
	public UIButton btn_TileHeight;

	public UIButton btn_CannonRange;
	public PackedSprite pS_CannonRangeLayer;

	public PackedSprite pS_TaxiBgr;
	public UnityEngine.GameObject holder;

	private float animSpeed = -1.0f;
	public delegate void dOnBuyTaxi();
	public event dOnBuyTaxi OnBuyTaxi;

	public delegate void dOnCannonRangeTapped();
	public dOnCannonRangeTapped OnCannonRangeTapped;

	public delegate void dOnShowTileHeight(bool isShow);
	public dOnShowTileHeight OnShowTileHeight;
	private int savedTileHeight;

	private Factions currentFaction;

	void Awake()
	{
		// The list order is Freemen, Empire, Pirate, Cartel, and setBuySide indexes it by the
		// Factions value. So the enum must follow this order, and a missing prefab shifts every
		// later index.
		buyBtns = new List<UnityEngine.GameObject>();
		if(pBtn_BuyTaxi_Freemen != null)
			buyBtns.Add(pBtn_BuyTaxi_Freemen);
		if(pBtn_BuyTaxi_Empire != null)
			buyBtns.Add(pBtn_BuyTaxi_Empire);
		if(pBtn_BuyTaxi_Pirate != null)
			buyBtns.Add(pBtn_BuyTaxi_Pirate);
		if(pBtn_BuyTaxi_Cartel != null)
			buyBtns.Add(pBtn_BuyTaxi_Cartel);

		if(btn_Cancel != null)
			btn_Cancel.SetInputDelegate(OnBtn_Cancel_Input);
		if(btn_Ok != null)
			btn_Ok.SetInputDelegate(OnBtn_Ok_Input);
		if(btn_CannonRange != null)
			btn_CannonRange.SetInputDelegate(OnBtn_CannonRange_Input);
		if(btn_TileHeight != null)
			btn_TileHeight.SetInputDelegate(OnBtn_TileHeight_Input);
	}

	public void setTileHeight(int height)
	{
		pS_TileHeight.SetState(height);
	}

	public void setCannonRangeState(bool isEnabled)
	{
		if(btn_CannonRange != null)
		{
			btn_CannonRange.SetControlState( (isEnabled ? UIButton.CONTROL_STATE.NORMAL : UIButton.CONTROL_STATE.DISABLED ) );
			// Range layer states are 0 for enabled and 3 for disabled; a tap toggles between 0 and
			// 2.
			pS_CannonRangeLayer.SetState(isEnabled ? 0 : 3);
		}
	}

	public void setBuyTaxiButtonState(bool isEnabled)
	{
		if(btn_BuyTaxi != null)
		{
			btn_BuyTaxi.SetControlState( (isEnabled ? UIButton.CONTROL_STATE.NORMAL : UIButton.CONTROL_STATE.DISABLED ) );
		}
	}
	
	public void setBuySide(Factions faction)
	{
		if(btn_BuyTaxi != null)
		{
			// The same faction keeps the current button; otherwise the old one is unhooked and
			// destroyed. The early return only applies once a button exists, so the first call
			// always builds one even for the enum's default value.
			if(currentFaction == faction)
				return;
			
			btn_BuyTaxi.RemoveInputDelegate(OnBtn_BuyTaxi_Input);
			Destroy(btn_BuyTaxi.gameObject);
		}

		currentFaction = faction;

		if(buyBtns != null && buyBtns.Count > 0)
		{
			// The clone is scaled to 1.5 and parented under the taxi background at a fixed local
			// position.
			goBtn_BuyTaxi = Instantiate(buyBtns[(int)faction]) as UnityEngine.GameObject;
			goBtn_BuyTaxi.transform.localScale = new Vector3(1.5f,1.5f,1.5f);
			btn_BuyTaxi = goBtn_BuyTaxi.GetComponent<UIButton>();
			btn_BuyTaxi.gameObject.transform.parent = pS_TaxiBgr.transform;
			btn_BuyTaxi.gameObject.transform.localPosition = new Vector3( 51, 57, -1);
			

			if(btn_BuyTaxi != null)
				btn_BuyTaxi.SetInputDelegate(OnBtn_BuyTaxi_Input);
		}
	}

	private void playSlideAnims()
	{
		// animSpeed starts at -1, so the first call plays forward from 0 and the next plays
		// backward from the clip's end, alternating after that.
		animSpeed *= -1;

		float startAnim = 0.0f;

		if(animSpeed == -1)
		{
			animSpeed = -1;
			startAnim = OkCancel.animation["Anim_OkCancelSlide"].length;
		}

		// If the slide is still running, it reverses from its current time so the panel doesn't
		// jump.
		if(OkCancel.animation.isPlaying)
			startAnim = OkCancel.animation["Anim_OkCancelSlide"].time;

		OkCancel.animation["Anim_OkCancelSlide"].speed = animSpeed;
		OkCancel.animation["Anim_OkCancelSlide"].time = startAnim;
		OkCancel.animation.Play("Anim_OkCancelSlide");
	}

	public void OnBtn_Cancel_Input(ref POINTER_INFO ptr)
	{
		switch(ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.TAP:
			
			playSlideAnims();
			break;
		}

	}

	public void OnBtn_Ok_Input(ref POINTER_INFO ptr)
	{
		switch(ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.TAP:

			playSlideAnims();
			
			if(OnBuyTaxi != null)
				OnBuyTaxi();
			break;
		}

	}

	public void OnBtn_BuyTaxi_Input(ref POINTER_INFO ptr)
	{
		switch(ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.TAP:

			playSlideAnims();
			break;
		}

	}

	public void OnBtn_CannonRange_Input(ref POINTER_INFO ptr)
	{
		switch(ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.TAP:
			
			// Only states 0 and 2 are toggled, so in the disabled state 3 the sprite stays as it
			// is, but the delegate still fires.
			if(pS_CannonRangeLayer.CurAnimIndex == 0)
			{
				pS_CannonRangeLayer.SetState(2);
			}
			else if(pS_CannonRangeLayer.CurAnimIndex == 2)
			{
				pS_CannonRangeLayer.SetState(0);
			}

			if(OnCannonRangeTapped != null)
				OnCannonRangeTapped();

			break;
		}
	}

	public void OnBtn_TileHeight_Input(ref POINTER_INFO ptr)
	{
		switch(ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.PRESS:
			// Press remembers the current height and shows state 0. Any following drag, tap or
			// move restores the height and reports false, so state 0 lasts only while the button
			// is held.
			savedTileHeight = pS_TileHeight.CurAnimIndex;
			setTileHeight(0);

			if(OnShowTileHeight != null)
				OnShowTileHeight(true);
			
			break;
		case POINTER_INFO.INPUT_EVENT.DRAG:
		case POINTER_INFO.INPUT_EVENT.TAP:
		case POINTER_INFO.INPUT_EVENT.MOVE:
			setTileHeight(savedTileHeight);

			if(OnShowTileHeight != null)
				OnShowTileHeight(false);

			break;
		}
	}
}
