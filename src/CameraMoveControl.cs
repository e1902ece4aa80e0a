/*
 * Turns single-pointer input into camera panning, taps and hover notifications for the map.
 * OnInputEvent is registered with UIManager in Start and removed in OnDisable. While a drag is
 * held it moves CameraNode, or asks the animation control to do so. On release it either raises
 * OnClickedOnObject for a tap or stores a fling Force that Update bleeds off over the next frames.
 * LateUpdate watches the main camera's position so tile info and the HUD picker follow any
 * movement, whatever caused it, while pressed, dragged and touchedObject carry one gesture from
 * press to release.
 */
using UnityEngine;

public class CameraMoveControl : MonoBehaviour
{
	public TileInfosModule tim;

	private CameraAnimControl animControl;

	public Transform CameraNode;

	private bool pressed;

	private bool dragged;

	private Transform touchedObject;

	/// <summary>
	/// Progress of the fling decay; Update stops once it passes 1, and a release that was not a tap
	/// resets it to 0.
	/// </summary>
	private float t;

	private Vector3 mainCamPrevPos;

	public Transform MainCamTransform;

	public UIManager UIManager;

	public event OnClickedOnObjectDelegate OnClickedOnObject;

	public event OnClickedOnObjectDelegate OnMoved;

	private Vector3 PressedPos { get; set; }

	private float PressedTime { get; set; }

	private Vector3 Force { get; set; }

	private void Start()
	{
		animControl = CameraNode.GetComponentInChildren<CameraAnimControl>();
		if (UIManager != null)
		{
			UIManager.AddMouseTouchPtrListener(OnInputEvent);
			// GfxSettings.DragThreshold also writes both thresholds, so whichever runs last
			// decides the value.
			UIManager.dragThreshold = 16f;
			UIManager.rayDragThreshold = 16f;
		}
	}

	private void Update()
	{
		// The fling runs only between gestures and not while a camera animation plays. t grows by
		// deltaTime*10 before Lerp reads it, so at 60 fps the first step is 0.83 of Force and the
		// glide reaches zero after about six frames.
		if (!pressed && t <= 1f && (animControl == null || !animControl.IsInAnimation))
		{
			CameraNode.transform.Translate(Vector3.Lerp(Force, Vector3.zero, t += Time.deltaTime * 10f));
		}
	}

	private void LateUpdate()
	{
		if (MainCamTransform.position != mainCamPrevPos)
		{
			mainCamPrevPos = MainCamTransform.position;
			tim.onCamNodeMoved();
			if (Map.actualMap.IngameHUD != null)
			{
				Map.actualMap.IngameHUD.Picker.position();
			}
		}
	}

	private void OnDisable()
	{
		if (UIManager != null)
		{
			UIManager.RemoveMouseTouchPtrListener(OnInputEvent);
		}
	}

	private float Between(float min, float max, float val)
	{
		return (val < min) ? min : ((val > max) ? max : val);
	}

	private void OnInputEvent(POINTER_INFO ptr)
	{
		// A second finger cancels any gesture in progress, so multi-touch neither pans nor taps.
		if (Input.touchCount > 1)
		{
			if (pressed)
			{
				pressed = false;
				touchedObject = null;
			}
			return;
		}
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			touchedObject = ptr.hitInfo.transform;
			// Presses on objects carrying an AutoSpriteControlBase, on themselves or a child, are
			// left to that control and start no camera gesture.
			pressed = touchedObject == null || (touchedObject.GetComponent<AutoSpriteControlBase>() == null && touchedObject.GetComponentInChildren<AutoSpriteControlBase>() == null);
			PressedPos = ptr.devicePos;
			PressedTime = Time.time;
			dragged = false;
		}
		else if (pressed)
		{
			if (pressed && (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || !ptr.active))
			{
				pressed = false;
				// A tap needs no drag and a release over the same transform that was pressed, or a
				// pointer that went inactive.
				bool isTap = !dragged && ((touchedObject != null && touchedObject == ptr.hitInfo.transform) || !ptr.active);
				if (isTap && this.OnClickedOnObject != null)
				{
					if (animControl != null)
					{
						animControl.ResetStartCameraAnim();
					}
					// ResetStartCameraAnim runs first; the click is passed on only if no animation
					// is then playing or paused and something was hit.
					if ((animControl == null || (!animControl.IsInAnimation && !animControl.IsPaused)) && touchedObject != null)
					{
						this.OnClickedOnObject(ptr, touchedObject);
					}
				}
				if (!isTap)
				{
					// Screen distance over time since PressedPos, divided by 100, with screen y
					// mapped to world z. For example, 200 px in 0.5 s gives 200/(0.5*100) = 4
					// units for the first frame.
					Force = (ptr.devicePos - PressedPos) / ((Time.time - PressedTime) * 100f);
					Force = new Vector3(Force.x, 0f, Force.y);
					t = 0f;
				}
				touchedObject = null;
				dragged = false;
			}
			else if (pressed && ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG && !ptr.isTap)
			{
				dragged = true;
				if (animControl == null || !animControl.IsInAnimation)
				{
					// Pointer delta is scaled by 0.1 on small screens and 0.05 otherwise, then
					// clamped to the map bounds. For example, 20 px on a small screen moves 2
					// units, and height is forced to 0.
					float x = Between(Map.BoundsMinX, Map.BoundsMaxX, CameraNode.transform.position.x + ptr.inputDelta.x * ((GfxSettings.ScreenSize == eSize.Small) ? 0.1f : 0.05f));
					float z = Between(Map.BoundsMinZ, Map.BoundsMaxZ, CameraNode.transform.position.z + ptr.inputDelta.y * ((GfxSettings.ScreenSize == eSize.Small) ? 0.1f : 0.05f));
					if (animControl != null)
					{
						animControl.SetPosition(new Vector3(x, 0f, z));
					}
					else
					{
						CameraNode.transform.position = new Vector3(x, 0f, z);
					}
					// Moving the reference point every 0.1 s keeps the fling speed based on recent
					// motion rather than on the whole drag.
					if (Time.time - PressedTime > 0.1f)
					{
						PressedPos = ptr.devicePos;
						PressedTime = Time.time;
					}
					Map.actionManager.cameraMovedInTurn = true;
				}
			}
		}
		else if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE && this.OnMoved != null && (animControl == null || !animControl.IsInStartCamAnim))
		{
			touchedObject = ptr.hitInfo.transform;
			// Hover is reported only over a hit object that is not a sprite control, and only when
			// no animation is playing or paused.
			bool isMapObject = ptr.hitInfo.transform != null && (touchedObject.GetComponent<AutoSpriteControlBase>() == null && touchedObject.GetComponentInChildren<AutoSpriteControlBase>() == null);
			if (touchedObject != null && (animControl == null || (!animControl.IsInAnimation && !animControl.IsPaused)) && isMapObject)
			{
				this.OnMoved(ptr, ptr.hitInfo.transform);
			}
		}
	}
}
