/*
 * Runs the room screen: a ready toggle that disables itself on tap and calls OnReadyPressed,
 * labels for a description and the time left, and a map picture chosen by name.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoomGui : MonoBehaviour
{
    public UIStateToggleBtn tBtn_Ready;
    public SpriteText lbl_Desc;
    public SpriteText lbl_TimeLeft;
    public GameObject MapPicparent;
    public List<GameObject> lMapPics;
    private GameObject mapPic;

    public delegate void dOnReadyPressed();
    public dOnReadyPressed OnReadyPressed;

    void Awake()
    {
        tBtn_Ready.SetInputDelegate(OnTBtn_Ready_Input);
    }

    void Start()
    {
        tBtn_Ready.Text = Localizer.Localize("Label_Ready");
    }

    public void SetTime(int time)
    {
        lbl_TimeLeft.Text = string.Format("{0}", time);
    }

    public void setDesc(string s)
    {
        lbl_Desc.Text = s;
    }

    /// <summary>
    /// Destroys the current picture, then clones the first lMapPics entry whose name equals mapName
    /// under MapPicparent at z = -1. When nothing matches it logs a warning and no picture is
    /// shown.
    /// </summary>
    public void setMapPic(string mapName)
    {
        Destroy(mapPic);

        foreach(GameObject go in lMapPics)
        {
            if(go.name == mapName)
            {
                mapPic = Instantiate(go) as GameObject;
                mapPic.transform.parent = MapPicparent.transform;
                mapPic.transform.localPosition = new Vector3(0, 0, -1);
                return;
            }
        }
        Debug.LogWarning(string.Format("No GameObject found for map '{0}'", mapName));
    }

    public void OnTBtn_Ready_Input(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.TAP:
                // Disabled on the first tap, so further taps stop reaching the callback.
                tBtn_Ready.controlIsEnabled = false;
                if(OnReadyPressed != null)
                    OnReadyPressed();
                break;
        }
    }
}
