/*
 * A mission entry on a side's map. It resizes its labels in mobile mode and shows missionNo as the
 * button text and its localized name as a label. When btn_TouchArea is tapped, it raises
 * OnMissionPicked with missionNo. CampaignScreen subscribes to that event and treats the number as
 * a 1-based index into its map list.
 */
using UnityEngine;

public class MissionInfo : MonoBehaviour
{
    public delegate void dOnMissionPicked(int missionNo);
    public event dOnMissionPicked OnMissionPicked;

    public eCampaign campaign;
    public int missionNo;              //Which Scene..  which Level   
    public string missionName;          //LocalizedTex

    public UIButton btn_TouchArea;
    public SpriteText lbl_missionName;
    public SpriteText lbl_Score;
    public PackedSprite ps_Line;          //Verbindungslinie von links

    void Awake()
    {
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
            lbl_missionName.characterSize = 35f;
            lbl_Score.characterSize = 32f;
            lbl_Score.transform.localPosition += Vector3.up*2;
        }
        UIButton btn_Button = gameObject.GetComponent<UIButton>();
        btn_Button.Text = missionNo.ToString();
        if (btn_TouchArea != null) 
             btn_TouchArea.SetInputDelegate(this.OnBtn_Input);   //Zuweiung callBack-Methode controlHandle an UIButton
             
    }
    // Use this for initialization
    void Start()
    {
        lbl_missionName.Text = Localizer.Localize(missionName);
        UIButton btn_Button = gameObject.GetComponent<UIButton>();
        btn_Button.Text = missionNo.ToString();
    }

    public void setLineAvaliable()
    {
        if (ps_Line != null)
        {
            ps_Line.SetState(1);
        }
    }

    //btn_TouchArea Press
    private void OnBtn_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
            return;
        // Only taps are passed on, and only when something has subscribed.
        if (OnMissionPicked != null)
            OnMissionPicked(missionNo);

    }
}
