/*
 * Fills one achievement row: it localizes the name and description into the labels and places a
 * new copy of the icon prefab at achIconParent's origin.
 */
using UnityEngine;

public class AchItem : MonoBehaviour
{
    public SpriteText lbl_AchName;
    public SpriteText lbl_AchDesc;
    public UIStateToggleBtn tBtn_AchBgr;
    public GameObject achIconParent;

    public void setAchItem(GameObject pIcon, string achName, string achDesc)
    {
        lbl_AchDesc.Text = Localizer.Localize(achDesc);
        lbl_AchName.Text = Localizer.Localize(achName);
        GameObject pIc = Instantiate(pIcon) as GameObject;
        pIc.transform.parent = achIconParent.transform;
        pIc.transform.localPosition = Vector3.zero;
    }
}
