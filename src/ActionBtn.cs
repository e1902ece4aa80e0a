/*
 * Shows one button at a time in this object's place. setAction or setSubAction clones a template
 * UIButton from tables built in Awake and replaces any earlier clone. A tap on the clone raises
 * OnActionTap or OnSubActionTap with the kind stored at setup. Awake must run before either
 * setter.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActionBtn : MonoBehaviour {
	//***********************************************************************//
	// Declaration
	//***********************************************************************//

	public delegate void dOnActionTap(ActionTypes action);
	/// <summary>
	/// Listeners receive the ActionTypes value stored by the last setAction call, not anything read
	/// from the tapped button.
	/// </summary>
	public event dOnActionTap OnActionTap;

	public delegate void dOnSubActionTap(eSubActions subAction);
	public event dOnSubActionTap OnSubActionTap;

	public List<UIButton> actions_Harverster;
	public List<UIButton> actions_PowerHarvest;
	public List<UIButton> actions_Cannon;
	public UIButton	action_Ammo;
	public UIButton	action_Shoot;
	public List<UIButton> actions_Barrack;
	public List<UIButton> actions_Walker;
	public List<UIButton> actions_MoveWalker;
	public UIButton btn_Cancel;
	public UIButton btn_Add;
	public UIButton btn_Rem;
	public UIButton btn_Max;
	public UIButton btn_Min;
	public UIButton btn_OK;

	/// <summary>
	/// Maps each action to its template buttons. A per-side list holds one button per side, and a
	/// shared button sits in a one-entry list. setAction indexes the list by the side value.
	/// </summary>
	private Dictionary<ActionTypes, List<UIButton>> actions;
	private Dictionary<eSubActions, UIButton> subActions;

	public Camera renderCam;

	private UIButton btn_Action;
	public SpriteText lbl_Price;

	private ActionTypes thisAction;
	private eSubActions thisSubAction;

	//***********************************************************************//
	// Init Methods
	//***********************************************************************//

	void Awake() {
		actions = new Dictionary<ActionTypes, List<UIButton>>();
		actions.Add(ActionTypes.BuildHarvester, actions_Harverster);
		actions.Add(ActionTypes.PowerHarvest, actions_PowerHarvest);
		actions.Add(ActionTypes.BuildCannon, actions_Cannon);
		addSingleToActions(ActionTypes.BuildShells, action_Ammo);
		addSingleToActions(ActionTypes.UseShells, action_Shoot);
		actions.Add(ActionTypes.BuildBarrack, actions_Barrack);
		actions.Add(ActionTypes.BuildSoldiers, actions_Walker);
		// btn_Cancel is filed here and again under eSubActions.Cancel below, so both setters can
		// show the same template.
		addSingleToActions(ActionTypes.Cancel, btn_Cancel);
		actions.Add(ActionTypes.MoveSoldiers, actions_MoveWalker);

		subActions = new Dictionary<eSubActions, UIButton>();
		subActions.Add(eSubActions.Add, btn_Add);
		subActions.Add(eSubActions.Rem, btn_Rem);
		subActions.Add(eSubActions.Max, btn_Max);
		subActions.Add(eSubActions.Min, btn_Min);
		subActions.Add(eSubActions.OK, btn_OK);
		subActions.Add(eSubActions.Cancel, btn_Cancel);
		
		// A fixed render queue makes the price label draw after materials with lower queue values,
		// so it is drawn after the button clones.
		lbl_Price.renderer.material.renderQueue = 4001;
	}

	/// <summary>
	/// Wraps one shared button in a one-entry list so it fits the same table as the per-side lists.
	/// </summary>
	private void addSingleToActions(ActionTypes action, UIButton comm) {
		List<UIButton> temp = new List<UIButton>();
		temp.Add(comm);
		actions.Add(action, temp);
	}

	//***********************************************************************//
	// My Methods
	//***********************************************************************//

	public void setAction(ActionTypes action, eCampaign side, bool isEnabled) {
		// A one-entry list holds a single shared button, so side is replaced by eCampaign.freemen.
		// Its integer value must be 0 for the lookup below to reach that entry.
		if(actions[action].Count == 1){
			side = eCampaign.freemen;
		}

		// DestroyImmediate removes the old clone at once, so only one clone sits under this object
		// when the new one is made in the same frame.
		if(btn_Action) {
			btn_Action.RemoveInputDelegate(new EZInputDelegate(OnBtn_Action_Input));
			DestroyImmediate(btn_Action.gameObject);
		}
		// actions[action] throws if the action was not added in Awake. The template itself is only
		// copied, never changed.
		btn_Action = Instantiate(actions[action][(int)side]) as UIButton;
		// Assigning the parent keeps the clone's world transform. Position, scale and rotation are
		// therefore reset to local defaults so the clone sits exactly on this object.
		btn_Action.transform.parent = gameObject.transform;
		btn_Action.transform.localPosition = Vector3.zero;
		btn_Action.SetInputDelegate(new EZInputDelegate(OnBtn_Action_Input));
		btn_Action.RenderCamera = renderCam;
		btn_Action.gameObject.transform.localScale = Vector3.one;
		btn_Action.gameObject.transform.localRotation = Quaternion.identity;
		// A clone starts with the template's own state. Only the disabled case is applied here,
		// and setButtonEnabled can change it later.
		if(!isEnabled) {
			btn_Action.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
		thisAction = action;
	}

	/// <summary>
	/// Works like setAction, but it reads subActions, has no per-side choice, and wires the handler
	/// that raises OnSubActionTap.
	/// </summary>
	public void setSubAction(eSubActions subAction, bool isEnabled) {
		if(btn_Action) {
			btn_Action.RemoveInputDelegate(new EZInputDelegate(OnBtn_SubAction_Input));
			DestroyImmediate(btn_Action.gameObject);
		}
		btn_Action = Instantiate(subActions[subAction]) as UIButton;
		btn_Action.transform.parent = gameObject.transform;
		btn_Action.transform.localPosition = Vector3.zero;
		btn_Action.SetInputDelegate(new EZInputDelegate(OnBtn_SubAction_Input));
		btn_Action.RenderCamera = renderCam;
		btn_Action.gameObject.transform.localScale = Vector3.one;
		btn_Action.gameObject.transform.localRotation = Quaternion.identity;
		if(!isEnabled) {
			btn_Action.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
		thisSubAction = subAction;
	}
	
	public void setPrice(string price) {
		lbl_Price.Text = price;
	}

	/// <summary>
	/// Does nothing before the first setter call, when no clone exists.
	/// </summary>
	public void setButtonEnabled(bool isEnabled) {
		if(btn_Action) {
			if(isEnabled) {
				btn_Action.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			}
			else {
				btn_Action.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			}
		}
	}

	//***********************************************************************//
	// Callbacks
	//***********************************************************************//

	public void OnBtn_Action_Input(ref POINTER_INFO ptr) {
		// Only a completed tap counts; other pointer events are ignored.
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) {return;}

		if(OnActionTap != null) {
			OnActionTap(thisAction);
		}
	}

	public void OnBtn_SubAction_Input(ref POINTER_INFO ptr) {
		if(ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) {return;}

		if(OnSubActionTap != null) {
			OnSubActionTap(thisSubAction);
		}
	}

	//***********************************************************************//
	// Private Methods
	//***********************************************************************//
}
