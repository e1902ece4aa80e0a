using UnityEngine;

public class NewsLine : MonoBehaviour
{
	public dOnForwardTap OnForwardTap;

	public MeshRenderer icon;
	public SpriteText lbl_HeadLine;
	public UIButton btn_Forward;
	public GameObject line;

	private News new_;

	public News New_
	{
		get { return new_; }
	}

	/// <summary>
	/// The icon remains hidden until OnImageLoaded supplies an image.
	/// </summary>
	private void Awake()
	{
		icon.gameObject.active = false;
		btn_Forward.SetInputDelegate(OnBtn_ForwardInput);
	}

	public void SetNew(News new_)
	{
		this.new_ = new_;
		SetHeadline(new_.Title);
	}

	private void SetHeadline(string s)
	{
		lbl_HeadLine.Text = s;
		line.active = true;
	}

	/// <summary>
	/// Visibility is done by z position: -0.01 in front, 1 behind.
	/// </summary>
	public void Show(bool param)
	{
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, param ? -0.01f : 1);
	}

	private void SetIcon(Texture2D tex)
	{
		icon.gameObject.active = true;
		icon.material.mainTexture = tex;
	}

	/// <summary>
	/// Every line is subscribed to the same list event, so each ignores images that belong to other
	/// news items.
	/// </summary>
	public void OnImageLoaded(NewsList result, News thisNew)
	{
		if (thisNew.Id == new_.Id)
			if (thisNew.Image != null)
			{
				SetIcon(thisNew.Image);
			}
	}

	private void OnBtn_ForwardInput(ref POINTER_INFO ptr)
	{
		switch (ptr.evt)
		{
			case POINTER_INFO.INPUT_EVENT.TAP:
				if (OnForwardTap != null)
					OnForwardTap(new_);
				break;
			default:
				break;
		}
	}

	public delegate void dOnForwardTap(News toShow);
}
