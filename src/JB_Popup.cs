/*
 * Hosts three selection panels inside one popup and shows one at a time by moving transforms
 * rather than toggling objects. Start records each panel's editor position as its shown spot and a
 * point 10000 units to the left as its hidden spot, then hides all three, so the setters give
 * correct positions only after Start has run. Each panel setter also stores itself in OnSet,
 * letting a background tap call that setter with false to close the panel opened last before the
 * whole popup returns to its starting position.
 */
using UnityEngine;

public class JB_Popup : MonoBehaviour {
	
	private delegate void dOnSet ( bool isVisible ) ;
	private dOnSet OnSet ;
	
	private Vector3	mapSelectHidePos;
	private Vector3	mapSelectShowPos;
	private Vector3	playerSelectHidePos;
	private Vector3	playerSelectShowPos;
	private Vector3	matchTypeSelectHidePos;
	private Vector3	matchTypeSelectShowPos;
	private Vector3 hidePos;
	private Vector3 showPos;
	
	/// <summary>
	/// Enlarges G1, G2 and G3 by a quarter in Awake when the HUD is in mobile mode.
	/// </summary>
	private Vector3 scaleVector = new Vector3( 1.25f , 1.25f , 1.25f );
		
	
	public GameObject mapSelect;
	public GameObject playerNoSelect;
	public GameObject matchTypeSelect;
	
	public UIButton btn_Bgr;
	
	public GameObject G1;
	public GameObject G2;
	public GameObject G3;
	
	private void Awake()
	{		
		if ( btn_Bgr != null ) {
			btn_Bgr.SetInputDelegate( OnBtn_Bgr_Input );
		}		
		
		if( GfxSettings.HudMode == eHudMode.mobile ) 
		{
			G1.transform.localScale = scaleVector;
			G2.transform.localScale = scaleVector;
			G3.transform.localScale = scaleVector;
		}
		
	}	
	
	
	// Use this for initialization
	void Start () {		
		btn_Bgr.renderer.material.color = new Color( .1f , .1f , .1f , .2f );
		
		mapSelectHidePos = mapSelect.transform.localPosition		+ Vector3.left *10000;
		mapSelectShowPos = mapSelect.transform.localPosition;
		playerSelectHidePos = playerNoSelect.transform.localPosition + Vector3.left *10000;
		playerSelectShowPos = playerNoSelect.transform.localPosition;
		matchTypeSelectHidePos = matchTypeSelect.transform.localPosition + Vector3.left *10000;
		matchTypeSelectShowPos = matchTypeSelect.transform.localPosition;
		hidePos = gameObject.transform.localPosition;
		// The shown popup sits at x 0 and z -10 but keeps its original height, while its starting
		// position doubles as the hidden one.
		showPos = new Vector3( 0 , gameObject.transform.localPosition.y , -10f )  ;
		setMapSelect			( false );
		setPlayerNoSelect		( false );
		setMatchTypeSelect		( false );
	}
	
	public void setMapSelect			( bool isVisible ) {
		OnSet = setMapSelect;
		mapSelect.transform.localPosition = isVisible ? mapSelectShowPos : mapSelectHidePos;
	}
	
	public void setPlayerNoSelect		( bool isVisible ) {
		OnSet = setPlayerNoSelect;
		playerNoSelect.transform.localPosition = isVisible ? playerSelectShowPos : playerSelectHidePos;
		
	}
	public void setMatchTypeSelect		( bool isVisible ) {
		OnSet = setMatchTypeSelect;
		matchTypeSelect.transform.localPosition = isVisible ? matchTypeSelectShowPos : matchTypeSelectHidePos;		
	}
	
	public void setPopup				( bool isVisible ) {		
		gameObject.transform.localPosition = isVisible ? showPos : hidePos;
	}
	
	
	public void OnBtn_Bgr_Input ( ref POINTER_INFO ptr ) {	
		if ( ptr.evt != POINTER_INFO.INPUT_EVENT.TAP )	{
			return;
		}
		
		// OnSet is null before any setter has run and after each background tap, so a second tap
		// only hides the popup itself.
		if ( OnSet != null ) {
			OnSet( false );
		}
		OnSet = null;
		setPopup( false );		
	}
}
