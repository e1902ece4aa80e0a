/*
 * Shows one campaign side at a time. Awake picks the side: the one last played in this session,
 * else the side of the last played map, else 0. setCampaignScreenInfos swaps in that side's map
 * prefab, fills in its six missions' progress, and sets the labels and turn limit. The next and
 * previous buttons step actCampign and rebuild the screen. A mission tap arrives in MissionPicked,
 * which sets shared TileLoader, TurnTimer and PlayerInfos state and loads the in-game scene.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class CampaignScreen : MonoBehaviour
{
    public TextAsset CampaignInfoAsset;
    
    //All maps of SideSelection
    public List<GameObject> CampaignPoints;
    public eCampaign actCampign;
    private GameObject actCamapignPoints;

    public UIButton btn_NextSide;
    public UIButton btn_PrevSide;
    public UIButton btn_Back;

    
    public SpriteText lbl_Campaign;
    public SpriteText lbl_ConquestPoints;
    public SpriteText lbl_ConquestPointsAmount;
    public SpriteText lbl_Side;
    public SpriteText lbl_TurnTime;
    public SpriteText lbl_TurnTimeLenght;
        
    public PackedSprite background;
    public PackedSprite pSprite_Side;
    
    public Camera guiCam;
    public GameObject G1;
    public GameObject G2;
    
    private GameInfoLoader<CampaignMapInfo> Campaigns;

    /// <summary>
    /// TurnLengths, TurnLengthValues and SideNames are parallel arrays indexed by the side number,
    /// so each side has one fixed label, turn limit and name. All three need an entry for every
    /// side up to eCampaign.empire.
    /// </summary>
    private string[] TurnLengths = {"Label_UnlimitedTime", "Label_90seconds", "Label_75seconds", "Label_60seconds"};
    private TimeLimits[] TurnLengthValues = {TimeLimits.Unlimited, TimeLimits.Limit90, TimeLimits.Limit75, TimeLimits.Limit60};
    private string[] SideNames = { "Label_Freemen", "Label_Pirates", "Label_Cartel", "Label_Empire", };
    private Vector3 scaleVector = new Vector3(1.25f, 1.25f, 1);
    private Vector3 scaleVectorBig = new Vector3(2f, 2f, 1);

    /// <summary>
    /// Set on the first accepted pick, so later taps cannot start a second scene load.
    /// </summary>
    private bool isPicked;
    /// <summary>
    /// Static, so it outlives the scene and overrides the saved last campaign when the screen is
    /// reopened in the same run.
    /// </summary>
    private static eCampaign? lastPlayedInThisSession;
    
    void Awake()
    {
        // Mobile layout uses a larger orthographic view, and the groups and labels are moved and
        // scaled.
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
            guiCam.orthographicSize = 460;
            G1.gameObject.transform.localScale = scaleVectorBig;
            G2.gameObject.transform.localScale = scaleVector;
            G1.transform.localPosition = new Vector3(-500, 320, 0);
            G2.transform.localPosition = new Vector3(150, 125, 0);
            lbl_Campaign.transform.localPosition = new Vector3(lbl_Campaign.transform.localPosition.x, 460, lbl_Campaign.transform.localPosition.z);
            lbl_TurnTime.transform.localPosition += Vector3.up*10;
            lbl_TurnTime.transform.localScale = scaleVector;
            lbl_TurnTimeLenght.transform.localScale = scaleVector;
            lbl_Side.transform.localScale = scaleVector;
        }
       
        Campaigns = new GameInfoLoader<CampaignMapInfo>(CampaignInfoAsset.text, "campaign_map");

        CampaignMapInfo lastPlayedCampaign = CampaignMapInfo.GetLastCampaign(Campaigns.Infos);
        // Maps come six to a side, so the side is the map index divided by six: index 14 gives
        // side 2. With no last campaign, the side is 0.
        actCampign = lastPlayedCampaign == null ? 0 : (eCampaign)(lastPlayedCampaign.Index / 6);
        if (lastPlayedInThisSession.HasValue)
        {
            actCampign = lastPlayedInThisSession.Value;
        }
        
        if (btn_NextSide != null)
             btn_NextSide.SetInputDelegate(this.OnBtn_NextSide_Input);   //Zuweiung callBack-Methode controlHandle an UIButton
        if (btn_PrevSide != null)
            btn_PrevSide.SetInputDelegate(this.OnBtn_PrevSide_Input);
        if (btn_Back != null)
            btn_Back.SetInputDelegate(this.OnBtn_Back_Input);


        setCampaignScreenInfos();
        PlayerCommon.TrackPageView("/Campaign");
    }

    // Use this for initialization
    void Start()
    {
        btn_Back.Text = Localizer.Localize("Label_Back");
        
        lbl_Campaign.Text = Localizer.Localize("Button_Campaign");
        lbl_ConquestPoints.Text = Localizer.Localize("Label_EmoPoints");
        lbl_TurnTime.Text = Localizer.Localize("Label_CampaignTurnTime");
        SoundManager.Instance.SetMusicMode(MusicModes.Menu); 


        GfxSettings.DragThreshold();
    }

    public void setConquestPointAmount(int val)
    {
        lbl_ConquestPointsAmount.Text = val.ToString();
    }

    public void setSide(string side)
    {
        lbl_Side.Text = (Localizer.Localize(side));
    }

    public void setTurnLenght(string time)
    {
        lbl_TurnTimeLenght.Text = Localizer.Localize(time);
    }
    
    private void SideChanged(eSideDir eDir)
    {
        // Steps by -1 + 2 times the direction's integer value, so a value of 0 moves back one side
        // and 1 moves forward one.
        actCampign += -1 + 2 * (int)eDir;
        setCampaignScreenInfos();
    }

    private void setCampaignScreenInfos()
    {
        // The previous side's map and its mission handlers are removed before the new one is
        // created, so only one set of mission points is live.
        DestroyImmediate(actCamapignPoints);
        actCamapignPoints = Instantiate(CampaignPoints[(int)actCampign]) as GameObject;
        actCamapignPoints.transform.parent = gameObject.transform;
        actCamapignPoints.transform.localPosition = new Vector3(0, 0, actCamapignPoints.transform.localPosition.z);

        foreach (var item in actCamapignPoints.GetComponentsInChildren<MissionInfo>())
        {
            item.OnMissionPicked += MissionPicked;
        }

        var campaign = actCamapignPoints.GetComponent<Campaign>();
        string infoString = string.Empty;

        // Walks the six maps of this side: for side 2 that is Infos[12] to Infos[17], and i % 6
        // gives the slot 0 to 5 on the side's map.
        for (int i = (int)actCampign * 6; i < (int)actCampign * 6 + 6; i++)
        {
            // In the lite version only indices 0 to 2 count as available. Every other map shows
            // its requirement instead of points earned out of six.
            if (Campaigns.Infos[i].IsUnlocked && (!GfxSettings.isLiteVersion || i < 3))
            {
                infoString = Localizer.Localize("Label_CP") + string.Format(": {0}/6", SystemPlayer.GetEmoPointsForMap(Campaigns.Infos[i].Id));
            }
            else
            {
                infoString = Localizer.Localize("Label_CPRequired") + ": " + Campaigns.Infos[i].EmoRequirements;
            }
            campaign.setMissionProgress(i % 6, infoString, Campaigns.Infos[i].IsUnlocked && (!GfxSettings.isLiteVersion || i < 3));
        }

        setConquestPointAmount(SystemPlayer.GetEmoPoints());
        setTurnLenght(TurnLengths[(int)actCampign]);  //1. Parameter wird angezeigt
        TurnTimer.TargetTime = TurnLengthValues[(int) actCampign];  //2. Parameter wird die gameZeit gesetzt
        setSide(SideNames[(int)actCampign]);
        pSprite_Side.SetState((int)actCampign);
        RefreshSideButtons();
    }

    private void OnBtn_NextSide_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
            return;
        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Forward);
        SideChanged(eSideDir.next);
    }

    private void OnBtn_PrevSide_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
            return;
        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Back);
        SideChanged(eSideDir.prev);
    }

    private void OnBtn_Back_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
            return;
        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Back);
        Application.LoadLevel("MainMenu");
    }

    private void RefreshSideButtons()
    {
        // The ends of the side range disable stepping further: 0 disables previous and
        // eCampaign.empire disables next.
        if (actCampign == 0)    //First Side
            btn_PrevSide.SetControlState(UIButton.CONTROL_STATE.DISABLED);   //Disable Button PrevSide
        else
            btn_PrevSide.SetControlState(UIButton.CONTROL_STATE.NORMAL);     //Enable Button PrevSide

        if (actCampign == eCampaign.empire)  //Last Side
            btn_NextSide.SetControlState(UIButton.CONTROL_STATE.DISABLED);   //Disable Button NextSide
        else
            btn_NextSide.SetControlState(UIButton.CONTROL_STATE.NORMAL);     //Enable Button NextSide
    }

    public void MissionPicked(int pickedMission)
    {
        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
        // missionNo is used as a 1-based index into the full map list, so mission 8 reads
        // Infos[7]. The lite check below uses the same numbering, matching indices 0 to 2 above.
        var selectedMapInfo = Campaigns.Infos[pickedMission - 1];
        print(selectedMapInfo);
            
        if (GfxSettings.isLiteVersion && pickedMission > 3)
        {
            PlayerCommon.OpenBuyPopup();
        }
        else if (selectedMapInfo.IsUnlocked && !isPicked && PlayerCommon.TakeTurn())
        {
            isPicked = true;
            NativeWrapper.CurrentGameType = GameType.Campaign;
                
            Map.UseableActionMenus = UseableActionMenuItems.All;
            TileLoader.SelectedMapInfo = selectedMapInfo;
            TurnTimer.TargetTime = TurnLengthValues[(int)actCampign];
            // The timer is started with the side's limit and then paused at once.
            TurnTimer.StartTurn();
            TurnTimer.IsPaused = true;
            PlayerInfos.SetupForCampaign(selectedMapInfo);
            lastPlayedInThisSession = actCampign;
            // Index % 6 + 1 is the map's 1-based number within its side, so Index 7 is tracked as
            // map 2.
            PlayerCommon.TrackPageView(string.Format("/Campaign/{0}/{1}. map", SystemPlayer.Faction, TileLoader.SelectedMapInfo.Index % 6 + 1));
            
            LoadingScript.StartLoadScene("CampaignInGame");
        }
    }

    
    void Update()
    {
        if(Input.GetKeyUp(KeyCode.Escape) && !CommonPopupManager.Instance.IsPopupOpen)
            Application.LoadLevel("MainMenu");
    }
}
