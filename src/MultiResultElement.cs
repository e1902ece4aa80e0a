/*
 * Fills one row of the multiplayer results with a faction picture, a position label and the
 * player's title and name. Awake maps each faction to its picture prefab and blanks the labels.
 * setData then instantiates the picture, plus a winner marker for first place, under this row.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiResultElement : MonoBehaviour
{
    public SpriteText lbl_Pos;
    public SpriteText lbl_Title;
    public SpriteText lbl_Name;

    public GameObject pPs_Winner;

    public GameObject pPs_SideCartel;
    public GameObject pPs_SideEmpire;
    public GameObject pPs_SideFreemen;
    public GameObject pPs_SidePirates;

    private Dictionary<Factions, GameObject> dSidePics;
    private GameObject pS_Winner;
    private GameObject pS_SidePic;

    #region MonoBehaviour

    void Awake()
    {
        // Only these four factions have pictures; setData throws KeyNotFoundException for any
        // other value.
        dSidePics = new Dictionary<Factions, GameObject>()
        {
            {Factions.Cartel, pPs_SideCartel},
            {Factions.Empire,pPs_SideEmpire},
            {Factions.Freemen, pPs_SideFreemen},
            {Factions.Pirates, pPs_SidePirates}
        };

        lbl_Pos.Text = string.Empty;
        lbl_Title.Text = string.Empty;
        lbl_Name.Text = string.Empty;
    }

    #endregion

    public void setData(Factions side, int pos, string title, string name)
    {
        pS_SidePic = Instantiate(dSidePics[side]) as GameObject;
        pS_SidePic.transform.parent = gameObject.transform;
        // Vector3.zero + Vector3.back is (0, 0, -1), one unit off the row's origin on z, while the
        // winner marker sits at the origin.
        pS_SidePic.transform.localPosition = Vector3.zero + Vector3.back;

        // Position 1 shows the winner label and marker, 5 the still-playing label, and any other
        // value its number; for example, 3 shows "3".
        if (pos == 1)
        {
            pS_Winner = Instantiate(pPs_Winner) as GameObject;
            pS_Winner.transform.parent = gameObject.transform;
            pS_Winner.transform.localPosition = Vector3.zero;
            lbl_Pos.Text = Localizer.Localize("Label_Winner");
        }
        else if (pos == 5)
        {
            lbl_Pos.Text = Localizer.Localize("Label_StillPlaying");
        }
        else
        {
            lbl_Pos.Text = pos.ToString();
        }

        lbl_Title.Text = title;
        lbl_Name.Text = name;
    }

}
