/*
 * Stacks one panel per player vertically, with the current player's panel on top in its full view
 * and the rest small. A turn change collapses the top panel, removes it from the list, slides the
 * others up one slot, then expands it small at the bottom and appends it. An elimination takes the
 * same path but destroys the panel. The steps are chained through OnAnimFinished and share
 * panelToBackOff, firstToHandle and isElimination, so a second call before one finishes overwrites
 * them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class PlayerPanelsTouch : PlayerPanelsBase
{
    /// <summary>
    /// Slots are 125 units apart going down, and the four slots cap the stack at four players.
    /// </summary>
    Vector3[] panelPositions = new Vector3[]{new Vector3(0, 0, 0), new Vector3(0, -125, 0), new Vector3(0, -250, 0), new Vector3(0, -375, 0),};
    List<GameObject> actualPlayerPanelsOrdered;
    Dictionary<Factions, GameObject> playerPanelPrefabs;

    /// <summary>
    /// Starts true so the first nextTurn is ignored, since initPanels already shows the first
    /// player full.
    /// </summary>
    bool skipNext = true;
    bool movingPanels = false;

    GameObject panelToBackOff;
    float timeSpent;

    int firstToHandle;
    bool isElimination;
    void Awake()
    {
        playerPanelPrefabs = new Dictionary<Factions, GameObject>
        {
            {Factions.Freemen, pFreemen },
            {Factions.Pirates, pPirates },
            {Factions.Cartel, pCartel },
            {Factions.Empire, pEmpire }
        };
        actualPlayerPanelsOrdered = new List<GameObject>();
        AI_working.SetActiveRecursively(false);
    }
    public override void initPanels(List<sPlayerPanelInfo> players)
    {
        GameObject newPlayerPanel;
        PlayerPanelTouch panel;
        int i = 0;
        foreach (sPlayerPanelInfo info in players)
        {
            newPlayerPanel = Instantiate(playerPanelPrefabs[info.Faction]) as GameObject;
            newPlayerPanel.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
            newPlayerPanel.transform.parent = gameObject.transform;
            newPlayerPanel.transform.localPosition = panelPositions[i];
            
            panel = newPlayerPanel.GetComponent<PlayerPanelTouch>();
            panel.Faction = info.Faction;
            panel.lbl_name.Text = info.Name;
            panel.title.Text = info.Title;
            actualPlayerPanelsOrdered.Add(newPlayerPanel);
            if (i == 0)
            {
                panel.playFull(false);
            }
            else
            {
                panel.playSimple(false);
            }
            i++;
        }
   }

    /// <summary>
    /// Runs once the leaving panel's collapse finishes; then the panels below slide up. If nothing
    /// is below, no slide starts, and an eliminated panel is destroyed at once.
    /// </summary>
    void OnPlayerPanelFullBackAnimFinished()
    {
        // Unsubscribed first so later animations on this panel do not call back here.
        panelToBackOff.GetComponent<PlayerPanelTouch>().OnAnimFinished -= OnPlayerPanelFullBackAnimFinished;
        if (firstToHandle < actualPlayerPanelsOrdered.Count)
        {
            movingPanels = true;
            timeSpent = 0;
            StartCoroutine(movePanelsUp());
            
        }
        else if (isElimination)
        {
            Destroy(panelToBackOff);
        }
    }
    void OnPlayerPanelSmallForwardAnimFinished()
    {
        panelToBackOff.GetComponent<PlayerPanelTouch>().OnAnimFinished -= OnPlayerPanelSmallForwardAnimFinished;
        actualPlayerPanelsOrdered[0].GetComponent<PlayerPanelTouch>().small.transform.localPosition+=Vector3.left*100;
        // On a turn change the panel rejoins the end of the list only now, so until then lookups
        // by its faction skip it.
        if (!isElimination)
        {
            actualPlayerPanelsOrdered.Add(panelToBackOff);
        }

    }

    public override void playerEliminated(Factions who)
    {
        isElimination = true;
        int eliminated = -1;

        for(int i = 0; i < actualPlayerPanelsOrdered.Count; i++)
        {
            if (actualPlayerPanelsOrdered[i].GetComponent<PlayerPanelTouch>().Faction == who)
            {
                eliminated = i;
                break;
            }
        }
        if (eliminated < 0)
        {
            return;
        }
        // Removing the top panel already promotes the next one, so the following nextTurn is
        // skipped.
        if (eliminated == 0)
        {
            skipNext = true;
        }

        // Clears the eliminated player's taxi icons before its panel leaves.
        actualPlayerPanelsOrdered[eliminated].GetComponent<PlayerPanelTouch>().setTaxies(0,0,null,null);
        movePanels(eliminated);
    }
    public override void nextTurn()
    {
        if (!skipNext)
        {
            AI_working.SetActiveRecursively(false);
            isElimination = false;
            movePanels(0);
        }else
        {
            skipNext = false;
        }
    }
    public override void setMoney(Factions who, int money)
    {
        PlayerPanelTouch panel;
        for (int i = 0; i < actualPlayerPanelsOrdered.Count; i++)
        {
            panel = actualPlayerPanelsOrdered[i].GetComponent<PlayerPanelTouch>();
            if (panel.Faction == who)
            {
                panel.money_Full.Text = money.ToString();
                panel.money_Small.Text = money.ToString();
                break;
            }
        }
    }

    public override void setAiThinkAnim(bool state)
    {
        AI_working.SetActiveRecursively(state);
    }

    void movePanels(int whoToBack)
    {
        if (whoToBack >= actualPlayerPanelsOrdered.Count)
        {
            return;
        }
        firstToHandle = whoToBack;
        panelToBackOff = actualPlayerPanelsOrdered[whoToBack];
        // The panel is removed before the slide, so indexes from whoToBack onward already name
        // each remaining panel's target slot.
        actualPlayerPanelsOrdered.RemoveAt(whoToBack);
        // Subscribed before playing so that the end of the collapse is not missed.
        panelToBackOff.GetComponent<PlayerPanelTouch>().OnAnimFinished += OnPlayerPanelFullBackAnimFinished;
        // Index 0 is the current player's panel, which collapses its full view; any other panel
        // collapses its small view.
        if (firstToHandle == 0)
        {
            panelToBackOff.GetComponent<PlayerPanelTouch>().playFull(true);
            panelToBackOff.GetComponent<PlayerPanelTouch>().isMyTurn = false;
        }else
        {
            panelToBackOff.GetComponent<PlayerPanelTouch>().playSimple(true);
        }
    }

    IEnumerator movePanelsUp()
    {
        while (movingPanels)
        {
            if (actualPlayerPanelsOrdered != null && firstToHandle < actualPlayerPanelsOrdered.Count)
            {
                Vector3 toCheck = actualPlayerPanelsOrdered[firstToHandle].transform.localPosition;
            
                // Vector3.Lerp clamps its factor at 1, so the first moved panel lands exactly on
                // its slot, and this equality ends the slide.
                if (toCheck.y == panelPositions[firstToHandle].y)
                {
                    movingPanels = false;
                    if (!isElimination)
                    {
                        // With the panel already removed, Count is the free slot after the last
                        // one; three left means slot 3 at y -375.
                        int pos = actualPlayerPanelsOrdered.Count;
                        panelToBackOff.gameObject.transform.localPosition = panelPositions[pos];
                        panelToBackOff.GetComponent<PlayerPanelTouch>().playSimple(false);
                        panelToBackOff.GetComponent<PlayerPanelTouch>().OnAnimFinished += OnPlayerPanelSmallForwardAnimFinished;
                    }else
                    {
                        actualPlayerPanelsOrdered[0].GetComponent<PlayerPanelTouch>().playSimple(true);
                        Destroy(panelToBackOff);
                    }

                    // Runs for a turn change or an eliminated top panel. The new top gets
                    // isMyTurn, a full bar, a black background and its full view.
                    if (firstToHandle == 0)
                    {
                        actualPlayerPanelsOrdered[firstToHandle].GetComponent<PlayerPanelTouch>().isMyTurn = true;
                        actualPlayerPanelsOrdered[firstToHandle].GetComponent<PlayerPanelTouch>().progressVal = 1f;
                        actualPlayerPanelsOrdered[firstToHandle].GetComponent<PlayerPanelTouch>().pS_ProgressBgr.gameObject.renderer.material.color = Color.black;
                        actualPlayerPanelsOrdered[firstToHandle].GetComponent<PlayerPanelTouch>().playFull(false);
                    }
                    // continue rechecks the loop with movingPanels now false, so the coroutine
                    // ends without waiting another frame.
                    continue;
                }
            }

            for (int i = firstToHandle; i < actualPlayerPanelsOrdered.Count; i++)
            {
                // Each remaining panel slides from the slot below to its own; index 1 moves from y
                // -250 to -125.
                actualPlayerPanelsOrdered[i].transform.localPosition = Vector3.Lerp(panelPositions[i + 1], panelPositions[i], timeSpent += Time.deltaTime*2);
            }
            yield return 0;
        }
    }

    public override void setPlayerTaxies(Factions who, int total, int active)
    {
        PlayerPanelTouch panel;
        for (int i = 0; i < actualPlayerPanelsOrdered.Count; i++)
        {
            panel = actualPlayerPanelsOrdered[i].GetComponent<PlayerPanelTouch>();
            if (panel.Faction == who)
            {
                panel.setTaxies(total, active, pActiveTaxi, pInactiveTaxi);
                break;
            }
        }
    }

    public void OnLayoutChanged()
    {
        positionThis();
    }

    void positionThis()
    {
        float horizontalCenter = 0;
        float verticalCenter = 0;
        if (GuiManagerExtra.guiCam != null)
        {
            verticalCenter = GuiManagerExtra.guiCam.orthographicSize;
            horizontalCenter = GuiManagerExtra.guiCam.orthographicSize * ((float)Screen.width / (float)Screen.height);
        }
        // Moves to minus half the view width and to half the view height less 97; size 384 at
        // 1024x768 gives (-512, 287).
        gameObject.transform.localPosition = new Vector3(-horizontalCenter, verticalCenter - 97, gameObject.transform.localPosition.z);
    }
}
