/*
 * One option row: it shows a name and the current entry of a list of strings. Its previous and
 * next buttons step through that list with wrap-around and pass the new index to
 * OnVideoSettingChanged after each tap. The list must be assigned through LValues before setValue
 * is called.
 */
using UnityEngine;
using System.Collections.Generic;

public class VideoSettingsBar : MonoBehaviour {
    public UIButton btn_Prev;
    public UIButton btn_Next;
    public SpriteText lbl_Desc;
    public SpriteText lbl_Value;

    private List<string> lValues;
    private int currValue;

    public dOnVideoSettingChanged OnVideoSettingChanged;

    public List<string> LValues
    {
        set { lValues = value; }
    }

    private void Awake()
    {
        lValues = new List<string>();

        if (btn_Prev != null)
        {
            btn_Prev.SetInputDelegate(OnBtn_Prev_Input);
        }
        if (btn_Next != null)
        {
            btn_Next.SetInputDelegate(OnBtn_Next_Input);
        }
    }

    public void setOptionName(string s)
    {
        lbl_Desc.Text = s;
    }

    /// <summary>
    /// currSetting must be a valid index into the list; it is stored without calling
    /// OnVideoSettingChanged.
    /// </summary>
    public void setValue(int currSetting)
    {
        currValue = currSetting;
        lbl_Value.Text = lValues[currSetting];
    }

    /// <summary>
    /// dir is -1 or 1 here. With three values, stepping back from 0 gives -1, which wraps to 2;
    /// stepping forward from 2 gives 3, equal to the count, which wraps to 0.
    /// </summary>
    private void cycleSetting(int dir)
    {
        int newIndex = currValue + dir;
        if (newIndex < 0)
        {
            currValue = lValues.Count - 1;
        }
        else if (newIndex < lValues.Count)
        {
            currValue = newIndex;
        }
        else if (newIndex == lValues.Count)
        {
            currValue = 0;
        }
        else if (newIndex == 0)
        {
            currValue = lValues.Count - 1;
        }

        lbl_Value.Text = lValues[currValue];
    }

    private void OnBtn_Prev_Input(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.TAP:
                cycleSetting(-1);

                if (OnVideoSettingChanged != null)
                {
                    OnVideoSettingChanged(currValue);
                }

                break;
        }
    }

    private void OnBtn_Next_Input(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.TAP:
                cycleSetting(1);

                if (OnVideoSettingChanged != null)
                {
                    OnVideoSettingChanged(currValue);
                }

                break;
        }
    }

    public delegate void dOnVideoSettingChanged(int newVal);
}
