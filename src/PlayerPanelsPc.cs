/*
 * Lays out one panel per player in a horizontal row and keeps it in step with the game. A shared
 * background is reparented under the current player's panel, the AI indicator follows it, and the
 * loot panel is moved to that player's loot slot. A panel's list index is its slot index, so
 * eliminations compact the row and every lookup by faction walks the list. Awake must run before
 * initPanels, which needs the prefab map and the chosen slot positions.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerPanelsPc : PlayerPanelsBase
{
    public GameObject PanelBgr;
    public GameObject lootPc;

    /// <summary>
    /// Slots are 284 units apart on pc and 238 on mobile, and the four slots cap the row at four
    /// players.
    /// </summary>
    Vector3[] pcPanelPositions = new Vector3[]{new Vector3(4, 4, 0), new Vector3(288, 4, 0), 
                                 				new Vector3(572, 4, 0), new Vector3(856, 4, 0)};
    Vector3[] mobilePanelPositions = new Vector3[]{new Vector3(2, 2, 0), new Vector3(240, 2, 0), 
													new Vector3(478, 2, 0), new Vector3(716, 2, 0)};
    /// <summary>
    /// Only z differs: the current player's progress background sits at +0.01 and the others' at
    /// -0.01.
    /// </summary>
    Vector3 prgoressBgrHidePos = new Vector3(0,0,.01f);
    Vector3 prgoressBgrShowPos = new Vector3(0,0,-.01f);
	Vector3[] panelPositions;
    List<GameObject> lPlayerPanels;
    Dictionary<Factions, GameObject> playerPanelPrefabs;

    void Awake()
    {
        playerPanelPrefabs = new Dictionary<Factions, GameObject>
        {
            {Factions.Freemen, pFreemen },
            {Factions.Pirates, pPirates },
            {Factions.Cartel, pCartel },
            {Factions.Empire, pEmpire }
        };

        lPlayerPanels = new List<GameObject>();

        AI_working.SetActiveRecursively(false);

        // These delegates are assigned, not added, so any handler set earlier on LootPanel is
        // replaced.
        LootPanel.OnAnimDone = hideLoot;
        LootPanel.OnShowLootPanel = positionLootPanel;
        // Equals the nextTurn formula for slot 0.
        AI_working.transform.localPosition = new Vector3(135, 140, -2);
		if (GfxSettings.HudMode == eHudMode.pc)
		{
			panelPositions= pcPanelPositions;
		}else
		{
			panelPositions = mobilePanelPositions;
		}
    }

    public override void initPanels(List<sPlayerPanelInfo> players)
    {
        GameObject newPlayerPanel;
        PlayerPanelPc panel;
        int i = 0;
        foreach (sPlayerPanelInfo info in players)
        {
            // Throws for a faction outside the four mapped ones. The list order sets each panel's
            // slot.
            newPlayerPanel = Instantiate(playerPanelPrefabs[info.Faction]) as GameObject;
            newPlayerPanel.transform.parent = gameObject.transform;
            newPlayerPanel.transform.localPosition = panelPositions[i];
            
            if (GfxSettings.HudMode == eHudMode.mobile)
            {
                newPlayerPanel.transform.localScale = new Vector3(.84f, .84f, .84f);
                PanelBgr.transform.localScale = new Vector3(1,1,1);
            }
            panel = newPlayerPanel.GetComponent<PlayerPanelPc>();
            panel.Faction = info.Faction;
            panel.lbl_name.Text = info.Name;
            panel.lbl_title.Text = info.Title;
            lPlayerPanels.Add(newPlayerPanel);
            
            // The first player starts with the background and with isMyTurn set, so that panel's
            // bar begins tracking the timer.
            if (i == 0)
            {
                PanelBgr.transform.parent = lPlayerPanels[i].transform;
                PanelBgr.transform.localPosition = new Vector3(140, 60, 5);
                panel.pS_ProgressBgr.transform.localPosition = prgoressBgrHidePos;
                panel.isMyTurn = true;
            }else
            {
                panel.pS_ProgressBgr.transform.localPosition = prgoressBgrShowPos;
            }
            i++;
        }
   }

    public override void playerEliminated(Factions who)
    {
        int eliminated = factionToPlayerListId(who);
        if (eliminated < 0)
        {
            return;
        }
        Destroy(lPlayerPanels[eliminated]);
        lPlayerPanels.RemoveAt(eliminated);
        // PanelBgr is moved out before the panel's deferred destroy, since as a child it would be
        // destroyed too. It is parked far off screen until nextTurn reclaims it.
        if (who == PlayerInfos.GetCurrentPlayer().Faction)
        {
            PanelBgr.transform.parent = gameObject.transform;
            PanelBgr.transform.localPosition = new Vector3(-10000,0,0);
        }
        // Example: eliminating slot 1 of four on pc moves the old slots 2 and 3 to x 288 and 572.
        for (int i = 0; i < lPlayerPanels.Count; i++)
        {
            lPlayerPanels[i].transform.localPosition = panelPositions[i];
        }


    }
    /// <summary>
    /// Highlights the next alive player and moves the AI indicator above it: slot i gives x = 135 +
    /// slot i's offset from slot 0. The indicator is hidden until setAiThinkAnim turns it on.
    /// </summary>
    public override void nextTurn()
    {
        PlayerPanelPc panel;
        for (int i = 0; i < lPlayerPanels.Count; i++)
        {
            panel = lPlayerPanels[i].GetComponent<PlayerPanelPc>();
            if (panel.Faction == PlayerInfos.GetNextAlivePlayer().Faction)
            {
                panel.pS_ProgressBgr.transform.localPosition = prgoressBgrHidePos;
                PanelBgr.transform.parent = lPlayerPanels[i].transform;
                PanelBgr.transform.localPosition = new Vector3(140, 60, 5);
                // In pc mode, slot 2 gives 135 + 572 - 4 = 703.
                AI_working.transform.localPosition = new Vector3(135 + panelPositions[i].x - panelPositions[0].x, 140, -2);
                panel.isMyTurn = true;
            }else
            {
                panel.pS_ProgressBgr.transform.localPosition = prgoressBgrShowPos;
                panel.isMyTurn = false;
            }
            // Every panel is reset to black so a low-time flash does not carry into the next turn.
            panel.pS_ProgressBgr.gameObject.renderer.material.color = Color.black;
        }
        AI_working.SetActiveRecursively(false);
    }
    public override void setMoney(Factions who, int money)
    {
        PlayerPanelPc panel;
        for (int i = 0; i < lPlayerPanels.Count; i++)
        {
            panel = lPlayerPanels[i].GetComponent<PlayerPanelPc>();
            if (panel.Faction == who)
            {
                // Only the first panel of that faction is updated, and an unknown faction changes
                // nothing.
                panel.lbl_money.Text = money.ToString();
                break;
            }
        }
    }
    public override void setAiThinkAnim(bool state)
    {
        AI_working.SetActiveRecursively(state);
    }
    public override void setPlayerTaxies(Factions who, int total, int active)
    {
        PlayerPanelPc panel;
        for (int i = 0; i < lPlayerPanels.Count; i++)
        {
            panel = lPlayerPanels[i].GetComponent<PlayerPanelPc>();
            if (panel.Faction == who)
            {
                panel.setTaxies(total, active, pActiveTaxi, pInactiveTaxi);
                break;
            }
        }
    }

    /// <summary>
    /// Returns -1 when no panel has that faction, and callers treat that as a no-op.
    /// </summary>
    int factionToPlayerListId(Factions who)
    {
        int toReturn = -1;
        for (int i = 0; i < lPlayerPanels.Count; i++)
        {
            if (lPlayerPanels[i].GetComponent<PlayerPanelPc>().Faction == who)
            {
                toReturn = i;
                break;
            }
        }
        return toReturn;
    }

    void hideLoot()
    {
        // The loot panel is parked far below in world space rather than deactivated.
        lootPc.transform.position = new Vector3(0,-5000,0);
    }

    void positionLootPanel()
    {
        int id = factionToPlayerListId(PlayerInfos.GetCurrentPlayer().Faction);
        if (id < 0)
        {
            return;
        }
        // Copies the world position, so the loot panel lands on the slot whatever its own parent
        // is.
        lootPc.transform.position = lPlayerPanels[id].GetComponent<PlayerPanelPc>().lootSlot.transform.position;
    }
    public void OnLayoutChanged()
    {
        positionThis();
    }

    void positionThis()
    {
        // orthographicSize is half the view height, and times the aspect it gives half the width;
        // size 384 at 1024x768 yields (-512, -384). Without a GUI camera the row goes to 0, 0.
        float horizontalCenter = 0;
        float verticalCenter = 0;
        if (GuiManagerExtra.guiCam != null)
        {
            verticalCenter = GuiManagerExtra.guiCam.orthographicSize;
            horizontalCenter = GuiManagerExtra.guiCam.orthographicSize * ((float)Screen.width / (float)Screen.height);
        }
        gameObject.transform.localPosition = new Vector3(-horizontalCenter, -verticalCenter, gameObject.transform.localPosition.z);
    }
}
