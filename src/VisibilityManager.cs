/*
 * Shows or hides five top-level UI nodes by a bit mask, through a lazily created shared instance.
 * The constructor looks each node up by name once. Setting VisibilityMask moves every found node
 * whose bit is set to the origin and the rest to x = -10000. For example, a mask of 10 (2 | 8)
 * shows the ingame HUD and menu and hides the others.
 */
using UnityEngine;
using System.Collections.Generic;

public class VisibilityManager 
{
	private Dictionary<int, UnityEngine.GameObject> dNodes;
	
	/// <summary>
	/// Each value is a single bit and also serves as the node's dictionary key.
	/// </summary>
	public static int vINGAME_HUD = 2;
	public static int vTUTORIAL_WINDOW = 4;
	public static int vINGAME_MENU = 8;
	public static int vCAMPAIGN_WINDOWS = 16;
	public static int vMULTI_RESULT = 32;
	
	private int visibilityMask;
	
	private static Vector3 BASEPOS = new Vector3(0,0,0);
	private static Vector3 HIDEPOS = new Vector3(-10000,  0, 0);
	
	private static VisibilityManager instance = null;
	public static VisibilityManager Instance 
	{
		get
		{
			if ( instance == null )
			{
				instance = new VisibilityManager();
			}
			
			return instance;
		}
	}
	
	public VisibilityManager()
	{
		dNodes = new Dictionary<int, UnityEngine.GameObject>();
		dNodes.Add(vINGAME_HUD, UnityEngine.GameObject.Find("IngameScreen"));
		dNodes.Add(vTUTORIAL_WINDOW, UnityEngine.GameObject.Find("TutorialNode"));
		dNodes.Add(vINGAME_MENU, UnityEngine.GameObject.Find("IngameMenu"));
		dNodes.Add(vCAMPAIGN_WINDOWS, UnityEngine.GameObject.Find("CampaignWindowsNode"));
		dNodes.Add(vMULTI_RESULT, UnityEngine.GameObject.Find("MultiResultsNode"));
	}
	
	public int VisibilityMask
	{
		get { return visibilityMask; }
		set 
		{ 
			visibilityMask = value;
			setVisibilities();
		}
	}
	
	public void setVisibilities()
	{
		foreach(int nodeID in dNodes.Keys)
		{
			// Nodes not found at construction are skipped.
			if(dNodes[nodeID]!=null)
				moveObjects(dNodes[nodeID], (visibilityMask & nodeID) != 0);
		}
	}
	
	/// <summary>
	/// Toggles the renderers on the object and all its descendants instead of moving it.
	/// </summary>
	public void setObjectRecursive(UnityEngine.GameObject toSet, bool state)
	{
		if(toSet!=null)
		{
			UnityEngine.Renderer rend = toSet.gameObject.GetComponent<UnityEngine.Renderer>();
	
			if(rend != null)
				rend.enabled = state;
			
			if(toSet.transform.childCount > 0)
			{
				for(int i=0; i<toSet.transform.childCount; i++)
				{
					setObjectRecursive(toSet.transform.GetChild(i).gameObject, state);
				}
			}
		}
	}
	
	public void moveObjects(UnityEngine.GameObject toSet, bool isVisible)
	{
		toSet.transform.localPosition = isVisible ? BASEPOS: HIDEPOS;
	}

	public void removeInstance()
	{
		// The next Instance access builds a new manager and repeats the name lookups.
		instance = null;
	}
	
}
