/*
 * Shows one news item in a detail panel that NewsMain brings forward and sends back by changing
 * its local z. ShowArticle fills the labels, the optional image and the link, and keeps the id and
 * title for page-view tracking. A forward tap logs a page view and opens the stored link, while a
 * back tap only raises OnBackTap for the owner to handle.
 */
using UnityEngine;

public class NewsArticle : MonoBehaviour
{
	public dOnBackTap OnBackTap;

	public SpriteText lbl_Title;
	public SpriteText lbl_Desc;
	public UIButton btn_ForwardLink;
	public UIButton btn_Back;

	public MeshRenderer icon;

	#region variables
	private string linkUrl;

	private int id;
	private string title;
	#endregion

	private void Awake()
	{
		// The image stays off until ShowArticle receives an item with an Image.
		icon.gameObject.active = false;
		btn_ForwardLink.SetInputDelegate(OnBtn_ForwardLinkInput);
		btn_Back.SetInputDelegate(OnBtn_BackInput);
	}

	void Start()
    {
        btn_Back.Text = Localizer.Localize("Label_Back");
	}

	public void ShowArticle(News toShow)
	{
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -0.01f);

		lbl_Title.Text = toShow.Title;
		lbl_Desc.Text = toShow.Description;
		btn_ForwardLink.Text = toShow.LinkText;
		linkUrl = toShow.LinkUrl;

		id = toShow.Id;
		title = toShow.Title;

		if (toShow.Image != null)
		{
			icon.gameObject.active = true;
			icon.material.mainTexture = toShow.Image;
		}
		else
		{
			icon.gameObject.active = false;
		}

	}

	public void HideArticle()
	{
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 1f);
	}

	private void OnBtn_ForwardLinkInput(ref POINTER_INFO ptr)
	{
		switch (ptr.evt)
		{
			case POINTER_INFO.INPUT_EVENT.TAP:
				// Uses the id and title kept by the last ShowArticle call; e.g. id 7 titled Patch
				// logs /News/7 - Patch/OpenURL.
				PlayerCommon.TrackPageView(string.Format("/News/{0} - {1}/OpenURL", id, title));
				Application.OpenURL(linkUrl);
				break;
			default:
				break;
		}
	}

	private void OnBtn_BackInput(ref POINTER_INFO ptr)
	{
		switch (ptr.evt)
		{
			case POINTER_INFO.INPUT_EVENT.TAP:
				if (OnBackTap != null)
					OnBackTap();
				break;
			default:
				break;
		}
	}

	public delegate void dOnBackTap();
}
