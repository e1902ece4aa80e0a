using UnityEngine;

/// <summary>
/// One numbered option of the campaign's goto-level widget; a tap on its button reports its value.
/// </summary>
public class GotoLevelOption : MonoBehaviour
{
    public delegate void dOnSelection(int value, GotoLevelOption option);
    public event dOnSelection OnSelection;

    eCampaign side;
    int value;

    void Start()
    {
        UIButton button = GetComponent<UIButton>();
        if (button != null)
            button.SetInputDelegate(OnButton_Input);
    }

    public void setSide(eCampaign side)
    {
        this.side = side;
    }

    public void setValue(int value)
    {
        this.value = value;
    }

    void OnButton_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && OnSelection != null)
            OnSelection(value, this);
    }
}
