/*
 * Map picker for match setup. setMaps clones the map previews for a player count into radio-button
 * slots. Choosing a slot or the any-map button writes the map name into the static SELECTEDMAP and
 * fires OnMapSelected. With isMoveNeeded the panel is hidden by parking it far off to the side,
 * and it returns for counts above one.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapSelect : MonoBehaviour {
	
	static public string SELECTEDMAP = string.Empty;
	private List<GameObject> lPS_Maps;
    public List<UIRadioBtn> lRBtn_MapSlots;
    public List<GameObject> lPpS_2p;
    public List<GameObject> lPpS_3p;
    public List<GameObject> lPpS_4p;
	public delegate void dOnMapSelected();
	public dOnMapSelected OnMapSelected;
    public SpriteText lbl_Maps; 
    public UIRadioBtn rBtn_AnyMap;
    private Vector3 mapPicPos = new Vector3(0f, 0f, -1f);
    public bool isMoveNeeded = true; 
	/// <summary>
	/// Captured in Awake before any parking, so it holds the position the panel had before it was
	/// first moved.
	/// </summary>
	private Vector3 originalPos;
	/// <summary>
	/// Starts at zero, so a first call with 0 returns without building anything.
	/// </summary>
	private int prevPlayerNo;
	
	void Awake(){
		lPS_Maps = new List<GameObject>();
        originalPos = gameObject.transform.localPosition;

        if(isMoveNeeded)
            gameObject.transform.localPosition = new Vector3(-10000, 0, -1);

        foreach (UIRadioBtn rb in lRBtn_MapSlots)
        {
            rb.SetValueChangedDelegate(OnRBtn_Item_ValueChanged);
        }

        if (rBtn_AnyMap != null)
            rBtn_AnyMap.SetValueChangedDelegate(OnRBtn_Item_ValueChanged);
	}
	
	public void setMaps(int playerNo){
		if(prevPlayerNo == playerNo){
			return; // no change
		} else prevPlayerNo = playerNo;
		
		// With isMoveNeeded, one player parks the panel and keeps the old clones. Without it, 1
		// falls through to the 4-player list, like every count above 3.
		if(isMoveNeeded && playerNo == 1){
			gameObject.transform.localPosition = new Vector3(-10000, 0, -1);
		} else {
			if(isMoveNeeded)
				gameObject.transform.localPosition = originalPos;
			
			foreach (GameObject go in lPS_Maps){
				Destroy(go);
			}
	        lPS_Maps.Clear();
	        List<GameObject> list;
	
	        if(playerNo == 2){
                list = lPpS_2p;
                lbl_Maps.Text = Localizer.Localize("Label_2PlayerMaps");
	        }
	        else if(playerNo == 3){
	            list = lPpS_3p;
	            lbl_Maps.Text = Localizer.Localize("Label_3PlayerMaps");
	        }
	        else{
	            list = lPpS_4p;
	            lbl_Maps.Text = Localizer.Localize("Label_4PlayerMaps");
	        }
	
	        if (list != null)
	        {
	            // Slot j receives prefab j, so lRBtn_MapSlots needs at least as many entries as
	            // the chosen list. For example, three 2-player prefabs fill slots 0 to 2, and
	            // later slots stay empty.
	            for (int j = 0; j < list.Count; j++)
	            {
	                GameObject tempGO = Instantiate(list[j]) as GameObject;
	                tempGO.transform.parent = lRBtn_MapSlots[j].gameObject.transform;
	                tempGO.transform.localPosition = mapPicPos;
                    // Instantiate appends "(Clone)" to the name, so restoring the prefab name
                    // keeps SELECTEDMAP and setToMap matching the plain map name.
                    tempGO.name = list[j].name;
                    if (GfxSettings.HudMode == eHudMode.mobile) tempGO.transform.localScale = Vector3.one;
	                lPS_Maps.Add(tempGO);
	            }
	        }
			
			if(rBtn_AnyMap != null) {
				rBtn_AnyMap.Value = true;
				SELECTEDMAP = "Any";
			}
			else {
				// Without an any-map button the first slot is selected, which needs at least one
				// clone.
				lRBtn_MapSlots[0].Value = true;
				SELECTEDMAP = lPS_Maps[0].name;
			}
		}
	}

    public void setToMap(string selectedMapName)
    {
        for (int i = 0; i < lPS_Maps.Count; i++)
        {
            PackedSprite cPS = lPS_Maps[i].GetComponent<PackedSprite>();
            // A component's name is its GameObject's name, here the restored prefab name.
            if (cPS.name == selectedMapName)
            {
                SELECTEDMAP = selectedMapName;

                lRBtn_MapSlots[i].Value = true;
                break;
            }
        }
    }
	
	public void OnRBtn_Item_ValueChanged(IUIObject obj)
    {
        UIRadioBtn selectedRBtn = obj as UIRadioBtn;

        // Deselection events return here, so only the button being turned on updates the
        // selection.
        if (!selectedRBtn.Value)
            return;

		if (selectedRBtn == rBtn_AnyMap && selectedRBtn.Value){
			SELECTEDMAP = "Any";
			if(OnMapSelected != null) OnMapSelected();
		} else {
	        for (int i = 0; i < lRBtn_MapSlots.Count; i++)
	        {
	            // A slot with no clone behind it is ignored, which leaves SELECTEDMAP unchanged.
	            if (lRBtn_MapSlots[i] == selectedRBtn && i < lPS_Maps.Count)
	            {
					SELECTEDMAP = lPS_Maps[i].name;
					if(OnMapSelected != null){
						OnMapSelected();
					}
	                break;
	            }
	        }
		}
    }
}
