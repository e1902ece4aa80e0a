/*
 * Drives the in-game camera zoom from pinch gestures and from the Space, PageUp and PageDown keys.
 * GUIScript.Start plays and pauses the opening camera animation and hands the same
 * CameraAnimControl to a GestureListener. Each frame the pinch listener runs before the keys. Both
 * share LastDirection, where 1 is PageDown or fingers closing and -1 the opposite. Both also turn
 * AutoZoom off and take ZoomAnimLength from the first animation when it is not yet set.
 */
using UnityEngine;

public class GUIScript : MonoBehaviour
{
    private GestureListener Gesture;
    private CameraAnimControl animControl;
    public float          DeltaMultiplier = 1;

    void Start()
    {
        animControl = GetComponent<CameraAnimControl>();
        animControl.PlayStartCameraAnim();
        animControl.IsPaused = true;

        Gesture = new GestureListener(animControl);

        Map.actualMap.ShowStoryIntroWindow();
    }

    void Update()
    {
        Gesture.Update();

        if (Input.GetKeyDown(KeyCode.Space)) {
            // curTime is read before any change. For a press at time 0 with direction 1, the
            // animation jumps to its end, the direction flips to -1 and ToggleCamera(-1) runs.
            var curTime = animControl.GetFirstAnimTime();
            if (curTime == 0 && Gesture.LastDirection == 1)
                animControl.SetAnimTime(animControl.ZoomAnimLength);
            if (curTime == 0 || curTime == animControl.ZoomAnimLength)
                Gesture.LastDirection = Gesture.LastDirection == 1 ? -1 : 1;
            animControl.ToggleCamera(Gesture.LastDirection);
        }
		 
        if(Input.GetKey(KeyCode.PageDown) || Input.GetKey(KeyCode.PageUp)) {
            if(animControl.cameraPathNode == null)
                animControl.ToggleCamera(0);
            else if(animControl.AutoZoom) {
                animControl.ZoomLevel = animControl.GetFirstAnimTime();
                if(Gesture.LastDirection == 1 && animControl.ZoomLevel == 0)
                    animControl.ZoomLevel = animControl.ZoomAnimLength;
            }
            animControl.AutoZoom = false;
            if (animControl.ZoomAnimLength <= 0)
                animControl.ZoomAnimLength = animControl.GetFirstAnimLength();

            Gesture.LastDirection = Input.GetKey(KeyCode.PageDown) ? 1 : -1;
            // The compound assignment inside the conditional changes ZoomLevel, then the clamped
            // result replaces it, keeping it between 0 and ZoomAnimLength. PageDown wins when both
            // keys are held.
            animControl.ZoomLevel = Mathf.Clamp(Input.GetKey(KeyCode.PageDown) ? 
                animControl.ZoomLevel += Time.deltaTime * DeltaMultiplier : 
                animControl.ZoomLevel -= Time.deltaTime * DeltaMultiplier, 
                0, 
                animControl.ZoomAnimLength);
        }
    }
}

public sealed class GestureListener
{
    private static readonly float ZoomTriggerTreshold = 60;

    #region Vars

    private Touch Finger1 { get; set; }
    private Touch Finger2 { get; set; }

    private Vector2 Finger1Start { get; set; }
    private Vector2 Finger2Start { get; set; }

    #endregion

    public CameraAnimControl AnimControl { get; set; }

    public int LastDirection { get; set; }

    public GestureListener(CameraAnimControl animControl)
    {
        AnimControl = animControl;
        LastDirection = 1;
    }

    public void Update()
    {
        if (Input.touchCount < 1 || AnimControl.IsInStartCamAnim)
            return;

        Finger1 = Input.GetTouch(0);
        // && binds tighter than ||, so the start point resets on Began or Stationary, and on Moved
        // only with a single touch. During a two-finger move it stays fixed.
        if (Finger1.phase == TouchPhase.Began || Input.touchCount == 1 && Finger1.phase == TouchPhase.Moved || Finger1.phase == TouchPhase.Stationary)
            Finger1Start = Finger1.position;

        if (Input.touchCount < 2)
            return;

        Finger2 = Input.GetTouch(1);
        if (Finger2.phase == TouchPhase.Began || Finger2.phase == TouchPhase.Stationary)
            Finger2Start = Finger2.position;

        var startDist = Vector2.Distance(Finger1Start, Finger2Start);
        var finalDist = Vector2.Distance(Finger1.position, Finger2.position);
        // Positive when the fingers have moved together since their start points.
        var change    = startDist - finalDist;

        if(Mathf.Abs(change) > ZoomTriggerTreshold) {
            LastDirection = change <= 0 ? -1 : 1;
           
            if(AnimControl.cameraPathNode == null)
                AnimControl.ToggleCamera(0);
            AnimControl.AutoZoom = false;
            if (AnimControl.ZoomAnimLength <= 0)
                AnimControl.ZoomAnimLength = AnimControl.GetFirstAnimLength();

            // Only the part past the threshold counts: a change of 160 on a 1000-pixel-wide screen
            // adds (160 - 60) / 1000 * 0.1 = 0.01. With start points fixed, the step repeats every
            // frame the gap holds.
            AnimControl.ZoomLevel += ((change - LastDirection * ZoomTriggerTreshold) / Screen.width) * 0.1f;
            AnimControl.ZoomLevel = Mathf.Clamp(AnimControl.ZoomLevel, 0, AnimControl.ZoomAnimLength);
            AnimControl.SetAnimTime(AnimControl.ZoomLevel);
        }
    }
}
