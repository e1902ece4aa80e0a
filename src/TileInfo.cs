/*
 * Shows one tile's floating overlay: a walker label with a crown, a shell label, a tile height
 * sprite and a short-lived money popup. Each element is anchored to a world point set by
 * setTilePositions. It is placed by projecting that point through the shared main camera to screen
 * space and back through renderCam. The got* flags and tileHeight decide which elements
 * positionInfos moves, so empty labels and an inactive height sprite are left where they are.
 * positionInfos must run after position or content changes; setTileHeight calls it itself.
 */
using UnityEngine;

public class TileInfo : MonoBehaviour 
{
	public SpriteText lbl_WalkerInfo;
	public SpriteText lbl_ShellInfo;

	public PackedSprite pS_Crown;
	public PackedSprite pS_TileHeight;

	public UnityEngine.GameObject FlyingMoneyContainer;

	public UnityEngine.Camera renderCam;
	
	private UnityEngine.GameObject flyingMoney;
	
	//categorize info to be able to remove blank-infos in positionInfo

	private bool gotWalkerInfo;
	private bool gotShellInfo;
	private bool gotFlyingMoney;

	/// <summary>
	/// Shared by every instance and assigned from Camera.mainCamera in TileInfosModule.Awake.
	/// </summary>
	public static UnityEngine.Camera mainCam;

	private UnityEngine.Vector3 tilePos;
	private UnityEngine.Vector3 walkerPos;
	private UnityEngine.Vector3 shellPos;
	private Vector3 scaleVector = new Vector3(2,2,1);
	
	private Transform lblWalkerTransform;
	private Transform lblShellTransform;
	private Transform flyingMoneyTransform;
	private Transform tileHeightTransform;

	private int tileHeight = -1;
	
	void Awake()
	{
		lblWalkerTransform = lbl_WalkerInfo.transform;
		lblShellTransform = lbl_ShellInfo.transform;
		tileHeightTransform = pS_TileHeight.transform;

		// Mobile HUD mode doubles the label size and selects the larger pulse clip; animName must
		// be set here before Start plays it.
		if(GfxSettings.HudMode == eHudMode.mobile)
		{
			lblWalkerTransform.localScale = scaleVector;
			lblShellTransform.localScale = scaleVector;
			pS_Crown.gameObject.transform.localScale = Vector3.one;
			tileHeightTransform.gameObject.transform.localScale = new Vector3(1.35f, 1.35f, 1);
			animName = animBig;
		}
		else
			animName = anim;
	}
	
	string anim = "Anim_LblScale";
	string animBig = "Anim_LblScaleBig";
	string animName;

	void Start ()
	{
		// A render queue one lower draws the labels and crown before the tile height sprite.
		lbl_WalkerInfo.renderer.material.renderQueue = pS_TileHeight.renderer.material.renderQueue-1;
		lbl_ShellInfo.renderer.material.renderQueue = pS_TileHeight.renderer.material.renderQueue-1;
		pS_Crown.renderer.material.renderQueue = pS_TileHeight.renderer.material.renderQueue-1;

		// Height 0 deactivates the height sprite at startup.
		setTileHeight(0);
		lbl_WalkerInfo.gameObject.animation.Play(animName);
	}
	
	//info calls
	public void setWalkerInfo(string info, bool isMaxed)
	{
		
		// Null or empty text clears the flag, so positionInfos stops moving this label.
		if(info == null || info == string.Empty )
			gotWalkerInfo = false;
		else 
			gotWalkerInfo = true;
		
		
		lbl_WalkerInfo.Text = info;
		pS_Crown.gameObject.renderer.enabled = isMaxed;
	}
	
	public void setWalkerInfo(string info, bool isPulse, bool isMaxed, bool isRed)
	{
		setWalkerInfo(info, isMaxed);
		
		if(isPulse)
		{
			lbl_WalkerInfo.gameObject.animation.Play(animName);
		}
		
		pS_Crown.gameObject.renderer.enabled = isMaxed;
		
		// Crown color is only changed while maxed: red if isRed, otherwise white.
		if(isMaxed)
			pS_Crown.gameObject.renderer.material.color = isRed ? Color.red : Color.white;
	}
	
	public void setShellInfo(string info)
	{
		if(info == null || info == string.Empty )
			gotShellInfo = false;
		else 
			gotShellInfo = true;
		
		lbl_ShellInfo.Text = info;
	}
	
	public void setShellInfo(string info, bool isPulse)
	{
		setShellInfo(info);
		
		if(isPulse)
		{
			lbl_ShellInfo.gameObject.animation.Play(animName);
		}
	}
	
	public void addFlyingMoney(int amount, UnityEngine.GameObject pFlyingMoney)
	{
		// Only one popup exists at a time; the previous one is removed immediately rather than at
		// the end of the frame.
		if(flyingMoney != null)
			DestroyImmediate(flyingMoney);
		
		flyingMoney = Instantiate(pFlyingMoney) as UnityEngine.GameObject;
		flyingMoney.transform.parent = FlyingMoneyContainer.transform;
		flyingMoney.transform.localPosition = Vector3.zero;
		
		gotFlyingMoney = true;
		
		flyingMoney.GetComponentInChildren<SpriteText>().Text = amount.ToString();
		// AnimKiller calls back when its animation finishes, which destroys the popup and clears
		// the flag.
		flyingMoney.GetComponent<AnimKiller>().OnAnimFinished = deleteFlyingMoney;
		
		flyingMoneyTransform = flyingMoney.transform;
	}
	
	public void deleteFlyingMoney()
	{
		if(flyingMoney != null)
			Destroy(flyingMoney);
		
		gotFlyingMoney = false;
	}
	
	public void setTilePositions(UnityEngine.Vector3 tilePos, UnityEngine.Vector3 walkerPos, UnityEngine.Vector3 shellPos)
	{
		// Anchors are raised: the tile by 2 units, and the walker and shell by 10.
		this.tilePos = tilePos + new Vector3(0,2,0);
		this.walkerPos = walkerPos + new Vector3(0,10,0);
		this.shellPos = shellPos + new Vector3(0,10,0);
	}
	
	public void positionInfos()
	{
		//WARNING !!!!
		//if info got moved by local z axis, dont forget to switch positions of walkerPos and shellPos !
		
		if(gotWalkerInfo)
		{
			// The screen point keeps the main camera's depth in z, which ScreenToWorldPoint uses
			// as the distance from renderCam.
			Vector3 scrPos = mainCam.WorldToScreenPoint(walkerPos);
			lblWalkerTransform.position = renderCam.ScreenToWorldPoint(scrPos);
		}
		if(gotShellInfo)
		{
			Vector3 scrPos = mainCam.WorldToScreenPoint(shellPos);
			lblShellTransform.position = renderCam.ScreenToWorldPoint(scrPos);
		}
		if(gotFlyingMoney && flyingMoney != null)
		{
			Vector3 scrPos = mainCam.WorldToScreenPoint(tilePos);
			flyingMoneyTransform.position = renderCam.ScreenToWorldPoint(scrPos);
		}
		// Heights below 1 leave the sprite inactive, so it isn't moved.
		if(tileHeight > 0)
		{
			Vector3 scrPos = mainCam.WorldToScreenPoint(tilePos);
			tileHeightTransform.position = renderCam.ScreenToWorldPoint(scrPos);
		}
	}

	public void setTileHeight(int tileHeight)
	{
		this.tileHeight = tileHeight;

		// Heights below 1 deactivate the sprite and its children; any other height shows it and
		// selects the matching sprite state.
		if(tileHeight<1)
		{
			pS_TileHeight.gameObject.SetActiveRecursively(false);
		}
		else
		{
			pS_TileHeight.gameObject.SetActiveRecursively(true);
			pS_TileHeight.SetState(tileHeight);
		}

		// Repositions right away so a newly shown height sprite appears at the tile.
		positionInfos();
	}

	public void LookAtCam()
	{
		positionInfos();
	}
}
