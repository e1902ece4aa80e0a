/*
 * Builds and drives a row of eight command buttons for the PC HUD. setSide instantiates one button
 * per slot from per-faction prefab lists, wires each button to its input handler and records it in
 * dActiveCommandSet, so setAction can then enable or disable it by action. On pointer release, a
 * handler moves the shared selection border onto its slot, shows a localized tooltip and reports
 * the action through OnActionSelected. In most handlers, tapping the already selected command
 * reports Cancel instead. Deselect clears the border, price and text and resets selectedAction,
 * and setAction has no effect until setSide has run.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class ActionHudPc : MonoBehaviour
{
	/// <summary>
	/// One prefab per faction, indexed by (int)faction in setSide, so each of these lists needs an
	/// entry for every faction value passed in.
	/// </summary>
	public List<GameObject> lComm_BuildHarvester;
	public List<GameObject> lComm_SelfDestruct;
	public List<GameObject> lComm_BuildBarrack;
	public List<GameObject> lComm_BuyWalker;
	public List<GameObject> lComm_BuyTaxi;
	public List<GameObject> lComm_BuildCannon;
	/// <summary>
	/// The buy-ammo and fire-ammo buttons ignore faction and use one shared prefab each.
	/// </summary>
	public GameObject comm_BuyAmmo;
	public GameObject comm_FireAmmo;

	
	
	/// <summary>
	/// Tooltip line for the selected command; setPrice prepends to it and Deselect empties it.
	/// </summary>
	public SpriteText lbl_SelectedCommand;
	public SpriteText lbl_Price;
	public PackedSprite pS_Money;
	/// <summary>
	/// Selection frame that the input handlers reparent onto the chosen slot and hideBorder parks
	/// far below.
	/// </summary>
	public PackedSprite pS_Border;
	
	/// <summary>
	/// Slot anchors in fixed order: 0 harvester, 1 self destruct, 2 cannon, 3 buy ammo, 4 fire
	/// ammo, 5 barrack, 6 walker, 7 carrier. setSide and the handlers both index it by these
	/// numbers, so it needs at least eight entries.
	/// </summary>
	public List<GameObject> lSlots;
	/// <summary>
	/// Root that setVisibility moves to show or hide the whole HUD.
	/// </summary>
	public GameObject parent;
	
	/// <summary>
	/// EnumEnd stands for no selection, and only Deselect puts it back.
	/// </summary>
	ActionTypes selectedAction = ActionTypes.EnumEnd;
	
	public delegate void dOnActionSelected(ActionTypes action);
	/// <summary>
	/// Receives the chosen action, or Cancel when the selected button is tapped again.
	/// </summary>
	public dOnActionSelected OnActionSelected;
	
	/// <summary>
	/// Null until the first setSide call, so that first call always builds the buttons.
	/// </summary>
	Factions? currentFaction;
	
	/// <summary>
	/// Buttons of the current faction keyed by action; it stays empty until setSide runs, so
	/// setAction does nothing before then.
	/// </summary>
	Dictionary<ActionTypes, UIButton> dActiveCommandSet;
	
	#region Awake and setup
	
	private void Awake()
	{
		// Hides the price text and money icon at start.
		setPrice(0);

		dActiveCommandSet = new Dictionary<ActionTypes, UIButton>();
	}
	
	
	
	/// <summary>
	/// Rebuilds the command buttons for a faction; calling it again with the same faction returns
	/// at once and keeps the existing buttons.
	/// </summary>
	public void setSide(Factions faction)
	{
		if (currentFaction.HasValue && faction == currentFaction.Value) return;
		
		currentFaction = faction;
		foreach (UIButton uibtn in dActiveCommandSet.Values)
		{
			// Unity destroys these objects at the end of the frame, but they leave the dictionary
			// right away, so the Add calls below never meet a duplicate key.
			Destroy(uibtn.gameObject);
		}
		
		dActiveCommandSet.Clear();
		
		
		// build harvester
		GameObject tmp = Instantiate(lComm_BuildHarvester[(int)faction]) as GameObject;
		// Parenting to the slot and zeroing the local position puts the button exactly on the slot
		// anchor.
		tmp.transform.parent = lSlots[0].transform;
		tmp.transform.localPosition = Vector3.zero;
		// PC HUD mode shrinks each button to 96% of its slot, and other modes keep full size.
		if (GfxSettings.HudMode == eHudMode.pc)
			tmp.transform.localScale = new Vector3(0.96f, 0.96f, 1);
		else
			tmp.transform.localScale = new Vector3(1.0f, 1.0f, 1);
		UIButton btn = tmp.GetComponent<UIButton>();
		// The delegate receives every pointer event, and the handler itself filters for release.
		btn.SetInputDelegate(OnBuildHarvester_Input);
		dActiveCommandSet.Add(ActionTypes.BuildHarvester, btn);
		
		// self destruct
		tmp = Instantiate(lComm_SelfDestruct[(int)faction]) as GameObject;
		tmp.transform.parent = lSlots[1].transform;
		tmp.transform.localPosition = Vector3.zero;
		if (GfxSettings.HudMode == eHudMode.pc)
			tmp.transform.localScale = new Vector3(0.96f, 0.96f, 1);
		else
			tmp.transform.localScale = new Vector3(1.0f, 1.0f, 1);
		btn = tmp.GetComponent<UIButton>();
		// Slot 1 holds the self destruct prefab, but it is keyed and handled as PowerHarvest.
		btn.SetInputDelegate(OnPowerHarvest_Input);
		dActiveCommandSet.Add(ActionTypes.PowerHarvest, btn);
		
		
		// build cannon
		tmp = Instantiate(lComm_BuildCannon[(int)faction]) as GameObject;
		tmp.transform.parent = lSlots[2].transform;
		tmp.transform.localPosition = Vector3.zero;
		if (GfxSettings.HudMode == eHudMode.pc)
			tmp.transform.localScale = new Vector3(0.96f, 0.96f, 1);
		else
			tmp.transform.localScale = new Vector3(1.0f, 1.0f, 1);
		btn = tmp.GetComponent<UIButton>();
		btn.SetInputDelegate(OnBuildCannon_Input);
		dActiveCommandSet.Add(ActionTypes.BuildCannon, btn);
		
		// build shells
		tmp = Instantiate(comm_BuyAmmo) as GameObject; 
		// The ammo buttons come from the single shared prefabs, whatever the faction.
		tmp.transform.parent = lSlots[3].transform;
		tmp.transform.localPosition = Vector3.zero;
		if (GfxSettings.HudMode == eHudMode.pc)
			tmp.transform.localScale = new Vector3(0.96f, 0.96f, 1);
		else
			tmp.transform.localScale = new Vector3(1.0f, 1.0f, 1);
		btn = tmp.GetComponent<UIButton>();
		btn.SetInputDelegate(OnBuildShells_Input);
		dActiveCommandSet.Add(ActionTypes.BuildShells, btn);
		
		// shoot shells
		tmp = Instantiate(comm_FireAmmo) as GameObject;
		tmp.transform.parent = lSlots[4].transform;
		tmp.transform.localPosition = Vector3.zero;
		if (GfxSettings.HudMode == eHudMode.pc)
			tmp.transform.localScale = new Vector3(0.96f, 0.96f, 1);
		else
			tmp.transform.localScale = new Vector3(1.0f, 1.0f, 1);
		btn = tmp.GetComponent<UIButton>();
		btn.SetInputDelegate(OnUseShells_Input);
		dActiveCommandSet.Add(ActionTypes.UseShells, btn);
		
		//build barracks
		tmp = Instantiate(lComm_BuildBarrack[(int)faction]) as GameObject;
		tmp.transform.parent = lSlots[5].transform;
		tmp.transform.localPosition = Vector3.zero;
		if (GfxSettings.HudMode == eHudMode.pc)
			tmp.transform.localScale = new Vector3(0.96f, 0.96f, 1);
		else
			tmp.transform.localScale = new Vector3(1.0f, 1.0f, 1);
		btn = tmp.GetComponent<UIButton>();
		btn.SetInputDelegate(OnBuildBarrack_Input);
		dActiveCommandSet.Add(ActionTypes.BuildBarrack, btn);
		
		//build soldier
		tmp = Instantiate(lComm_BuyWalker[(int)faction]) as GameObject;
		tmp.transform.parent = lSlots[6].transform;
		tmp.transform.localPosition = Vector3.zero;
		if (GfxSettings.HudMode == eHudMode.pc)
			tmp.transform.localScale = new Vector3(0.96f, 0.96f, 1);
		else
			tmp.transform.localScale = new Vector3(1.0f, 1.0f, 1);
		btn = tmp.GetComponent<UIButton>();
		btn.SetInputDelegate(OnBuildSoldiers_Input);
		dActiveCommandSet.Add(ActionTypes.BuildSoldiers, btn);
		
		// build carrier
		tmp = Instantiate(lComm_BuyTaxi[(int)faction]) as GameObject;
		tmp.transform.parent = lSlots[7].transform;
		tmp.transform.localPosition = Vector3.zero;
		if (GfxSettings.HudMode == eHudMode.pc)
			tmp.transform.localScale = new Vector3(0.96f, 0.96f, 1);
		else
			tmp.transform.localScale = new Vector3(1.0f, 1.0f, 1);
		btn = tmp.GetComponent<UIButton>();
		btn.SetInputDelegate(OnBuildTaxies_Input);
		dActiveCommandSet.Add(ActionTypes.BuildTaxies, btn);
	}
	#endregion
	
	public void setAction(ActionTypes action, bool isEnabled)
	{
		UIButton btn;
		if (dActiveCommandSet.TryGetValue(action, out btn))
		{
			// Actions without a button in the current set are ignored.
			btn.SetControlState(isEnabled ? UIButton.CONTROL_STATE.NORMAL : UIButton.CONTROL_STATE.DISABLED);
		}
	}
	
	#region Utilities
	
	public void setCommandText(string s)
	{
		// s is a localization key such as "Label_TooltipBuildCannon", not display text.
		lbl_SelectedCommand.Text = Localizer.Localize(s);
	}
	

	public void setPrice(int price)
	{
		// A zero or negative price hides both the amount and the money icon.
		if (price <= 0)
		{
			lbl_Price.Text = string.Empty;
			pS_Money.gameObject.renderer.enabled = false;
		}
		else
		{
			lbl_Price.Text = price.ToString();
			pS_Money.gameObject.renderer.enabled = true;
			// A positive price prefixes the current tooltip with the string form of Color.yellow,
			// so setCommandText has to come first; a later setCommandText replaces the prefix.
			lbl_SelectedCommand.Text = Color.yellow.ToString() + lbl_SelectedCommand.Text;
		}
	}
	
	
	public void hideBorder()
	{
		// Moves the border 5000 units down in its parent's space rather than disabling it.
		pS_Border.transform.localPosition = Vector3.up * -5000;
	}
	
	public void setVisibility(bool isVisible)
	{
		// Showing snaps the root back to the origin, while hiding shifts it 10000 units down from
		// wherever it is.
		parent.transform.localPosition = isVisible ? Vector3.zero : parent.transform.localPosition + Vector3.up * -10000;
	}
	
	#endregion
	
	/// <summary>
	/// Resets the panel to no selection: the border is hidden, the price and tooltip are cleared
	/// and selectedAction goes back to EnumEnd.
	/// </summary>
	public void Deselect()
	{
		hideBorder();
		setPrice(0);
		lbl_SelectedCommand.Text = string.Empty;
		selectedAction = ActionTypes.EnumEnd;
	}
	
#region Callbacks
	
	/// <summary>
	/// Harvester slot handler; the other handlers follow the same pattern with their own slot,
	/// tooltip key and action.
	/// </summary>
	public void OnBuildHarvester_Input(ref POINTER_INFO ptr)
	{
		// Acts only on release, so a single tap selects once.
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.RELEASE)
		{
			return;
		}
		
		// When a different command or none is selected, this one becomes selected.
		if (selectedAction != ActionTypes.BuildHarvester)
		{
			selectedAction = ActionTypes.BuildHarvester;
			pS_Border.transform.parent = lSlots[0].transform;
			// Vector3.zero minus Vector3.back * 0.01 is (0, 0, 0.01), so the border sits 0.01
			// along the slot's local z.
			pS_Border.transform.localPosition = Vector3.zero - Vector3.back * 0.01f;
			
			setCommandText("Label_TooltipBuildHarvester");
			if (OnActionSelected != null)
			{
				OnActionSelected(ActionTypes.BuildHarvester);
			}
		}
		else
		{
			// A repeat tap only asks listeners to cancel; this method leaves selectedAction and
			// the border as they are.
			if (OnActionSelected != null)
			{
				OnActionSelected(ActionTypes.Cancel);
			}
		}
	}
	
	public void OnPowerHarvest_Input(ref POINTER_INFO ptr)
	{
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.RELEASE)
		{
			return;
		}
		
		if (selectedAction != ActionTypes.PowerHarvest)
		{
			selectedAction = ActionTypes.PowerHarvest;
			pS_Border.transform.parent = lSlots[1].transform;
			pS_Border.transform.localPosition = Vector3.zero - Vector3.back * 0.01f;
			
			// This is the tooltip key for the self destruct button, which this handler reports as
			// PowerHarvest.
			setCommandText("Label_TooltipSelfDestruct");
			if (OnActionSelected != null)
			{
				OnActionSelected(ActionTypes.PowerHarvest);
			}
		}
		else
		{
			if (OnActionSelected != null)
			{
				OnActionSelected(ActionTypes.Cancel);
			}
		}
	}
	
	public void OnBuildCannon_Input(ref POINTER_INFO ptr)
	{
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.RELEASE)
		{
			return;
		}
		
		if (selectedAction != ActionTypes.BuildCannon)
		{
			selectedAction = ActionTypes.BuildCannon;
			pS_Border.transform.parent = lSlots[2].transform;
			pS_Border.transform.localPosition = Vector3.zero - Vector3.back * 0.01f;
			
			setCommandText("Label_TooltipBuildCannon");
			if (OnActionSelected != null)
			{
				OnActionSelected(ActionTypes.BuildCannon);
			}
		}
		else
		{
			if (OnActionSelected != null)
			{
				OnActionSelected(ActionTypes.Cancel);
			}
		}
	}
	
	public void OnBuildShells_Input(ref POINTER_INFO ptr)
	{
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.RELEASE)
		{
			return;
		}
		
		if (selectedAction != ActionTypes.BuildShells)
		{
			selectedAction = ActionTypes.BuildShells;
			pS_Border.transform.parent = lSlots[3].transform;
			pS_Border.transform.localPosition = Vector3.zero - Vector3.back * 0.01f;
			
			setCommandText("Label_TooltipBuildAmmo");
			if (OnActionSelected != null)
			{
				OnActionSelected(ActionTypes.BuildShells);
			}	
		}
		else
		{
			if (OnActionSelected != null)
			{
				OnActionSelected(ActionTypes.Cancel);
			}
		}
	}
	
	public void OnUseShells_Input(ref POINTER_INFO ptr)
	{
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.RELEASE)
		{
			return;
		}
		
		if (selectedAction != ActionTypes.UseShells)
		{
			selectedAction = ActionTypes.UseShells;
			pS_Border.transform.parent = lSlots[4].transform;
			pS_Border.transform.localPosition = Vector3.zero - Vector3.back * 0.01f;
			
			setCommandText("Label_TooltipFireCannon");
			if (OnActionSelected != null)
			{
				OnActionSelected(ActionTypes.UseShells);
			}	
		}
		else
		{
			if (OnActionSelected != null)
			{
				OnActionSelected(ActionTypes.Cancel);
			}
		}
	}
	
	public void OnBuildBarrack_Input(ref POINTER_INFO ptr)
	{
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.RELEASE)
		{
			return;
		}
		
		if (selectedAction != ActionTypes.BuildBarrack)
		{
			selectedAction = ActionTypes.BuildBarrack;
			pS_Border.transform.parent = lSlots[5].transform;
			pS_Border.transform.localPosition = Vector3.zero - Vector3.back * 0.01f;
			
			setCommandText("Label_TooltipBuildArmory");
			if (OnActionSelected != null)
			{
				OnActionSelected(ActionTypes.BuildBarrack);
			}	
		}
		else
		{
			if (OnActionSelected != null)
			{
				OnActionSelected(ActionTypes.Cancel);
			}
		}
	}
	
	public void OnBuildSoldiers_Input(ref POINTER_INFO ptr)
	{
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.RELEASE)
		{
			return;
		}
		
		if (selectedAction != ActionTypes.BuildSoldiers)
		{
			selectedAction = ActionTypes.BuildSoldiers;
			pS_Border.transform.parent = lSlots[6].transform;
			pS_Border.transform.localPosition = Vector3.zero - Vector3.back * 0.01f;
			
			setCommandText("Label_TooltipBuildWalker");
			if (OnActionSelected != null)
			{
				OnActionSelected(ActionTypes.BuildSoldiers);
			}	
		}
		else
		{
			if (OnActionSelected != null)
			{
				OnActionSelected(ActionTypes.Cancel);
			}
		}
	}
	
	public void OnBuildTaxies_Input(ref POINTER_INFO ptr)
	{
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.RELEASE)
		{
			return;
		}
		
		// There is no branch here for a repeat tap, so tapping the already selected carrier button
		// does nothing.
		if (selectedAction != ActionTypes.BuildTaxies)
		{
			selectedAction = ActionTypes.BuildTaxies;
			pS_Border.transform.parent = lSlots[7].transform;
			pS_Border.transform.localPosition = Vector3.zero - Vector3.back * 0.01f;
			
			setCommandText("Label_TooltipBuildCarrier");
			if (OnActionSelected != null)
			{
				OnActionSelected(ActionTypes.BuildTaxies);
			}
		}
		
	}

#endregion
}
