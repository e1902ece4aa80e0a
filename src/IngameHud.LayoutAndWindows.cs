/*
 * Builds one of three HUD layouts at startup, keeps references to its parts, spawns campaign,
 * result and multiplayer-results windows, and pins corner widgets to the screen edges. Awake picks
 * a prefab from GfxSettings.HudMode, parents it under this object and copies that layout's
 * sub-controls into private fields. The properties, SetSide and positionThis then read those
 * fields, with null checks for controls that a layout does not supply. The window methods
 * instantiate prefabs under CamapaignWindowsNode or under this object and hand the new instance
 * back to the caller.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public partial class IngameHud : MonoBehaviour
{
    /// <summary>
    /// Indexed by the integer value of eCampaign, with no bounds check in showCampaignWindow or
    /// showCampaignResultsWindow, so it needs an entry for every side those are called with.
    /// </summary>
    public List<GameObject> campaignWindows;
    /// <summary>
    /// Also indexed by eCampaign; showCampaignResultsTriumphantWindow falls back to entry 0 when
    /// the side is past the end, while showCampaignEndWindow does no check.
    /// </summary>
    public List<GameObject> campaignEndWindows;
    public GameObject victoryScreen;
    public GameObject eliminatedScreen;
    public GameObject pCampaignMatchResults;
    public IconModule iconPanels;
    public TileInfosModule labelModule;

    //PREFABS
    public GameObject pTouchBased;
    public GameObject pPcBased;
    public GameObject pMobileBased;

    //SCRIPTS
    private TouchBased touchHud;
    private PcBased pcHud;
    private ActionModule actionModule;
    /// <summary>
    /// Overwritten by whichever setHudMode method runs; positionThis reads it so that only the
    /// touch layout gets its loot panel repositioned.
    /// </summary>
    public eHudMode mode = eHudMode.pc;
    private PlayerPanelsBase playerPanels;
    private LootPanel lootPanel;
    private ActionHudPc actionPc;
    private ActionInfo actionInfo;
    //TOGGLES
    private FloatingNumberPicker picker;
    private Cancel cancel;
    private TaxiCannonTileMenu buyTaxi;
    private GameObject endTurn;
    private GameObject pause;
    /// <summary>
    /// Parent for every campaign window; the mobile layout scales it by 1.5, so the windows under
    /// it grow with it.
    /// </summary>
    public GameObject CamapaignWindowsNode;
    /// <summary>
    /// Holds only the most recent campaign window, because each call to sCW or sCRW overwrites it.
    /// </summary>
    private GameObject campaignWindow;
    private GameObject resultScreen;
    private GameObject campaignMatchResults;

    public ActionModule ActionModule
    {
        get
        {
            return actionModule;
        }
    }

    public PlayerPanelsBase PlayerPanels
    {
        get
        {
            return this.playerPanels;
        }
    }

    public LootPanel LootPanel
    {
        get
        {
            return lootPanel;
        }
    }

    public ActionHudPc ActionPc
    {
        get
        {
            return actionPc;
        }
    }

    public ActionInfo ActionInfo
    {
        get
        {
            return actionInfo;
        }
    }

    public FloatingNumberPicker Picker
    {
        get { return this.picker; }
    }

    public Cancel Cancel
    {
        get
        {
            return this.cancel;
        }
    }

    public TaxiCannonTileMenu BuyTaxi
    {
        get
        {
            return buyTaxi;
        }
    }

    public GameObject EndTurn
    {
        get
        {
            return this.endTurn;
        }
    }

    public GameObject Pause
    {
        get
        {
            return this.pause;
        }
    }

    public void Awake()
    {
        // Clears every visibility flag before a layout is built; IngameMenu ignores Escape and
        // pause taps while the mask is 0, so nothing can open the menu until something sets a flag
        // again.
        VisibilityManager.Instance.VisibilityMask = 0;
        // Any mode other than touch or pc takes the mobile branch.
        if (GfxSettings.HudMode == eHudMode.touch)
        {
            this.setHudModeToTouchBased();
        }
        else if (GfxSettings.HudMode == eHudMode.pc)
        {
            this.setHudModeToPCBased();
        }
        else
        {
            this.setHudModeToMobileBased();
        }
    }

    public void setHudModeToTouchBased()
    {
        this.mode = eHudMode.touch;
        GameObject touchBased = Instantiate(pTouchBased) as GameObject;
        // Assigning the parent keeps the world position, so localPosition is zeroed afterwards to
        // place the layout at this object's origin.
        touchBased.transform.parent = gameObject.transform;
        touchBased.transform.localPosition = Vector3.zero;
        this.touchHud = touchBased.GetComponent<TouchBased>();
        // Only the touch layout supplies actionModule and actionInfo, and it leaves actionPc null,
        // so SetSide does nothing in this mode.
        this.actionModule = this.touchHud.actionModule;
        playerPanels = touchHud.playerPanels;
        lootPanel = touchHud.LootPanel;
        buyTaxi = touchHud.buyTaxi.GetComponent<TaxiCannonTileMenu>();
        endTurn = touchHud.endTurn;
        pause = touchHud.pause;
        actionInfo = touchHud.actionInfo;
        picker = touchHud.picker;
        cancel = touchHud.cancel;
        // Activates the main camera and all its children; the pc and mobile paths skip this step.
        Camera.mainCamera.gameObject.SetActiveRecursively(true);
    }

    public void setHudModeToPCBased()
    {
        this.mode = eHudMode.pc;
        GameObject pcBased = Instantiate(pPcBased) as GameObject;
        pcBased.transform.parent = gameObject.transform;
        pcBased.transform.localPosition = Vector3.zero;
        this.pcHud = pcBased.GetComponent<PcBased>();
        playerPanels = pcHud.playerPanels;
        // The cast requires the layout's player panels to be a PlayerPanelsPc; any other type
        // throws an InvalidCastException here.
        lootPanel = ((PlayerPanelsPc)playerPanels).lootPc.GetComponent<LootPanel>();
        buyTaxi = pcHud.buyTaxi.GetComponent<TaxiCannonTileMenu>();
        endTurn = pcHud.endTurn;
        pause = pcHud.pause;
        picker = pcHud.picker;
        cancel = pcHud.cancel;
        actionPc = pcHud.hudPc;
    }

    public void setHudModeToMobileBased()
    {
        this.mode = eHudMode.mobile;
        var prefab = Instantiate(pMobileBased) as GameObject;
        prefab.transform.parent = gameObject.transform;
        prefab.transform.localPosition = Vector3.zero;
        // The mobile prefab carries the same PcBased component, so the rest of this method mirrors
        // the pc path field for field.
        pcHud = prefab.GetComponent<PcBased>();
        playerPanels = pcHud.playerPanels;
        lootPanel = ((PlayerPanelsPc)playerPanels).lootPc.GetComponent<LootPanel>();
        buyTaxi = pcHud.buyTaxi.GetComponent<TaxiCannonTileMenu>();
        endTurn = pcHud.endTurn;
        pause = pcHud.pause;
        picker = pcHud.picker;
        cancel = pcHud.cancel;
        actionPc = pcHud.hudPc;

        // Enlarges every campaign window parented under the node; sCW and sCRW reset each window's
        // local scale to one so that this 1.5 scale applies to them.
        CamapaignWindowsNode.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
    }

    public void SetSide(Factions faction)
    {
        if (actionPc != null)
        {
            actionPc.setSide(faction);
        }
    }

    public GameObject showCampaignWindow(eCampaign side, string missionName, string desc)
    {
        // A side whose integer value is not below campaignWindows.Count throws
        // ArgumentOutOfRangeException.
        return sCW(campaignWindows[(int)side], missionName, desc);
    }

    public GameObject showCampaignEndWindow(eCampaign side, string missionName, string desc)
    {
        return sCW(campaignEndWindows[(int)side], missionName, desc);
    }

    private GameObject sCW(GameObject cwin, string missionName, string desc)
    {
        campaignWindow = Instantiate(cwin) as GameObject;
        campaignWindow.transform.parent = CamapaignWindowsNode.transform;
        // Parenting keeps the world scale, so under the 1.5-scaled mobile node a window of world
        // scale 1 would get a local scale of about 0.67; resetting it to one lets the node's scale
        // show through.
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
            campaignWindow.transform.localScale = Vector3.one;
        }
        var triumphal_script = campaignWindow.GetComponent<CampaignWindow>();
        triumphal_script.setMissionName(missionName);
        triumphal_script.setDesc(desc);
        return campaignWindow;
    }

    public GameObject showCampaignResultsWindow(eCampaign side, string missionName, string desc)
    {
        // Goes through the same campaignWindows list and sCW as showCampaignWindow, so it returns
        // the same kind of window.
        return sCW(campaignWindows[(int)side], missionName, desc);
    }

    public GameObject showCampaignResultsTriumphantWindow(eCampaign side, string beforeA, string nowA, string cCpA)
    {
        // Example: with two end windows, a side of value 2 logs the error and then builds its
        // window from entry 0.
        if ((int)side >= campaignEndWindows.Count)
        {
            Debug.LogError("IngameHud campaignEndWindows[" + (int)side + "] not found!");
            return sCRW(campaignEndWindows[0], beforeA, nowA, cCpA);
        }
        return sCRW(campaignEndWindows[(int)side], beforeA, nowA, cCpA);
    }

    private GameObject sCRW(GameObject cwin, string beforeA, string nowA, string cCpA)
    {
        campaignWindow = Instantiate(cwin) as GameObject;
        campaignWindow.transform.parent = CamapaignWindowsNode.transform;
        var triumphal_script = campaignWindow.GetComponent<CampaignWindow>();
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
            campaignWindow.transform.localScale = Vector3.one;
        }
        // The window title is always the localized match-results label; no mission name is passed
        // to this path.
        triumphal_script.setMissionName(Localizer.Localize("Label_MatchResults"));
        campaignMatchResults = Instantiate(pCampaignMatchResults) as GameObject;
        // Nesting the match-results panel inside the campaign window means that destroying the
        // returned window also removes the panel.
        campaignMatchResults.transform.parent = campaignWindow.transform;
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
            campaignMatchResults.transform.localScale = Vector3.one;
        }
        var cmr_script = campaignMatchResults.GetComponent<CampaignMatchResults>();
        // The three amounts arrive as preformatted strings and are passed through unchanged.
        cmr_script.setAmounts(beforeA, nowA, cCpA);
        return campaignWindow;
    }

    public GameObject showResult(bool isVictory, string name, string title, eCampaign side)
    {
        if (isVictory == true)
        {
            resultScreen = Instantiate(victoryScreen) as GameObject;
        }
        else
        {
            resultScreen = Instantiate(eliminatedScreen) as GameObject;
        }
        resultScreen.transform.parent = gameObject.transform;
        // Sits 5 units along local z, the same offset that createMultiResults gives its window.
        resultScreen.transform.localPosition = new Vector3(0f, 0f, 5f);
        var resultScript = resultScreen.GetComponent<CampaignResult>();
        resultScript.setName(name);
        resultScript.setTitle(title);
        resultScript.setSidePic(side);
        return resultScreen;
    }

    public bool HasMultiResults()
    {
        // The node is looked up by name on each call; if no active object has that name, Find
        // returns null and the next line throws.
        GameObject multiResultsNode = GameObject.Find("MultiResultsNode");
        return (multiResultsNode.transform.childCount > 0);
    }

    public MultiResults createMultiResults()
    {
        GameObject multiResultsNode = GameObject.Find("MultiResultsNode");

        //wenn schon ein MultiResults instantiiert wurde, raeume erstmal alles auf
        if (multiResultsNode.transform.childCount > 0)
        {
            // Destroy takes effect only at the end of the frame, so childCount stays the same
            // while the loop runs and every existing child is marked for removal.
            for (int i = 0; i < multiResultsNode.transform.childCount; i++)
            {
                Destroy(multiResultsNode.transform.GetChild(i).gameObject);
            }
        }

        //instantiiere ein neues und setze es in den Node
        GameObject g = Instantiate(Resources.Load("MultiResults")) as GameObject;
        g.transform.parent = GameObject.Find("MultiResultsNode").transform;
        g.transform.localPosition = new Vector3(0f, 0f, 5f);

        // The caller gets the component before its Start has run, so an OnSetup handler assigned
        // now is still invoked once from Start.
        MultiResults results_script = g.GetComponent<MultiResults>();
        return results_script;
    }

    public void OnLayoutChanged()
    {
        // Camera size and screen aspect are read fresh on every call, so the widgets follow
        // resolution changes.
        positionThis();
    }

    private void positionThis()
    {
        // Width and height are half the visible extents of the orthographic GUI camera; with no
        // GUI camera both stay 0 and every widget below lands at the centre.
        float width = 0f;
        float height = 0f;
        if (GuiManagerExtra.guiCam != null)
        {
            height = GuiManagerExtra.guiCam.orthographicSize;
            // Example: orthographicSize 384 on a 1024x768 screen gives height 384 and width 384 *
            // 1.333 = 512, putting the taxi menu at (-512, -384), end turn at (512, -384), pause
            // at (512, 384) and the pc action bar at (-512, 384).
            width = GuiManagerExtra.guiCam.orthographicSize * ((float)Screen.width / (float)Screen.height);
        }

        if (buyTaxi != null)
        {
            // Bottom-left corner; z comes from this HUD object's own local z rather than from the
            // widget's.
            buyTaxi.gameObject.transform.localPosition = new Vector3(-width, -height, gameObject.transform.localPosition.z);

            if (buyTaxi.holder != null)
            {
                // Moves the holder to x = width, y = 0 in its parent's space, keeping its own z.
                buyTaxi.holder.gameObject.transform.localPosition = new Vector3(width, 0f, buyTaxi.holder.transform.localPosition.z);
            }
        }
        if (endTurn != null)
        {
            endTurn.gameObject.transform.localPosition = new Vector3(width, -height, gameObject.transform.localPosition.z);
        }
        if (pause != null)
        {
            pause.gameObject.transform.localPosition = new Vector3(width, height, pause.transform.localPosition.z);
        }
        if (mode == eHudMode.touch)
        {
            if (lootPanel != null)
            {
                // Along the top edge, 400 units in from the right; the pc and mobile layouts leave
                // the loot panel where their prefab puts it.
                lootPanel.gameObject.transform.localPosition = new Vector3(width - 400f, height, 0f);
            }
        }
        if (actionPc != null)
        {
            // Top-left corner at a fixed z of 20.
            actionPc.gameObject.transform.localPosition = new Vector3(-width, height, 20f);
        }
    }

    private void OnDisable()
    {
        // The map is told to tear down its HUD hooks only when a current map exists; otherwise
        // disabling does nothing.
        if (Map.actualMap != null)
        {
            Map.actualMap.DeinitHUD();
        }
    }
}
