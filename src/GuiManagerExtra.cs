/*
 * Publishes this object's camera as the static GUI camera and allows autorotation only between the
 * two landscape orientations. It broadcasts OnLayoutChanged down its hierarchy whenever the screen
 * size changes.
 */
using UnityEngine;

public class GuiManagerExtra : MonoBehaviour {
	private int lastScreenWidth;
	private int lastScreenHeight;
	public static Camera guiCam = null;
	
	// Use this for initialization
	public void Awake () {
		guiCam = this.gameObject.camera;
		
		Screen.autorotateToLandscapeLeft 			= true;
		Screen.autorotateToLandscapeRight 			= true;
		Screen.autorotateToPortrait 				= false;
		Screen.autorotateToPortraitUpsideDown 		= false;
		Screen.orientation 							= ScreenOrientation.AutoRotation;
		
	}
	
	// Update is called once per frame
	void Update () {
		// Both fields start at zero, so the first Update normally broadcasts once.
		if (Screen.width != lastScreenWidth || Screen.height != lastScreenHeight){
	     	lastScreenWidth = Screen.width;
			lastScreenHeight = Screen.height;
			BroadcastMessage("OnLayoutChanged",SendMessageOptions.DontRequireReceiver);
		}
	}
	
	
}
