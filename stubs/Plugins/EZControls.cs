// Stand-in for the EZ GUI package's controls: button, radio button, state toggle, slider,
// progress bar, text field, scroll list and its items. Each keeps its value and state and calls
// its delegates as EZ GUI does; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : AutoSpriteControlBase
{
    public enum CONTROL_STATE
    {
        NORMAL,
        OVER,
        ACTIVE,
        DISABLED
    }

    public override bool controlIsEnabled
    {
        get { return m_controlIsEnabled; }
        set { SetControlState(value ? CONTROL_STATE.NORMAL : CONTROL_STATE.DISABLED); }
    }

    public void SetControlState(CONTROL_STATE s)
    {
        m_controlIsEnabled = s != CONTROL_STATE.DISABLED;
        SetState((int)s);
    }

    protected override void OnPointer(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
            case POINTER_INFO.INPUT_EVENT.DRAG:
                SetControlState(CONTROL_STATE.ACTIVE);
                break;
            case POINTER_INFO.INPUT_EVENT.TAP:
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
            case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
                SetControlState(CONTROL_STATE.NORMAL);
                break;
        }
    }
}

/// <summary>
/// A radio button: turning one on turns off the others of its group (the same
/// <see cref="radioGroup"/>, and the same parent when <see cref="useParentForGrouping"/>). States:
/// 0 on, 1 off.
/// </summary>
public class UIRadioBtn : AutoSpriteControlBase
{
    private static readonly List<UIRadioBtn> all = new List<UIRadioBtn>();

    public int radioGroup;
    public bool useParentForGrouping = true;

    private bool btnValue;

    /// <summary>Setting it fires the value-changed delegate when the value changes.</summary>
    public bool Value
    {
        get { return btnValue; }
        set
        {
            Register();
            bool changed = btnValue != value;
            btnValue = value;
            SetState(value ? 0 : 1);
            if (value)
            {
                foreach (UIRadioBtn other in all.ToArray())
                {
                    if (other != this && other && other.btnValue && other.radioGroup == radioGroup
                        && (!useParentForGrouping || other.transform.parent == transform.parent))
                    {
                        other.Value = false;
                    }
                }
            }
            if (changed)
            {
                ValueChanged();
            }
        }
    }

    private void Awake()
    {
        Register();
        SetState(btnValue ? 0 : 1);
    }

    private void OnDestroy()
    {
        all.Remove(this);
    }

    private void Register()
    {
        if (!all.Contains(this))
        {
            all.Add(this);
        }
    }

    protected override void Activate()
    {
        Value = true;
    }
}

/// <summary>A button that steps through <see cref="stateCount"/> states, one step a tap.</summary>
public class UIStateToggleBtn : AutoSpriteControlBase
{
    public int stateCount = 2;

    private int curStateIndex;

    public int StateNum
    {
        get { return curStateIndex; }
    }

    public void SetToggleState(int s)
    {
        curStateIndex = s;
        SetState(s);
    }

    public void ToggleState()
    {
        SetToggleState((curStateIndex + 1) % Mathf.Max(1, stateCount));
    }

    protected override void Activate()
    {
        ToggleState();
        base.Activate();
    }
}

/// <summary>A slider with a value from 0 to 1; its knob is made on Start.</summary>
public class UISlider : AutoSpriteControlBase
{
    private float m_value;
    private UIScrollKnob knob;

    /// <summary>Clamped to 0..1; a change fires the value-changed delegate.</summary>
    public float Value
    {
        get { return m_value; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (v == m_value)
            {
                return;
            }
            m_value = v;
            ValueChanged();
        }
    }

    public UIScrollKnob GetKnob()
    {
        return knob;
    }

    private void Start()
    {
        if (knob == null)
        {
            GameObject go = new GameObject(name + " - Knob");
            go.transform.parent = transform;
            go.transform.localPosition = Vector3.zero;
            knob = go.AddComponent<UIScrollKnob>();
        }
    }

    /// <summary>A tap alone changes no value: the knob is dragged.</summary>
    protected override void Activate()
    {
    }
}

public class UIScrollKnob : UIButton
{
}

public class UIProgressBar : AutoSpriteControlBase
{
    /// <summary>Nothing reads the value here.</summary>
    public float Value
    {
        set { }
    }

    /// <summary>A progress bar only shows its value.</summary>
    protected override void Activate()
    {
    }
}

/// <summary>A text field: a tap gives it the key focus (<see cref="UIManager.FocusObject"/>).</summary>
public class UITextField : AutoSpriteControlBase, IKeyFocusable
{
    public string Content
    {
        get { return Text; }
    }

    /// <summary>The delegate would get the end of input (the Return key), which never reaches a field here.</summary>
    public void SetCommitDelegate(EZKeyboardCommitDelegate del)
    {
    }

    /// <summary>Takes the field's new text and fires the value-changed delegate.</summary>
    public string SetInputText(string inputText, ref int insert)
    {
        Text = inputText;
        insert = Text.Length;
        ValueChanged();
        return Text;
    }

    protected override void Activate()
    {
        UIManager.FocusObject = this;
    }
}

/// <summary>An entry of a <see cref="UIScrollList"/>.</summary>
public interface IUIListObject
{
    object Data { get; set; }
    int Index { get; set; }
    UIScrollList List { get; set; }
    GameObject gameObject { get; }
    Transform transform { get; }
}

/// <summary>A list entry that is a control; a tap selects it in its list, a drag on it scrolls the list.</summary>
public class UIListItem : AutoSpriteControlBase, IUIListObject
{
    public int Index { get; set; }
    public UIScrollList List { get; set; }

    protected override void OnPointer(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG && !ptr.isTap && List != null)
        {
            List.ListDragged(ptr);
        }
    }
}

/// <summary>A list entry that holds other controls as its children.</summary>
public class UIListItemContainer : MonoBehaviour, IUIListObject
{
    [System.NonSerialized] private object data;

    public object Data
    {
        get { return data; }
        set { data = value; }
    }

    public int Index { get; set; }
    public UIScrollList List { get; set; }
}

/// <summary>
/// A scroll list: keeps its items in order (as children of the list's object, laid out left to
/// right by their sprites' width) and the scroll position from 0 (start) to 1 (end). A drag moves
/// the position by the distance over the length that does not fit in the viewable area.
/// </summary>
public class UIScrollList : MonoBehaviour
{
    public Vector2 viewableArea;

    private List<IUIListObject> items = new List<IUIListObject>();
    private float scrollPos;
    private float contentLength;

    public float ScrollPosition
    {
        get { return scrollPos; }
        set { scrollPos = Mathf.Clamp01(value); }
    }

    public int Count
    {
        get { return items.Count; }
    }

    public void ScrollListTo(float pos)
    {
        ScrollPosition = pos;
    }

    /// <summary>Adds an object (one made from a prefab) as the last item; an object with no list entry gets a container.</summary>
    public void AddItem(GameObject itemGO)
    {
        IUIListObject item = null;
        foreach (MonoBehaviour c in itemGO.GetComponents<MonoBehaviour>())
        {
            if (c is IUIListObject)
            {
                item = (IUIListObject)c;
                break;
            }
        }
        if (item == null)
        {
            item = itemGO.AddComponent<UIListItemContainer>();
        }
        itemGO.transform.parent = transform;
        AutoSpriteBase sprite = itemGO.GetComponent<AutoSpriteBase>();
        itemGO.transform.localPosition = new Vector3(contentLength, 0f, 0f);
        contentLength += sprite == null ? 0f : sprite.width;
        item.Index = items.Count;
        item.List = this;
        items.Add(item);
    }

    public IUIListObject GetItem(int index)
    {
        return index >= 0 && index < items.Count ? items[index] : null;
    }

    /// <summary>Nothing reads the selection here.</summary>
    public void SetSelectedItem(int index)
    {
    }

    public void ClearList(bool destroy)
    {
        if (destroy)
        {
            foreach (IUIListObject item in items)
            {
                Destroy(item.gameObject);
            }
        }
        items.Clear();
        scrollPos = 0f;
        contentLength = 0f;
    }

    /// <summary>A drag on an item: dragging left scrolls toward the end.</summary>
    public void ListDragged(POINTER_INFO ptr)
    {
        float play = contentLength - viewableArea.x;
        if (play > 0f)
        {
            ScrollPosition -= ptr.inputDelta.x / play;
        }
    }
}
