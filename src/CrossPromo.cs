/*
 * A full-width bar overlay with a close button, shown by CommonPopupManager.throwCrossPromo. Every
 * pointer event on the invisible input-eater button is passed by reference to OnInputEaten, while
 * only taps on the close button reach OnClose. SetBarHeight must be called before Start, which
 * sizes the bar to the screen and converts the pixel height into world units for the close button.
 */
using UnityEngine;

public class CrossPromo : MonoBehaviour
{
	public delegate void dOnInputEaten(ref POINTER_INFO ptr);
    public dOnInputEaten OnInputEaten = null;
    public delegate void dOnClose();
    public dOnClose OnClose = null;

    public UIButton btn_InputEater;
    public UIButton btn_Close;
    public UIButton btn_Line;

    private float h;

    void Awake()
    {
        btn_InputEater.SetInputDelegate(OnBtn_InputEaterInput);
        btn_Close.SetInputDelegate(OnBtn_CloseInput);

        // Made fully transparent so the eater catches input without being seen.
        btn_InputEater.renderer.material.color = new Color(0, 0, 0, 0);
        btn_Line.renderer.material.color = new Color(0.068627454f, 0.2f, 0.24117647f, 1);
    }

    void Start()
    {
        //Fit line width with screen width
        btn_Line.width = 2 * GuiManagerExtra.guiCam.orthographicSize * (((float)Screen.width / (float)Screen.height));
        // Height is the full camera view height, 2 × orthographicSize, and the width above is that
        // height times the aspect ratio. The bar is placed orthographicSize above the parent's
        // origin.
        btn_Line.height = 2 * GuiManagerExtra.guiCam.orthographicSize * 1;
        btn_Line.transform.localPosition = new Vector3(0, GuiManagerExtra.guiCam.orthographicSize, -0.1f);
        // Places the close button half the bar's width to the right of the parent's origin.
        btn_Close.transform.localPosition = new Vector3(btn_Line.width / 2 , 0, -0.1f);

        // orthographicSize / (Screen.height / 2) gives world units per pixel. Example: an
        // orthographicSize of 5 on a 1000-pixel-high screen gives 0.01, so a bar height of 80
        // makes a 0.8-unit square button. If SetBarHeight was never called, h is 0.
        h = h * (GuiManagerExtra.guiCam.orthographicSize / ( Screen.height / 2f ));
        btn_Close.width = h;
        btn_Close.height = h;
	}

    /// <summary>
    /// Takes a height in pixels. It is read only in Start, so a call after Start has no effect.
    /// </summary>
    public void SetBarHeight(float height)
    {
        h = height;
    }

    /// <summary>
    /// Forwards every event type, not only taps, and leaves it to the callback to filter them.
    /// </summary>
    public void OnBtn_InputEaterInput(ref POINTER_INFO ptr)
    {
        if (OnInputEaten != null)
        {
            OnInputEaten(ref ptr);
        }
    }

    public void OnBtn_CloseInput(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) return;

        if (OnClose != null)
        {
            OnClose();
        }
    }
}
