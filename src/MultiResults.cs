/*
 * Runs the end-of-match results window. It places one MultiResultElement per result into fixed
 * slots and, in multiplayer, counts down to an automatic return to the main menu. It offers a
 * return-to-menu button and a second button that joins the queue, replays or spectates. A creator
 * can assign OnSetup before Start to configure the window once. setToSpectate and setToPlayAgain
 * change the second button's caption, and setToSpectate also changes its handler.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiResults : MonoBehaviour
{
    public delegate void dOnSetup(MultiResults sender);

    /// <summary>
    /// One-shot hook: Start calls it with this window and then sets it to null, so it runs at most
    /// once.
    /// </summary>
    public dOnSetup OnSetup;
    public event dOnSetup OnBusy, OnPlayAgain, OnSpectate, OnBackToMenu;

    public UIButton btn_RtM;
    public UIButton btn_JQ;
    public UIButton btn_Bgr;

    public SpriteText lbl_TimeRemaining;

    public List<GameObject> lSlots;
    public GameObject pMRE;

    /// <summary>
    /// Seconds left before the automatic return to the main menu; the countdown runs only in
    /// multiplayer.
    /// </summary>
    public float timeToClose = 15f;

    Vector3 scaleVector = new Vector3(1.25f, 1.25f, 1f);

    #region MonoBehaviour

    void Awake()
    {
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
            btn_RtM.transform.localScale = scaleVector;
            btn_JQ.transform.localScale = scaleVector;
            // On mobile, the join-queue button also moves to a fixed position besides growing to
            // 1.25 scale.
            btn_JQ.transform.localPosition = new Vector3(380f, -252f, -1f);
        }
        btn_Bgr.gameObject.renderer.material.color = new Color(0f, 0f, 0f, 0.8f);

        if (btn_RtM != null)
        {
            btn_RtM.SetInputDelegate(OnBtn_RtM_Input);
        }
        if (btn_JQ != null)
        {
            btn_JQ.SetInputDelegate(OnBtn_JQ_Input);
        }
        lbl_TimeRemaining.Text = string.Empty;
    }

    void Start()
    {
        btn_RtM.Text = Localizer.Localize("Button_ReturnToMenu");
        btn_JQ.Text = Localizer.Localize("Button_JoinQueue");

        if (OnSetup != null)
        {
            OnSetup(this);
        }
        OnSetup = null;
    }

    void Update()
    {
        if (NativeWrapper.CurrentGameType == GameType.Multi)
        {
            // Uses scaled delta time, so the countdown halts while Time.timeScale is 0. Example:
            // at 9.6 seconds left the label shows 9; at or below 1 the singular label is shown; at
            // or below 0 the main menu loads.
            timeToClose -= Time.deltaTime;
            if (timeToClose <= 0f)
            {
                BackToMainMenu();
            }
            else if (timeToClose <= 1f)
            {
                lbl_TimeRemaining.Text = Localizer.Localize("Label_1SecondBeforeMainMenu");
            }
            else
            {
                lbl_TimeRemaining.Text = Localizer.Localize("Label_XSecondsBeforeMainMenu", "[number]",string.Format("{0}",(int) timeToClose));
            }
        }
    }
    #endregion

    public void setToSpectate()
    {
        btn_JQ.Text = Localizer.Localize("Button_Spectate");
        // Hands the second button's input to OnSpectate_Input in place of the join-queue handler.
        btn_JQ.SetInputDelegate(OnSpectate_Input);
    }

    public void setToPlayAgain()
    {
        // Only the caption changes; a tap still goes to OnBtn_JQ_Input, which loads the battle
        // setup scene outside multiplayer.
        btn_JQ.Text = Localizer.Localize("Button_PlayAgain");
    }

    public void setDataAndShow(List<sResult> lResults)
    {
        GameObject prefab;
        // Result i goes into slot i, so lSlots needs at least as many entries as lResults, or
        // indexing throws.
        for (int i = 0; i < lResults.Count; i++)
        {
            //erstelle ein prefab MultiResultElement und parente es unter den lSlot an der Stelle des Spielers
            prefab = Instantiate(pMRE) as GameObject;
            prefab.transform.parent = lSlots[i].transform;
            prefab.transform.localPosition = Vector3.zero;

            //fuelle alle Daten
            prefab.GetComponent<MultiResultElement>().setData(lResults[i].Side, lResults[i].Pos, lResults[i].Title, lResults[i].PName);
        }

        //mache am Ende das Fenster sichtbar
        VisibilityManager.Instance.VisibilityMask = VisibilityManager.vMULTI_RESULT;
    }

    public void OnBtn_RtM_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
        {
            return;
        }
        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
        BackToMainMenu();
    }

    public void OnBtn_JQ_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
        {
            return;
        }
        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
        if (NativeWrapper.CurrentGameType == GameType.Multi)
        {
            // In multiplayer the join flag is set before the main menu loads; other game types go
            // to the battle setup scene instead.
            MainMenu.JoinQueue = true;
            Application.LoadLevel("MainMenu");
        }
        else
        {
            Application.LoadLevel("CreateBattleScreen");
        }

    }

    public void OnSpectate_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
        {
            return;
        }
        SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
        // Restores the HUD flag, switches the local player to spectating on the current map and
        // removes this window.
        VisibilityManager.Instance.VisibilityMask = VisibilityManager.vINGAME_HUD;
        Map.actualMap.SetMeAsSpectator();
        Destroy(gameObject);
    }

    private void BackToMainMenu()
    {
        // Shared by the return button and the countdown; it clears the stored room settings and
        // loads the main menu with Application.LoadLevel.
        CreateBattle.LastRoomSettings = null;
        Application.LoadLevel("MainMenu");
    }

    /// <summary>
    /// Immutable record of one player's result, filled only through the constructor and read by
    /// setDataAndShow.
    /// </summary>
    public struct sResult
    {
        private int pos;
        private string pName;
        private string title;
        private Factions side;

        public sResult(int pos, string pName, string title, Factions side)
        {
            this.pos = pos;
            this.pName = pName;
            this.title = title;
            this.side = side;
        }

        public int Pos
        {
            get
            {
                return this.pos;
            }
        }

        public string PName
        {
            get
            {
                return this.pName;
            }
        }

        public string Title
        {
            get
            {
                return this.title;
            }
        }

        public Factions Side
        {
            get
            {
                return this.side;
            }
        }
    }
}
