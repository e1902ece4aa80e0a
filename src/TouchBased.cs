/*
 * Gathers public references to panels, a picker and several button objects, with no behavior of
 * its own.
 */
using UnityEngine;

public class TouchBased : MonoBehaviour
{
	public ActionModule	actionModule;
	public PlayerPanelsBase	playerPanels;
	public LootPanel	LootPanel;
	public ActionInfo	actionInfo;
	public FloatingNumberPicker		picker;
	public Cancel		cancel;
	public GameObject	buyTaxi;	
	public GameObject	endTurn;	
	public GameObject	pause;	
}
