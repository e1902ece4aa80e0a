/*
 * Builds a column of sixteen numbers beside a slider and keeps the knob, two labels and
 * selectedNumber in step. Numbers up to maxNumber become buttons that select their value when
 * pressed, and the rest become inactive labels. setSlider snaps slider values to the nearest
 * number. Both labels turn white once the selection reaches requiredToWin and red below it. The
 * knob sprite can only be attached after the slider creates its knob, so Start waits for it in a
 * coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Slider : MonoBehaviour
{
	/// <summary>
	/// Vertical gap between numbers: number i+1 sits at y = START_POS + STEP*i, so 1 is at -305 and
	/// 16 is at 306.25.
	/// </summary>
	private const float STEP = 40.75f;
	private const float START_POS = -305;
	/// <summary>
	/// Slider value per number: number n maps to (n-1)*KNOB_STEP, so 1 is 0 and 16 is about 1.0.
	/// </summary>
	private const float KNOB_STEP = 0.06667f;

	public UISlider slider;
	public PackedSprite pS_SliderKnob;
	public UIButton btn_Bgr;

	public SpriteText lbl_Active;
	public SpriteText lbl_Echo;

	public UnityEngine.GameObject pLbl_Inactive;
	public UnityEngine.GameObject pLbl_Active;
	public UnityEngine.GameObject pBtn_FilledBgr;

	private UnityEngine.GameObject[] aNumbers;
	private int maxNumber = 16;
	private int requiredToWin = 1;

	private float selectedNumber = 1;

	void Awake()
	{
		aNumbers = new UnityEngine.GameObject[16];

		slider.SetValueChangedDelegate(OnSlider_ValueChanged);
		slider.SetInputDelegate(OnSlider_Input);
	}

	void Start()
	{
		StartCoroutine("AddKnobSprite");
	}

	IEnumerator AddKnobSprite()
	{
		// The knob is polled once per frame until the slider has created it.
		while(slider.GetKnob() == null)
			yield return 0;

		setNumbers(maxNumber);
			
		pS_SliderKnob.transform.parent = slider.GetKnob().gameObject.transform;
		pS_SliderKnob.transform.localPosition = new Vector3(0, 28, -1);
		slider.Value = (selectedNumber-1) * KNOB_STEP;

		if(selectedNumber >= requiredToWin)
		{
			lbl_Active.Text = Color.white + lbl_Active.Text;
			lbl_Echo.Text = Color.white + lbl_Echo.Text;
		}
		else
		{
			lbl_Active.Text = Color.red +  lbl_Active.Text;
			lbl_Echo.Text = Color.red +  lbl_Echo.Text;
		}
	}

	private void setNumbers(int max)
	{
		UnityEngine.GameObject filledBtn;
		UnityEngine.GameObject filledBtnTxt;

		// Each rebuild destroys the object already in a slot before refilling it. A button's Data
		// holds its zero-based index, which is read back when it is pressed.
		for(int i=0; i<max; i++)
		{
			UnityEngine.Object.Destroy(aNumbers[i]);
			aNumbers[i] = null;

			filledBtn = UnityEngine.Object.Instantiate(pBtn_FilledBgr) as UnityEngine.GameObject;
			filledBtn.transform.parent = btn_Bgr.transform;
			filledBtn.transform.localPosition = new Vector3(-49, START_POS + STEP*i, -0.01f);
			filledBtn.GetComponent<UIButton>().Data = i;
			filledBtn.GetComponent<UIButton>().SetValueChangedDelegate(OnBtn_FilledBgr_ValueChanged);

			filledBtnTxt = UnityEngine.Object.Instantiate(pLbl_Active) as UnityEngine.GameObject;
			filledBtnTxt.transform.parent = filledBtn.transform;
			filledBtnTxt.transform.localPosition = new Vector3(0, 0, -0.01f);
			filledBtnTxt.GetComponent<SpriteText>().Text = (i+1).ToString();

			aNumbers[i] = filledBtn;
		}

		for(int i=max; i<16; i++)
		{
			UnityEngine.Object.Destroy(aNumbers[i]);
			aNumbers[i] = null;

			aNumbers[i] = UnityEngine.Object.Instantiate(pLbl_Inactive) as UnityEngine.GameObject;
			aNumbers[i].transform.parent = btn_Bgr.transform;
			aNumbers[i].transform.localPosition = new Vector3(-49, START_POS + STEP*i, -0.01f);
			aNumbers[i].GetComponent<SpriteText>().Text = (i+1).ToString();
		}
	}

	private void setSlider(float newVal)
	{
		// temp is the 1-based number under the value, and its fraction rounds up only above 0.6.
		// For example, 0.32 gives a temp of about 5.8 and selects 6, while 0.30 gives about 5.5
		// and stays at 5.
		int actNumber = (int)((newVal + KNOB_STEP) / KNOB_STEP);

		float temp = (newVal + KNOB_STEP) / KNOB_STEP;
		if(temp-actNumber > 0.6f)
			actNumber++;

		actNumber = Mathf.Clamp(actNumber, 1, maxNumber);

		// A value past maxNumber is pulled back to that number's position. For example, with
		// maxNumber 10, a value of 0.8 gives a temp of about 13 and resets the slider to about
		// 0.6.
		if(temp>maxNumber)
			slider.Value = (maxNumber-1) * KNOB_STEP;

		lbl_Active.Text = actNumber.ToString();
		lbl_Echo.Text = actNumber.ToString();

		selectedNumber = actNumber;

		// The color's string form is prefixed to each label's text.
		if(selectedNumber >= requiredToWin)
		{
			lbl_Active.Text = Color.white + lbl_Active.Text;
			lbl_Echo.Text = Color.white + lbl_Echo.Text;
		}
		else
		{
			lbl_Active.Text = Color.red +  lbl_Active.Text;
			lbl_Echo.Text = Color.red +  lbl_Echo.Text;
		}
	}

	public float SelectedNumber
	{
		get { return selectedNumber; }
		set {
			selectedNumber = value;
			
			if(slider != null)
				slider.Value = (selectedNumber-1) * KNOB_STEP;

			// The value is read back through setSlider so the labels and their coloring follow the
			// new number.
			setSlider(slider.Value);
		}
	}

	public void showSlider(bool visible)
	{
		// Hiding shifts the background by -10000 from its current position, so each further hide
		// moves it further away. Showing always resets it to zero.
		btn_Bgr.transform.localPosition = visible ? Vector3.zero : btn_Bgr.transform.localPosition + Vector3.up * (-10000);
	}

	public void setMaxValue(int max)
	{
		maxNumber = max;
		setNumbers(maxNumber);
	}

	public void setNumRequiredToWin(int num)
	{
		requiredToWin = num;
	}

	public void OnSlider_ValueChanged(IUIObject obj)
	{
		UISlider sld = obj as UISlider;
		setSlider(sld.Value);
	}

	void OnSlider_Input(ref POINTER_INFO ptr)
	{
		switch(ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.DRAG:
		case POINTER_INFO.INPUT_EVENT.TAP:
		case POINTER_INFO.INPUT_EVENT.MOVE:
			// Snaps the knob back to the whole-number position of selectedNumber on each drag, tap
			// or move event.
			slider.Value = (selectedNumber-1) * KNOB_STEP;
			break;
		}
	}

	void OnBtn_FilledBgr_ValueChanged(IUIObject obj)
	{
		UIButton btn = obj as UIButton;
		// Data holds the zero-based index set in setNumbers, so button 0 selects number 1.
		SelectedNumber = (int)btn.Data + 1;
	}
}
