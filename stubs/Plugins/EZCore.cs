// Stand-in for the EZ GUI package: pointer events, delegates and interfaces, the UI manager,
// sprites and text labels, and the base of every control. Only what the game's scripts and the
// host use; nothing is drawn.
using UnityEngine;

/// <summary>One pointer event, as EZ GUI hands it to controls and pointer listeners.</summary>
public struct POINTER_INFO
{
    public enum INPUT_EVENT
    {
        NO_CHANGE,
        PRESS,
        RELEASE,
        TAP,
        MOVE,
        MOVE_OFF,
        RELEASE_OFF,
        DRAG
    }

    public INPUT_EVENT evt;
    public Vector3 devicePos;
    public Vector3 inputDelta;
    /// <summary>True while the pointer has not moved past the drag threshold since its press.</summary>
    public bool isTap;
    /// <summary>True while the button or finger is down.</summary>
    public bool active;
    /// <summary>What is under the pointer (the host sets <c>hitInfo.collider</c>).</summary>
    public RaycastHit hitInfo;
}

public delegate void EZInputDelegate(ref POINTER_INFO ptr);
public delegate void EZValueChangedDelegate(IUIObject obj);
public delegate void EZKeyboardCommitDelegate(IKeyFocusable control);
public delegate void PointerInfoDelegate(POINTER_INFO ptr);

public interface IUIObject
{
    bool controlIsEnabled { get; set; }
    object Data { get; set; }
    GameObject gameObject { get; }
    Transform transform { get; }
    string name { get; set; }
    void OnInput(ref POINTER_INFO ptr);
    void SetInputDelegate(EZInputDelegate del);
    void RemoveInputDelegate(EZInputDelegate del);
    void SetValueChangedDelegate(EZValueChangedDelegate del);
}

/// <summary>A control that takes typed text while it has the keyboard focus.</summary>
public interface IKeyFocusable
{
    string Content { get; }
    /// <summary>Replaces the whole text; <paramref name="insert"/> gets the caret after it.</summary>
    string SetInputText(string inputText, ref int insert);
}

/// <summary>Keeps the mouse/touch pointer listeners, the drag thresholds and the key focus.</summary>
public class UIManager : MonoBehaviour
{
    public static UIManager instance;

    public float dragThreshold = 8f;
    public float rayDragThreshold = 2f;

    [System.NonSerialized] private PointerInfoDelegate mouseTouchListeners;

    /// <summary>The control that gets typed text: a text field after it was tapped.</summary>
    public static IUIObject FocusObject { get; set; }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void AddMouseTouchPtrListener(PointerInfoDelegate del)
    {
        mouseTouchListeners += del;
    }

    public void RemoveMouseTouchPtrListener(PointerInfoDelegate del)
    {
        mouseTouchListeners -= del;
    }

    /// <summary>Host entry: hands one pointer event to every mouse/touch listener.</summary>
    public void DispatchPointer(POINTER_INFO ptr)
    {
        if (mouseTouchListeners != null)
        {
            mouseTouchListeners(ptr);
        }
    }

    /// <summary>
    /// Host entry: a tap on a world object (a map tile), as EZ GUI reports it to the listeners:
    /// a press, then a tap with the pointer no longer down, both with <paramref name="hit"/> under it.
    /// </summary>
    public void Tap(Collider hit)
    {
        POINTER_INFO ptr = new POINTER_INFO();
        ptr.hitInfo.collider = hit;
        ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
        ptr.isTap = true;
        ptr.active = true;
        DispatchPointer(ptr);
        ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
        ptr.active = false;
        DispatchPointer(ptr);
    }

    /// <summary>
    /// Host entry: appends typed text to the focused text field (its value-changed delegate
    /// fires); false when no field has the focus.
    /// </summary>
    public static bool TypeText(string text)
    {
        IKeyFocusable field = FocusObject as IKeyFocusable;
        if (field == null || (FocusObject is Object o && !o))
        {
            return false;
        }
        int caret = 0;
        field.SetInputText(field.Content + text, ref caret);
        return true;
    }
}

/// <summary>A text label; the text is kept as set, colour tags included.</summary>
public class SpriteText : MonoBehaviour
{
    public string text = "";
    public Color color = Color.white;
    public float characterSize = 1f;

    public string Text
    {
        get { return text; }
        set { text = value ?? ""; }
    }
}

/// <summary>A sprite with numbered animation states.</summary>
public class AutoSpriteBase : MonoBehaviour
{
    public float width;
    public float height;
    public Camera renderCamera;

    private int curAnimIndex;

    public Camera RenderCamera
    {
        get { return renderCamera; }
        set { renderCamera = value; }
    }

    public int CurAnimIndex
    {
        get { return curAnimIndex; }
    }

    public virtual void SetState(int index)
    {
        curAnimIndex = index;
    }
}

public class PackedSprite : AutoSpriteBase
{
}

/// <summary>
/// Base of the controls: its text (on a SpriteText of its own or of a direct child, else kept
/// here), its delegates, and pointer input.
/// </summary>
public class AutoSpriteControlBase : AutoSpriteBase, IUIObject
{
    public string text = "";
    public SpriteText spriteText;

    protected bool m_controlIsEnabled = true;
    [System.NonSerialized] protected EZInputDelegate inputDelegate;
    [System.NonSerialized] protected EZValueChangedDelegate changeDelegate;
    [System.NonSerialized] private object data;

    public virtual bool controlIsEnabled
    {
        get { return m_controlIsEnabled; }
        set { m_controlIsEnabled = value; }
    }

    public object Data
    {
        get { return data; }
        set { data = value; }
    }

    public virtual string Text
    {
        get
        {
            SpriteText label = Label;
            return label != null ? label.Text : text;
        }
        set
        {
            text = value ?? "";
            SpriteText label = Label;
            if (label != null)
            {
                label.Text = text;
            }
        }
    }

    /// <summary>The label that shows the text, made as a child when there is none.</summary>
    public SpriteText TextObj
    {
        get
        {
            if (Label == null)
            {
                GameObject go = new GameObject(name + " - Text");
                go.transform.parent = transform;
                spriteText = go.AddComponent<SpriteText>();
                spriteText.Text = text;
            }
            return spriteText;
        }
    }

    private SpriteText Label
    {
        get
        {
            if (spriteText == null)
            {
                spriteText = GetComponent<SpriteText>();
                for (int i = 0; spriteText == null && i < transform.childCount; i++)
                {
                    spriteText = transform.GetChild(i).GetComponent<SpriteText>();
                }
            }
            return spriteText;
        }
    }

    public void SetInputDelegate(EZInputDelegate del)
    {
        inputDelegate = del;
    }

    public void RemoveInputDelegate(EZInputDelegate del)
    {
        inputDelegate -= del;
    }

    public void SetValueChangedDelegate(EZValueChangedDelegate del)
    {
        changeDelegate = del;
    }

    /// <summary>
    /// Host entry (as EZ GUI's UIManager calls it): ignored while the control is disabled or its
    /// object inactive; else the control's own state follows the event, the input delegate gets
    /// it, and on a tap the control acts (for a button: the value-changed delegate).
    /// </summary>
    public virtual void OnInput(ref POINTER_INFO ptr)
    {
        if (!controlIsEnabled || !this || !gameObject.activeInHierarchy)
        {
            return;
        }
        OnPointer(ref ptr);
        if (inputDelegate != null)
        {
            inputDelegate(ref ptr);
        }
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            Activate();
        }
    }

    /// <summary>Host entry: one pointer event on this control, with no hit position.</summary>
    public void Send(POINTER_INFO.INPUT_EVENT evt)
    {
        POINTER_INFO ptr = new POINTER_INFO();
        ptr.evt = evt;
        ptr.isTap = evt == POINTER_INFO.INPUT_EVENT.PRESS || evt == POINTER_INFO.INPUT_EVENT.TAP;
        ptr.active = evt == POINTER_INFO.INPUT_EVENT.PRESS || evt == POINTER_INFO.INPUT_EVENT.DRAG;
        if (collider != null)
        {
            ptr.hitInfo.collider = collider;
        }
        OnInput(ref ptr);
    }

    /// <summary>Host entry: a press and a tap, as a click on the control gives.</summary>
    public void Tap()
    {
        Send(POINTER_INFO.INPUT_EVENT.PRESS);
        Send(POINTER_INFO.INPUT_EVENT.TAP);
    }

    protected virtual void OnPointer(ref POINTER_INFO ptr)
    {
    }

    protected virtual void Activate()
    {
        ValueChanged();
    }

    protected void ValueChanged()
    {
        if (changeDelegate != null)
        {
            changeDelegate(this);
        }
    }
}
