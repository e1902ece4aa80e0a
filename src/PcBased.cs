using UnityEngine;

/// <summary>
/// Holds references to the desktop HUD pieces so other code can reach them from one component.
/// </summary>
public class PcBased : MonoBehaviour
{
    public ActionHudPc hudPc;
	public FloatingNumberPicker picker;
    public PlayerPanelsBase playerPanels;//a panel containing every player's nicknames, moneys, and taxies
    public LootPanel LootPanel;//panel that pops in, hanging out near player's money
    public Cancel cancel;//cancel button
    public GameObject buyTaxi;
    public GameObject endTurn;
	public GameObject pause;
}
