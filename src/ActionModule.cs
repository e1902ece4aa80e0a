/*
 * Hosts a list of ActionBtn controls, fills them by index with actions, sub-actions and price
 * text, and re-raises their taps through its own OnAction and OnSubAction events. Show places the
 * module at a world position, and Hide parks it at a fixed far-off point.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActionModule : MonoBehaviour
{
	
	public delegate void dOnAction(ActionTypes action);
	public event dOnAction OnAction;
	
	public delegate void dOnSubAction(eSubActions subAction);
	public event dOnSubAction OnSubAction;
	
	public List<ActionBtn> actions;
	private Vector3 hidePosition;
	public PackedSprite pS_Bgr;
	
	private void Awake()
	{
		foreach (ActionBtn btn in actions)
		{
			// Every button's taps are forwarded, so listeners subscribe here rather than to each
			// button.
			btn.OnActionTap += OnActionTap;
			btn.OnSubActionTap += OnSubActionTap;
		}
		
		hidePosition = new Vector3(-10000, -10000, -10000);
		// Reading renderer.material gives this background its own material instance, so the render
		// queue change does not touch the shared material.
		pS_Bgr.gameObject.renderer.material.renderQueue = 2002;
	}
	
	public void setAction(int wichButton, ActionTypes action, eCampaign side, int price, bool isEnabled, bool haveEnoughMoney)
	{
		// Reactivates a button that hideSubAction may have turned off; setSubAction does not do
		// this.
		actions[wichButton].gameObject.SetActiveRecursively(true);
		actions[wichButton].setAction(action, side, isEnabled);
		// Price text: 0 gives an empty string, and 150 with enough money gives "150". Without
		// enough money it gives the string form of Color.red followed by "150".
		actions[wichButton].setPrice(price > 0 ? haveEnoughMoney ? price.ToString() : Color.red.ToString() + price.ToString() : string.Empty);

	}
	
	public void setSubAction(int wichButton, eSubActions subAction, int price, bool isEnabled)
	{
		setSubAction(wichButton, subAction, price, isEnabled, false);
	}
	
	public void setSubAction(int wichButton, eSubActions subAction, int price, bool isEnabled, bool warning)
	{
		actions[wichButton].setSubAction(subAction, isEnabled);
		actions[wichButton].setPrice(price > 0 ? warning ? Color.red.ToString() + price.ToString() : price.ToString() : string.Empty);
	}
	
	public void hideSubAction(int wichButton)
	{
		actions[wichButton].gameObject.SetActiveRecursively(false);
	}

	public void setPrice(int wichButton, int price)
	{
		setPrice(wichButton, price, false);
	}
	
	public void setPrice(int wichButton, int price, bool warning)
	{
		actions[wichButton].setPrice(price > 0 ? warning ? Color.red.ToString() + price.ToString() : price.ToString() : string.Empty);
	}
	public void setButtonEnabled(int wichButton, bool isEnabled)
	{
		actions[wichButton].setButtonEnabled(isEnabled);
	}
	public void OnActionTap(ActionTypes action)
	{
		if (OnAction != null)
			OnAction(action);
	}
	
	public void OnSubActionTap(eSubActions subAction)
	{
		if (OnSubAction != null)
		{
			OnSubAction(subAction);
		}
	}
	
	public void Show(Vector3 position)
	{
		// This sets the world position, not the local one.
		transform.position = position;
	}
	
	public void Hide()
	{
		transform.position = hidePosition;
	}
}
