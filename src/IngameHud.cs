using UnityEngine;

public partial class IngameHud : MonoBehaviour
{
    #region Campaign Goto Level
    private const string GOTO_PREFAB = "Prefabs/Campaign/Campaign_Widgets_Goto_Level";

    private GameObject gotoLevelBG;

    private GameObject gotoLevelBGPrefab;

    public GameObject showCampaignGotoLevel(eCampaign playingFaction, string title, string desc)
    {
        Debug.Log("showCampaignGotoLevel");

        if (gotoLevelBG)
        {
            gotoLevelBG.SetActive(false);
            Destroy(gotoLevelBG);
        }

        gotoLevelBG = Instantiate(gotoLevelBGPrefab, gotoLevelBGPrefab.transform.position, gotoLevelBGPrefab.transform.rotation) as GameObject;
        gotoLevelBG.transform.parent = transform;

        GameObject winTitle = gotoLevelBG.transform.FindChild("Window_Title").gameObject;
        winTitle.GetComponent<TextMesh>().text = title;

        GameObject campaignResult = gotoLevelBG.transform.FindChild("Campaign_Win_BG").gameObject;
        campaignResult.AddComponent<CampaignWindow>();
        campaignResult.GetComponent<CampaignWindow>().setDescriptionAndOpen(desc, (int)playingFaction);

        Object col;
        col = Resources.Load(GOTO_PREFAB);

        Transform _button = Instantiate(col) as Transform;
        _button.parent = transform;

        GameObject _holder = _button.transform.FindChild("Holder").gameObject;

        Transform[] buttons = _holder.GetComponentsInChildren<Transform>();

        foreach (Transform button in buttons)
        {
            int val = int.Parse(button.gameObject.name);
            button.gameObject.AddComponent<GotoLevelOption>();
            button.gameObject.GetComponent<GotoLevelOption>().setSide(playingFaction);
            button.gameObject.GetComponent<GotoLevelOption>().setValue(val);
            button.gameObject.GetComponent<GotoLevelOption>().OnSelection += delegate(int _val, GotoLevelOption _opt)
            {
                WorldState.ForceEndTurn(_val);

                gotoLevelBG.SetActive(false);
                _button.gameObject.SetActive(false);
            };
        }

        return gotoLevelBG;
    }

    #endregion

    #region Cannon Range
    GameObject buyTaxi;
    public GameObject BuyTaxi
    {
        get
        {
            if (buyTaxi == null)
                buyTaxi = transform.FindChild("buyTaxi").gameObject;

            return buyTaxi;
        }
        private set
        {
            buyTaxi = value;
        }
    }
    #endregion

    #region Resource Counter
    GameObject resCounterMenu;
    #endregion

    #region Slider / Picker
    UnitSlider picker;

    public UnitSlider Picker
    {
        get
        {
            if (!picker)
            {
                picker = transform.FindChild("Slider_UnitNumber").GetComponent<UnitSlider>();
            }
            return picker;
        }
    }

    #endregion

    #region Iconpanels
    IconPanels iconP;

    public IconPanels iconPanels
    {
        get
        {
            if (!iconP)
            {
                iconP = transform.FindChild("Icons").GetComponent<IconPanels>();
            }
            return iconP;
        }
    }
    #endregion

    #region Labels
    LabelModule labelModuleReference;
    public LabelModule labelModule
    {
        get
        {
            if (!labelModuleReference)
            {
                labelModuleReference = transform.FindChild("TileLabels").GetComponent<LabelModule>();
            }
            return labelModuleReference;
        }
    }
    #endregion

    #region Endturn
    GameObject endTurnObject;
    public GameObject EndTurn
    {
        get
        {
            if (endTurnObject == null)
            {
                endTurnObject = transform.FindChild("EndTurn").gameObject;
            }
            return endTurnObject;
        }
        private set
        {
            endTurnObject = value;
        }
    }

    #endregion

    #region Menu 

    GameObject actionInfoSimpleObject;
    ActionInfoSimple actionInfoSimple;

    public ActionInfoSimple ActionInfo
    {
        get
        {
            if (actionInfoSimpleObject == null)
            {
                actionInfoSimpleObject = transform.FindChild("AandCStrip").gameObject;
            }

            if (actionInfoSimple == null)
            {
                actionInfoSimple = actionInfoSimpleObject.GetComponent<ActionInfoSimple>();
            }

            return actionInfoSimple;
        }
    }

    private ActionHudPc actionObject;
    public ActionHudPc ActionPc
    {
        get
        {
            if (actionObject == null)
            {
                actionObject = transform.FindChild("ActionPC").GetComponent<ActionHudPc>();
            }

            return actionObject;
        }
    }

    private Cancel actionCancelObject;
    public Cancel Cancel
    {
        get
        {
            if (actionCancelObject == null)
            {
                actionCancelObject = transform.FindChild("ActionModuleCancel").GetComponent<Cancel>();
            }

            return actionCancelObject;
        }
    }
    #endregion

    #region Pause
    public GameObject Pause;
    #endregion

    #region Result Screens
    private const string eliminatedResult = "Prefabs/Campaign/Eliminated_Player_Screen";
    GameObject eliminatedResultObject;

    private GameObject campaignResult;
    private GameObject multiResults;

    private GameObject campaignWindow;
    private GameObject campaignResultsTriumphant;

    public GameObject showCampaignWindow(eCampaign playingFaction, string title, string desc)
    {
        if (campaignWindow)
        {
            campaignWindow.SetActive(false);
            Destroy(campaignWindow);
        }

        campaignWindow = Instantiate(campaignResult, campaignResult.transform.position, campaignResult.transform.rotation) as GameObject;
        campaignWindow.transform.parent = transform;

        GameObject winTitle = campaignWindow.transform.FindChild("Window_Title").gameObject;
        winTitle.GetComponent<TextMesh>().text = title;

        GameObject campObject = campaignWindow.transform.FindChild("Campaign_Win_BG").gameObject;
        campObject.AddComponent<CampaignWindow>();
        campObject.GetComponent<CampaignWindow>().setDescriptionAndOpen(desc, (int)playingFaction);

        return campaignWindow;
    }

    public GameObject showCampaignEndWindow(eCampaign playingFaction, string title, string desc)
    {
        if (campaignWindow)
        {
            campaignWindow.SetActive(false);
            Destroy(campaignWindow);
        }

        campaignWindow = Instantiate(campaignResult, campaignResult.transform.position, campaignResult.transform.rotation) as GameObject;
        campaignWindow.transform.parent = transform;

        GameObject winTitle = campaignWindow.transform.FindChild("Window_Title").gameObject;
        winTitle.GetComponent<TextMesh>().text = title;

        GameObject campObject = campaignWindow.transform.FindChild("Campaign_Win_BG").gameObject;
        campObject.AddComponent<CampaignWindow>();
        campObject.GetComponent<CampaignWindow>().setButtonText("Label_Continue");
        campObject.GetComponent<CampaignWindow>().setHeader("[FACTION]", (int)playingFaction);
        campObject.GetComponent<CampaignWindow>().setDescriptionAndOpen(desc, (int)playingFaction);

        return campaignWindow;
    }

    public GameObject showCampaignResultsTriumphantWindow(eCampaign playingFaction, string lp, string cp, string ep)
    {
        if (campaignResultsTriumphant)
        {
            campaignResultsTriumphant.SetActive(false);
            Destroy(campaignResultsTriumphant);
        }

        campaignResultsTriumphant = Instantiate(campaignResult, campaignResult.transform.position, campaignResult.transform.rotation) as GameObject;
        campaignResultsTriumphant.transform.parent = transform;

        GameObject campObject = campaignResultsTriumphant.transform.FindChild("Campaign_Win_BG").gameObject;
        campObject.AddComponent<CampaignWindow>();
        campObject.GetComponent<CampaignWindow>().setTitleAndOpen("Label_TriumphantResults", (int)playingFaction);
        campObject.GetComponent<CampaignWindow>().setLastEmoPoints(lp);
        campObject.GetComponent<CampaignWindow>().setCurrentEmoPoints(cp);
        campObject.GetComponent<CampaignWindow>().setNewEmoPoints(ep);

        return campaignResultsTriumphant;
    }

    public GameObject showResult(bool win, string name, string title, eCampaign playingFaction)
    {
        if (eliminatedResultObject)
        {
            eliminatedResultObject.SetActive(false);
            Destroy(eliminatedResultObject);
        }

        string player;

        if (win)
        {
            player = name;
        }
        else
        {
            player = Localizer.Localize("Label_Player") + " " + name;
        }

        eliminatedResultObject = Instantiate(Resources.Load(eliminatedResult)) as GameObject;
        eliminatedResultObject.transform.parent = transform;

        GameObject _title = eliminatedResultObject.transform.FindChild("Window_Title").gameObject;
        _title.GetComponent<TextMesh>().text = title;

        GameObject _bg = eliminatedResultObject.transform.FindChild("Campaign_Win_BG").gameObject;

        _bg.AddComponent<CampaignResult>();
        _bg.GetComponent<CampaignResult>().setWinValue(win);
        _bg.GetComponent<CampaignResult>().setPlayerValue(player);
        _bg.GetComponent<CampaignResult>().setFactionValue((int)playingFaction);

        return eliminatedResultObject;
    }

    public MultiResults createMultiResults()
    {
        multiResults = Instantiate(Resources.Load("Prefabs/MultiResults")) as GameObject;
        multiResults.transform.parent = transform;

        MultiResults c = multiResults.GetComponent<MultiResults>();
        c.OnBusy += MultiResultBusy;
        c.OnPlayAgain += MultiResultPlayAgain;
        c.OnSpectate += MultiResultSpectate;
        c.OnBackToMenu += MultiResultBackToMenu;
        return c;
    }

    public void destroyMultiResults()
    {
        if (multiResults != null)
        {
            MultiResults c = multiResults.GetComponent<MultiResults>();
            c.OnBusy -= MultiResultBusy;
            c.OnPlayAgain -= MultiResultPlayAgain;
            c.OnSpectate -= MultiResultSpectate;
            c.OnBackToMenu -= MultiResultBackToMenu;

            Destroy(multiResults);
            multiResults = null;
        }
    }

    public bool HasMultiResults()
    {
        return multiResults != null;
    }
    #endregion
}
