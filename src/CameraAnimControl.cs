/*
 * Moves a Unity camera along animated camera paths, shakes it and pans it toward tiles, all from
 * Update. Each frame it aims at the parent position plus lookAtAdd. If no auto-zoom or start
 * animation runs, it scrubs the path to ZoomLevel. While a path animation plays, the camera
 * follows the path's "Camera" node. When the start animation stops, it unpauses the turn timer and
 * raises OnCameraAnimEnded. Shake effects offset the parent from startAnimPos, and tile moves lerp
 * the parent. Every call that moves the parent while shaking must also update startAnimPos, or the
 * shake would snap the parent back.
 */
using UnityEngine;

/// <summary>
/// Signature of OnCameraAnimEnded, which Update raises when the start-game path animation stops
/// playing while not paused.
/// </summary>
public delegate void OnCameraAnimEndedDelegate(CameraAnimControl sender);

[RequireComponent( typeof ( Camera ) )]
public class CameraAnimControl : MonoBehaviour {

	#region members

	/// <summary>
	/// Node named "Camera" found inside the active path animation; its position plus the parent
	/// position becomes the camera position. Null means no path animation is active.
	/// </summary>
	public Transform cameraPathNode;
    /// <summary>
    /// Its world position, scaled by CameraShakeMultiplier, is the shake offset added to
    /// startAnimPos.
    /// </summary>
    public Transform animationsNode;
	
	public Vector3 lookAtAdd = new Vector3();
	/// <summary>
	/// Set to 1 when a shake starts and falls linearly to 0 during a fade-out.
	/// </summary>
	float CameraShakeMultiplier = 1.0f;

	/// <summary>
	/// Parent position the shake offset is added to, and restored when the shake ends.
	/// </summary>
	Vector3 startAnimPos = new Vector3();

	private float CameraShakeMultiplierAtStartOfFadeOut;
	private bool CameraShakeFadeOut;
	/// <summary>
	/// Reset to 0.3 whenever a shake ends, so a duration passed to StopAnimation holds only for the
	/// current shake.
	/// </summary>
	public float CameraShakeFadeOutDuration = 0.3f;

	private bool CameraShaking = false;
	/// <summary>
	/// Time.time when the shake or its fade-out began; the fade-out measures elapsed time from
	/// here.
	/// </summary>
	private float CameraShakeTime = 0;

    private string CurrentAnimation;
    public bool UseVibrate = true;

	public event OnCameraAnimEndedDelegate OnCameraAnimEnded;

	public static CameraAnimControl Instance
	{
		get;set;
	}

	TurnTimer Timer{
		get;set;
	}


	public bool WholeSceneCamera { get; set; }

	/// <summary>
	/// Reflects only the start-game animation, not shakes, zoom or tile moves.
	/// </summary>
	public bool IsInAnimation
	{
		get { return IsInStartCamAnim; }
	}
	
	
	#endregion
		
	#region inherited

    void Awake()
    {
        Instance = this;
        // Takes the first TurnTimer found, so the scene must contain at least one or indexing the
        // empty array throws.
        Timer = FindSceneObjectsOfType(typeof(TurnTimer))[0] as TurnTimer;

        // On this screen size the main camera and the AMCam child both start at a field of view of
        // 55, which Update later raises toward 70 as zoom grows.
        if (GfxSettings.ScreenSize == eSize.iPhone4s_Ultra)
        {
            Camera.mainCamera.fieldOfView = 55;
            AMCam = GetChild(this.transform, "AMCam").gameObject.GetComponent<Camera>();
            AMCam.fieldOfView = 55;
        }
    }
	
	#endregion

    private bool isPaused = false;
    /// <summary>
    /// Pausing also blocks Update from treating the stopped path as finished, so the start
    /// animation is not ended while paused.
    /// </summary>
    public bool IsPaused
    {
        get
        {
            return isPaused;
        }
        set
        {
            if (isPaused == value)
            {
                return;
            }

            isPaused = value;

            if (cameraPathNode != null)
            {
                if (IsPaused)
                {
                    cameraPathNode.root.animation.Stop();
                }
                else
                {
                    cameraPathNode.root.animation.Play();
                }
            }
        }
    }

	#region start cam anim

    public bool IsInStartCamAnim { get; private set; }
    protected bool IsStartCamAnimResetted { get; set; }
    protected bool IsStartCamAnimResetInProgress { get; set; }
    protected int StartCamAnimResetFrameCount { get; set; }

    /// <summary>
    /// A time in seconds on the path animation; Update freezes the path at this time, and ZoomLevel
    /// / ZoomAnimLength gives the zoom fraction used for field of view and screen margins.
    /// </summary>
    public float ZoomLevel { get; set; }

    public float ZoomAnimLength { get; set; }
	/// <summary>
	/// Set by ToggleCamera so the path plays at its own speed; while false, Update keeps scrubbing
	/// to ZoomLevel.
	/// </summary>
	public bool AutoZoom { get; set; }
	private Camera AMCam;

	void Update(){
		
		camera.transform.LookAt(this.transform.parent.position+lookAtAdd);

		// do manual zoom if available
		if(cameraPathNode!=null && AutoZoom==false && IsInStartCamAnim==false) {
			// SetAnimTime sets speed 0, so Play leaves the path frozen yet still "playing". That
			// lets the follow branch below copy the node position.
			SetAnimTime(ZoomLevel);
			if(!cameraPathNode.root.animation.isPlaying) cameraPathNode.root.animation.Play();
			
			if(GfxSettings.ScreenSize == eSize.iPhone4s_Ultra){
				// Example: ZoomLevel 1 with ZoomAnimLength 2 gives a field of view of Lerp(55, 70,
				// 0.5) = 62.5.
				Camera.mainCamera.fieldOfView = AMCam.fieldOfView = Mathf.Lerp(55,70,ZoomLevel/ZoomAnimLength);
			}
		}
		
		
		// do an update frame to leave enough time to resize all stuff
        if (IsStartCamAnimResetInProgress)
        {
            // Pre-increment ends the wait on the sixth frame. Restoring speed 1 then lets the last
            // 0.1 s play out, so the path stops and the end-of-animation branch below runs.
            if (++StartCamAnimResetFrameCount > 5)
            {
                IsStartCamAnimResetInProgress = false;
                if (cameraPathNode != null)
                {
                    foreach (AnimationState anim in this.cameraPathNode.root.animation)
                    {
                        anim.speed = 1.0f;
                    }
                }
            }
        }

        if (cameraPathNode != null)
        {
            if (cameraPathNode.root.animation.isPlaying)
            {
                // The path node gives an offset from the parent, so parent moves from shakes and
                // tile pans carry the camera along.
                this.camera.transform.position = this.cameraPathNode.position + this.transform.parent.position;
                this.camera.transform.LookAt(this.transform.parent.position + lookAtAdd);                
            }
            else
            {
                if (!IsPaused && IsInStartCamAnim)
                {
                    IsInStartCamAnim = false;
                    // Clearing the path stops both manual zoom and path following until
                    // SetAnimation is called again.
                    this.cameraPathNode = null;
                    // PlayStartCameraAnim paused the timer; only non-multiplayer games resume it
                    // here.
                    if (NativeWrapper.CurrentGameType != GameType.Multi) TurnTimer.IsPaused = false;

                    // Remove clouds gameObjects
                    Destroy( GameObject.Find("Clouds_high") );
                    Destroy( GameObject.Find("Clouds_highlower") );

                    if (OnCameraAnimEnded != null)
                    {
                        OnCameraAnimEnded(this);
                    }
                }
            }
        }

        if (CameraShaking)
        {
            AnimationState animState = animationsNode.animation[CurrentAnimation];
            // Starts the fade once the remaining clip time is no more than the fade duration.
            // Example: a length of 1.0 and a duration of 0.3 start the fade at time 0.7.
            if (!CameraShakeFadeOut && animState.time + CameraShakeFadeOutDuration >= animState.length)
            {
                StopAnimation(CameraShakeFadeOutDuration);
            }

            if (CameraShakeFadeOut)
            {
                if (Time.time - CameraShakeTime > CameraShakeFadeOutDuration)
                {
                    CameraShakeFadeOut = false;
                }
                else
                {
                    float multiplier = 0.0f;
                    float elapsedTime = Time.time - CameraShakeTime;

                    if (CameraShakeFadeOutDuration != 0)
                    {
                        // Linear fall from the starting multiplier. Example: start 1, duration 0.3
                        // and elapsed 0.15 give 0.5. A zero duration leaves the multiplier at 0.
                        multiplier = CameraShakeMultiplierAtStartOfFadeOut - (CameraShakeMultiplierAtStartOfFadeOut / CameraShakeFadeOutDuration) * elapsedTime;
                    }

                    CameraShakeMultiplier = multiplier;
                }
            }

            if (animationsNode != null && animationsNode.animation != null && animationsNode.animation.isPlaying)
            {
                // Vibrates on every frame the effect animation is playing, as long as both
                // switches allow it.
                if (this.UseVibrate && GfxSettings.Vibrate)
                {
                    iPhoneUtils.Vibrate();
                }

                this.transform.parent.position = startAnimPos + animationsNode.position * CameraShakeMultiplier;
            }
            else
            {
                // When the effect animation stops, this restores the base position and resets
                // duration, shake flag and vibration to their defaults.
                this.transform.parent.position = startAnimPos;
                CameraShakeFadeOutDuration = 0.3f;
                CameraShaking = false;
                UseVibrate = true;
            }
        }
		
		
		
		if ( TileCurrentTime > 0 )
		{
			// TileCurrentTime drops from 1 by TileMoveTimeFactor per second inside the expression,
			// so the Lerp parameter runs from 0 to 1. Lerp clamps, so the overshoot on the last
			// frame lands exactly on the target.
			this.transform.parent.position = Vector3.Lerp( TileStartPos, TileTargetPosition, 1.0f- (TileCurrentTime -= Time.deltaTime * TileMoveTimeFactor));
		    if(CameraShaking) {
		       // Keeps the shake base on the moving position, so a shake during a pan is not
		       // pulled back to the old spot.
		       startAnimPos = this.transform.parent.position;
		    }
		}
		
	}

    public void SetPosition(Vector3 pos)
    {
        this.transform.parent.position = pos;

        if (CameraShaking)
        {
            startAnimPos = this.transform.parent.position;
        }
    }

	#endregion
		
	#region pan out animation

	/// <summary>
	/// Flips WholeSceneCamera. It loads "camera_out" only if no path is active, takes that path's
	/// first clip length as the zoom range and applies speed. An Animation named "camera_out" must
	/// exist in the scene, since GetAnimation returns null otherwise.
	/// </summary>
	public void ToggleCamera(int speed){
		WholeSceneCamera = !WholeSceneCamera;
		if(cameraPathNode == null) SetAnimation("camera_out");
		ZoomAnimLength = GetFirstAnimLength();
		SetAnimSpeed(speed);
		Animation anim = GetAnimation("camera_out");
		anim.Play();
		AutoZoom=true;
	}
	
	#endregion
		
	#region TileMove

	 #region members
	 
    float TileCurrentTime = 0.0f;
    
    Vector3 TileTargetPosition = new Vector3();

	Vector3 TileStartPos = new Vector3();
    
    /// <summary>
    /// With a value of 5 a tile move lasts 1 / 5 = 0.2 s.
    /// </summary>
    float TileMoveTimeFactor = 5.0f;

	#endregion

    #region methods

    public void MoveToTile(Vector3 tilePos)
    {
        MoveToTile(tilePos, false);
    }
    
	public void MoveToTile(Vector3 tilePos, bool forced)
	{
        // Tiles already inside the central screen square cause no move.
        if (IsVisibleInScreen(tilePos))
        {
            return;
        }

        // Replaces the tile with the world point at the corrected viewport spot; only its x and z
        // are used below.
        tilePos = GetCameraTargetPos(tilePos);
        
        Vector3 dummyVec = new Vector3(tilePos.x, this.transform.parent.position.y, tilePos.z);

        // Distance is measured on the horizontal plane at the parent's height. Unless forced,
        // moves of 55 units or less are ignored.
        if (forced || Vector3.Distance(this.transform.parent.position, dummyVec) > 55.0f)
        {
	        TileStartPos = this.transform.parent.position;

            TileTargetPosition = new Vector3(tilePos.x, TileStartPos.y, tilePos.z);
            TileCurrentTime = 1.0f;
        }
	}

	/// <summary>
	/// Jumps without lerping and keeps the height; a tile move still in progress overwrites this in
	/// Update until it finishes.
	/// </summary>
	public void SetCameraPosition(Vector3 tilePos)
	{
		this.transform.parent.position = new Vector3(tilePos.x, this.transform.parent.position.y, tilePos.z);
        
        if (CameraShaking)
        {
            startAnimPos = this.transform.parent.position;
        }
	}

    public bool IsVisibleInScreen(Vector3 position)
    {
        // The default square grows from 0.3 of the viewport at zoom 0 to 0.55 at full zoom; at
        // half zoom it is 0.425.
        return IsVisibleInScreen(position, 0.3f + (ZoomLevel / ZoomAnimLength) * 0.25f);
    }

    /// <summary>
    /// Returns whether the position lies on screen within the centered square whose share of the viewport
    /// is given by the factor. So in case of factor 0.4 only points up to 0.2 from the center count.
    /// </summary>
    /// <param name="factor">Whole screen = 1, center only = 0</param>
    public bool IsVisibleInScreen(Vector3 position, float factor)
    {
        Vector3 pt = camera.WorldToViewportPoint(position);

        // Turns the share into a margin from each edge. Example: factor 0.3 gives margin 0.35,
        // accepting x and y in [0.35, 0.65].
        factor = Mathf.Clamp01((1.0f - factor) * 0.5f);

        return factor <= pt.x && pt.x <= (1.0f - factor) && factor <= pt.y && pt.y <= (1.0f - factor);
    }

    public Vector3 GetCameraTargetPos(Vector3 position)
    {
        return GetCameraTargetPos(position, 0.3f + (ZoomLevel / ZoomAnimLength) * 0.25f);
    }

    /// <summary>
    /// Returns the camera target position that brings the position back inside the centered square
    /// whose share of the viewport is given by the factor.
    ///</summary>
    /// <param name="factor">Whole screen = 1.0f, center only = 0.0f</param>
    public Vector3 GetCameraTargetPos(Vector3 position, float factor)
    {
        Vector3 pt = camera.WorldToViewportPoint(position);
        
        factor = Mathf.Clamp01((1.0f - factor) * 0.5f);
        
        // correct x/y
        if (pt.x < factor)
        {
            // Each axis outside the margin is moved to the center offset by its overshoot.
            // Example: margin 0.35 and x 0.2 give 0.5 − 0.15 = 0.35.
            pt.x = 0.5f - (factor - pt.x);
        }
        if (pt.x > (1.0f - factor))
        {
            pt.x = 0.5f + pt.x - (1.0f - factor);
        }
        if (pt.y < factor)
        {
            pt.y = 0.5f - (factor - pt.y);
        }
        if (pt.y > (1.0f - factor))
        {
            pt.y = 0.5f + pt.y - (1.0f - factor);
        }

        // The viewport z keeps the original depth, so the result lies at the same distance from
        // the camera.
        return camera.ViewportToWorldPoint(pt);
    }
	
	#endregion

	#endregion

	#region set animation
	public void SetAnimation(string name){
		Animation anim = GetAnimation(name);
		if(anim){
			// Rewinds the previous path so it starts from the beginning when reused.
			if(cameraPathNode!=null) cameraPathNode.root.animation.Rewind();
			cameraPathNode = GetChild(anim.transform, "Camera");

			foreach (AnimationState s in anim)
			{
				// Restores normal speed, since SetAnimTime and ResetStartCameraAnim set it to 0.
				s.speed = 1.0f;
			}
			
			anim.Play();
		}
	}
	
	/// <summary>
	/// Linear search over the Animation components found in the scene; returns the first whose
	/// object name matches, or null.
	/// </summary>
	Animation GetAnimation(string name){
		Object[] obj = FindSceneObjectsOfType(typeof(Animation));
		foreach(Animation a in obj){
			if(a.name == name){
				return a;
			}
		}
		return null;
	}

	/// <summary>
	/// Depth-first search over descendants, last child first; the node itself is never matched.
	/// </summary>
	Transform GetChild(Transform node, string name) 
	{
	    if( node == null )
	        return null;
	    
		int childCount = node.GetChildCount();
		for(int i=childCount-1;i>=0;--i)
		{
			Transform child = node.GetChild(i);
			if(child.name == name) 
			{
				return child;
			}
			Transform ch = GetChild(child,name);
			if ( ch!=null )
				return ch;
		}
		return null;
	}
	#endregion

	#region effect animation
    public void PlayAnimation(string animName)
    {
        PlayAnimation(animName, WrapMode.Once);
    }

    public void PlayAnimation(string animName, WrapMode mode)
    {
        if (animationsNode == null || animationsNode.animation == null)
        {
            return;
        }
        CurrentAnimation = animName;

        // The base position is recorded before playing, so the shake offset is relative to where
        // the parent is now.
        startAnimPos = this.transform.parent.position;

        animationsNode.animation.Play(animName);
        animationsNode.animation.wrapMode = mode;
        CameraShaking = true;
        CameraShakeFadeOut = false;
        CameraShakeMultiplier = 1.0f;
        CameraShakeTime = Time.time;
    }

    /// <summary>
    /// Does not stop the clip; it only starts the multiplier fade from its current value. The shake
    /// itself ends when the effect animation stops playing.
    /// </summary>
    public void StopAnimation(float fadeOutDuration)
    {
        CameraShakeFadeOutDuration = fadeOutDuration;
        CameraShakeMultiplierAtStartOfFadeOut = CameraShakeMultiplier;
        CameraShakeFadeOut = true;
        CameraShakeTime = Time.time;
    }
	#endregion

    public void PlayStartCameraAnim()
    {
        SetAnimation("camera_startgame");

        // Update resumes the timer when the animation ends, but only in non-multiplayer games.
        TurnTimer.IsPaused = true;

        this.IsInStartCamAnim = true;
        this.IsStartCamAnimResetted = false;
    }

    /// <summary>
    /// Runs once per start animation. It jumps every clip to 0.1 s before its end and freezes it;
    /// Update restores the speed a few frames later.
    /// </summary>
    public void ResetStartCameraAnim()
    {
        if (this.IsStartCamAnimResetted)
        {
            return;
        }
        IsStartCamAnimResetted = true;
        if (this.cameraPathNode != null)
        {
            foreach (AnimationState anim in this.cameraPathNode.root.animation)
            {
                anim.time = anim.length - 0.1f;
                anim.speed = 0.0f;
            }


        }

        IsStartCamAnimResetInProgress = true;
        StartCamAnimResetFrameCount = 0;
    }
	
	#region animation manipulation    
	
    public void SetAnimTime(float time)
    {
        if (this.cameraPathNode != null)
        {
            foreach (AnimationState anim in this.cameraPathNode.root.animation)
            {
                anim.speed = 0.0f;
                anim.time = time;
            }
        }
    }

    public void SetAnimSpeed(float speed)
    {
        if (this.cameraPathNode != null)
        {
            foreach (AnimationState anim in this.cameraPathNode.root.animation)
            {
                anim.speed = speed;
            }
        }
    }

    /// <summary>
    /// Length of the first clip the animation enumerates, or 0 with no path.
    /// </summary>
    public float GetFirstAnimLength()
    {
        if (this.cameraPathNode != null)
        {
            foreach (AnimationState anim in this.cameraPathNode.root.animation)
            {
                return anim.length;
            }
        }
        return 0.0f;
    }

    /// <summary>
    /// Current time of the first clip, or -1 with no path.
    /// </summary>
    public float GetFirstAnimTime()
    {
        if (this.cameraPathNode != null)
        {
            foreach (AnimationState anim in this.cameraPathNode.root.animation)
            {
                return anim.time;
            }
        }
        return -1.0f;
    }
	#endregion
}
