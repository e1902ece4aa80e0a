/*
 * Number picker in a scroll list, placed over a world tile. setUpPicker fills the list with
 * numbers 1 to max between two empty padding items and marks numbers below the win threshold red.
 * Item input converts the scroll position to a number, and a release or move-off commits it to
 * SelectedNumber, which scrolls the list to that number. showPickerAtTile and position project the
 * tile from the main camera into the GUI camera.
 */
using UnityEngine;

public class FloatingNumberPicker : MonoBehaviour
{
    #region members

    const float STEP = 50.0f;

    private float SCROLLER_STEP;
    private int maxNumber = 16;
    private int requiredToWin = 1;
    public UIScrollList sL_Picker;
    public GameObject pPickerItem;
    public GameObject pPickerItemEmpty;
    private float tmPSelectedNumber = 1.0f;
    private float selectedNumber = 1.0f;

    public static Camera mainCam;
    public Camera renderCam;

    private Vector3 tilePos;
    private bool isVisible;

    #endregion

    #region inherited
    void Start() {
        mainCam = Camera.mainCamera;
        renderCam = GameObject.Find("_GuiCam").GetComponent<Camera>();
    }
    #endregion

    #region methods

    private void AddItems(int howMany,int treshold)
    {
        // The step between real items in the scroll range, 0 to 1: 16 items give 1/15. One item
        // takes a step of 1, so it sits at 0.
        SCROLLER_STEP = 1.0f / Mathf.Max(1, howMany - 1);
        sL_Picker.ClearList(true);
        // Runs from 0 to howMany+1 inclusive, making howMany+2 items. The first and last are empty
        // padding and the rest hold the numbers 1 to howMany.
        for (int i = 0; i <= howMany+1; i++)
        {
            if ((i == 0) || (i == howMany+1)) { 
                AddItem(i, treshold,false);
            }else{
                AddItem(i, treshold,true);
            }
        }
    }
    private void AddItem(int idx,int treshold, bool isItReal)
    {
        GameObject obj;
        if (isItReal) {
            obj = Instantiate(pPickerItem) as GameObject;            
            UIListItem li = obj.GetComponent<UIListItem>();
            // The number itself is stored as the item's Data.
            li.Data = idx;
            li.SetInputDelegate(OnSL_Element_Input);
            // Example: with a threshold of 3, the numbers 1 and 2 are red.
            if (idx < treshold) { li.TextObj.color = Color.red; }
            li.Text = idx.ToString();
        }else{
            obj = Instantiate(pPickerItemEmpty) as GameObject;
        }
        
        sL_Picker.AddItem(obj);
    }

    public void showPickerAtTile(Vector3 tilePos)
    {
        this.tilePos = tilePos;
        this.isVisible = true;
        position();
    }

    public void hidePicker()
    {
        // Adds 5000 upward each call; position() later sets the world position outright, which
        // undoes this.
        gameObject.transform.localPosition += Vector3.down * -5000f;
        this.isVisible = false;
    }

    public void setUpPicker(int max,int requiredToWin)
    {
        this.requiredToWin = requiredToWin;
        maxNumber=max;
        AddItems(max,requiredToWin);
    }

    public float SelectedNumber
    {
        get { return selectedNumber; }
        set
        {
            selectedNumber = value;
            if (sL_Picker != null)
            {
                // Number n maps to scroll (n − 1) × step. Example: 16 items and n = 4 give 3 / 15
                // = 0.2.
                sL_Picker.ScrollListTo((selectedNumber-1) * SCROLLER_STEP);
            }
        }
    }

    private void setTmpSelected(float scrollPos)
    {
        scrollPos = Mathf.Clamp(scrollPos, 0, maxNumber);
        // calculate selected number
        int selectedItem = (int)(scrollPos / SCROLLER_STEP);
        // check if number have to be increased
        float tmp = scrollPos/SCROLLER_STEP;
        // Rounds up only when the fraction exceeds 0.6. Example: step 1/15 and scroll 0.245 give
        // 3.675, so item 4, which is number 5.
        if (tmp - selectedItem > 0.6f) selectedItem++;

        // clamp for positions 0 (= 1) and maxunits(=maxnumber)
        selectedItem = Mathf.Clamp(selectedItem, 0, maxNumber-1);

        // update number
        tmPSelectedNumber = selectedItem+1;

    }

    public void position()
    {
        // The class has no Update, so the picker follows camera moves only when this is called
        // again.
        if (isVisible)
        {
            Vector3 v = mainCam.WorldToScreenPoint(tilePos);
            // The GUI camera takes the main camera's screen point, using its depth as the
            // distance. The z is then forced to 30.
            gameObject.transform.position = renderCam.ScreenToWorldPoint(v);
            gameObject.transform.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, 30.0f);
        }
    }
    #endregion

    #region events


    private void OnSL_Element_Input(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.NO_CHANGE)
        {
            // Every event except NO_CHANGE refreshes the pending number, but only the cases below
            // commit it.
            setTmpSelected(sL_Picker.ScrollPosition);

            switch (ptr.evt)
            {
                case POINTER_INFO.INPUT_EVENT.RELEASE:
                case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
                case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:                    
                    SelectedNumber = tmPSelectedNumber;
                    break;
            }
        }
    }

    #endregion
}
