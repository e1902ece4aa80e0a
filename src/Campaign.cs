/*
 * Updates one campaign mission button. The indexed button's MissionInfo gets the progress text,
 * then either a red score or a marked line and a played animation.
 */
using UnityEngine;
using System.Collections.Generic;

public class Campaign : MonoBehaviour
{

    public List<UIButton> missions;
	
	string animName = "Anim_PulseCampaignPoint";
	
	public void setMissionProgress(int missionNo,string progress,bool isAvaliable)
	{
		// missionNo indexes the missions list directly, so it must be from 0 to Count - 1.
		MissionInfo mInfo = missions[missionNo].GetComponent(typeof(MissionInfo)) as MissionInfo;
		
		if (!isAvaliable) // mission is not processed.
		{
			mInfo.lbl_Score.color = Color.red;
		}
		else			 // mission is Ok
		{
			
			mInfo.setLineAvaliable();
			missions[missionNo].animation.Play();
		}
		mInfo.lbl_Score.Text = progress;
	}
}
