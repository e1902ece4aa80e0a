/*
 * Creates the how-to-play screen under the GUI camera and loads the MainMenu scene when it reports
 * back.
 */
using UnityEngine;

public class HowToPlayBase : MonoBehaviour {
	public GameObject pHTP;
	private HowToPlay htp;
	public GameObject GuiCam;

	void Awake() {
		htp = ((GameObject)Instantiate(pHTP)).GetComponent<HowToPlay>();
		htp.transform.parent = GuiCam.transform;
		htp.transform.localPosition = Vector3.zero;
		htp.OnBackTap = Back;
	}
	
	void Back() {
		Application.LoadLevel("MainMenu");
	}
	
	void Start () {
		GfxSettings.DragThreshold();
	}
}
