/*
 * Shows up to four player slots as prefab indicators and passes exit button taps to the
 * OnExitPressed callback, if one is set. Awake creates the four-slot array and lists the empty,
 * filled and ready prefabs in that order, because eRoomFinderSlot values index that array and the
 * two orders must match.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoomFinderGui : MonoBehaviour
{
    public UIButton btn_Exit;

    // Prefabs
    public GameObject pPs_EmptyIndicator;
    public GameObject pPs_Filled;
    public GameObject pPs_Ready;

    public List<GameObject> aSlotParents;
    private GameObject[] aSlots;
    private GameObject[] aRoomFinderPrefabs;

    public delegate void dOnExitPressed();
    public dOnExitPressed OnExitPressed;

    void Awake()
    {
        btn_Exit.SetInputDelegate(OnBtn_Exit_Input);

        aSlots = new GameObject[4];
        aRoomFinderPrefabs = new GameObject[] { pPs_EmptyIndicator, pPs_Filled, pPs_Ready };
    }


    /// <summary>
    /// Destroys the slot's old indicator and puts a new instance of the chosen prefab at its
    /// parent's origin. Ids past either the parent list or the four slots are ignored, and filled
    /// or ready indicators are scaled to 1.3.
    /// </summary>
    public void setSlot(int slotId, eRoomFinderSlot what)
    {
        if (slotId >= aSlotParents.Count || slotId >= aSlots.Length) 
            return;

        Destroy(aSlots[slotId]);
        aSlots[slotId] = Instantiate(aRoomFinderPrefabs[(int)what]) as GameObject;
        aSlots[slotId].transform.parent = aSlotParents[slotId].transform;
        aSlots[slotId].transform.localPosition = Vector3.zero;

        if (what == eRoomFinderSlot.empty)
            aSlots[slotId].transform.localScale = new Vector3(1f, 1f, 1f);
        else
            aSlots[slotId].transform.localScale = new Vector3(1.3f, 1.3f, 1f);
        
    }

    public void OnBtn_Exit_Input(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.TAP:
                if(OnExitPressed != null)
                {
                    OnExitPressed();
                }
                break;
        }
    }
 

}
