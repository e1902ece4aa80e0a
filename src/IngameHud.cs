/*
 * Two parts of the in-game HUD. One builds the campaign "go to level" window, whose numbered
 * options force the end of the turn with the chosen value. The other releases the multiplayer
 * results window together with its event subscriptions.
 */
using UnityEngine;

public partial class IngameHud : MonoBehaviour
{
    #region Campaign Goto Level
    private const string GOTO_PREFAB = "Prefabs/Campaign/Campaign_Widgets_Goto_Level";

    private GameObject gotoLevelBG;

    private GameObject gotoLevelBGPrefab;

    /// <summary>
    /// Replaces any open window with a fresh copy of gotoLevelBGPrefab under this HUD, sets its
    /// title and opens the description panel for the faction. It then loads the option panel from
    /// Resources and wires each numbered option. The returned object is the window, not the option
    /// panel.
    /// </summary>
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

        Object col = Resources.Load(GOTO_PREFAB);

        Transform _button = (Instantiate(col) as GameObject).transform;
        _button.parent = transform;

        GameObject _holder = _button.transform.FindChild("Holder").gameObject;

        // GetComponentsInChildren includes Holder itself and every descendant, which is why Holder
        // is skipped. Every other descendant's name must parse as an integer, which becomes the
        // option's value; otherwise int.Parse throws.
        Transform[] buttons = _holder.GetComponentsInChildren<Transform>();

        foreach (Transform button in buttons)
        {
            if (button == _holder.transform)
            {
                continue;
            }
            int val = int.Parse(button.gameObject.name);
            button.gameObject.AddComponent<GotoLevelOption>();
            button.gameObject.GetComponent<GotoLevelOption>().setSide(playingFaction);
            button.gameObject.GetComponent<GotoLevelOption>().setValue(val);
            // The handler reads the gotoLevelBG field when it runs, so it hides whichever window
            // is current at that moment, together with this call's option panel.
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

    #region Resource Counter
    GameObject resCounterMenu;
    #endregion

    #region Result Screens
    private const string eliminatedResult = "Prefabs/Campaign/Eliminated_Player_Screen";
    GameObject eliminatedResultObject;

    private GameObject campaignResult;
    private GameObject multiResults;

    private GameObject campaignResultsTriumphant;

    // The results window's events: busy changes nothing, the others close the window.
    private void MultiResultBusy(MultiResults sender) { }
    private void MultiResultPlayAgain(MultiResults sender) { destroyMultiResults(); }
    private void MultiResultSpectate(MultiResults sender) { destroyMultiResults(); }
    private void MultiResultBackToMenu(MultiResults sender) { destroyMultiResults(); }

    /// <summary>
    /// Unsubscribes the four handlers before destroying the object, so the results component no
    /// longer refers back to this HUD. Setting the field to null makes a repeated call do nothing.
    /// </summary>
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
    #endregion
}
