// Host: the CampaignScreen scene (CampaignScreen with campaign_info and one CampaignPoints prefab
// per faction, each a Campaign map of six mission buttons carrying MissionInfo) and the campaign
// windows of the game scene's IngameHud (story intro and outro, victory and elimination screens,
// match results), as the built game holds them. Map art, lines and pulses are blank placeholders.
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class Scenes
{
    static partial void RegisterCampaign()
    {
        Scene("CampaignScreen", () =>
        {
            GameObject gui = GuiRig();
            CampaignScreen screen = Build.Go("CampaignScreen", gui.transform, typeof(CampaignScreen)).GetComponent<CampaignScreen>();
            screen.CampaignInfoAsset = Resources.Load<TextAsset>("campaign_info");
            screen.guiCam = gui.GetComponent<Camera>();
            screen.CampaignPoints = new List<GameObject>();
            foreach (eCampaign side in System.Enum.GetValues(typeof(eCampaign)))
                screen.CampaignPoints.Add(CampaignPoints(side));
        });

        // The game scene's HUD gets the campaign's windows: the story windows per faction (in
        // eCampaign order), the victory and elimination screens and the match results.
        System.Action game = Engine.Scenes["CampaignInGame"];
        Scene("CampaignInGame", () =>
        {
            game();
            IngameHud hud = (IngameHud)Object.FindObjectOfType(typeof(IngameHud));
            hud.campaignWindows = new List<GameObject>();
            hud.campaignEndWindows = new List<GameObject>();
            foreach (eCampaign side in System.Enum.GetValues(typeof(eCampaign)))
            {
                hud.campaignWindows.Add(Build.Prefab("StoryIntro_" + side, typeof(CampaignWindow)));
                hud.campaignEndWindows.Add(Build.Prefab("StoryOutro_" + side, typeof(CampaignWindow)));
            }
            hud.victoryScreen = Build.Prefab("VictoryScreen", go => go.GetComponent<CampaignResult>().result = "Label_Victory", typeof(CampaignResult));
            hud.eliminatedScreen = Build.Prefab("EliminatedScreen", go => go.GetComponent<CampaignResult>().result = "Label_Eliminated", typeof(CampaignResult));
            hud.pCampaignMatchResults = Build.Prefab("CampaignMatchResults", typeof(CampaignMatchResults));
        });
    }

    /// <summary>One faction's map: six mission buttons numbered across all campaigns (missionNo 1
    /// to 24, the 1-based position in campaign_info), each named by its slot, Mission1 to Mission6.</summary>
    private static GameObject CampaignPoints(eCampaign side)
    {
        return Build.Prefab("CampaignPoints_" + side, go =>
        {
            Campaign campaign = go.GetComponent<Campaign>();
            campaign.missions = new List<UIButton>();
            for (int slot = 1; slot <= 6; slot++)
            {
                GameObject button = Build.Go("Mission" + slot, go.transform, typeof(UIButton), typeof(MissionInfo));
                MissionInfo info = button.GetComponent<MissionInfo>();
                info.campaign = side;
                info.missionNo = (int)side * 6 + slot;
                info.missionName = "Mission_" + info.missionNo;
                // The name and points sit beside the button, not as its own label.
                Transform labels = Build.Go("Labels", button.transform).transform;
                info.lbl_missionName.transform.parent = labels;
                info.lbl_Score.transform.parent = labels;
                Build.Clips(button, null, "Anim_PulseCampaignPoint", 1f).wrapMode = WrapMode.Loop;
                campaign.missions.Add(button.GetComponent<UIButton>());
            }
        }, typeof(Campaign));
    }
}
