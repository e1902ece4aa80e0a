/*
 * Defines the per-player data handed to a HUD and the base class that both HUD layouts derive
 * from. The base holds the faction panel prefabs, the AI thinking indicator and the two taxi icon
 * prefabs. Its virtual methods do nothing, so a layout overrides only what it supports.
 */
using System.Collections.Generic;
using UnityEngine;

public struct sPlayerPanelInfo
{
    Factions faction;
    string name;
    string title;

    public Factions Faction
    {
        get
        {
            return faction;
        }
    }
    public string Name
    {
        get
        {
            return name;
        }
    }
    public string Title
    {
        get
        {
            return title;
        }
    }
    /// <summary>
    /// The fields can only be set here and are read back only through the getters.
    /// </summary>
    public sPlayerPanelInfo(Factions faction, string name, string title)
    {
        this.faction = faction;
        this.name = name;
        this.title = title;
    }
}
public class PlayerPanelsBase : MonoBehaviour
{
    public GameObject pFreemen;
    public GameObject pPirates;
    public GameObject pCartel;
    public GameObject pEmpire;

    public GameObject AI_working;
    public GameObject pActiveTaxi;
    public GameObject pInactiveTaxi;

    public virtual void initPanels(List<sPlayerPanelInfo> players)
    {
        //empty
    }

    public virtual void playerEliminated(Factions who)
    {
        //empty
    }
    public virtual void nextTurn()
    {
        //empty
    }
    public virtual void setMoney(Factions who, int money)
    {
        
    }
    public virtual void setAiThinkAnim(bool state)
    {
        
    }
    public virtual void setPlayerTaxies(Factions who, int total, int active)
    {
        
    }
}
