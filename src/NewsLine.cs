/*
 * Holds one headline row in the news list. SetNews stores the item and shows its title, Show moves
 * the row by local z, and a forward tap passes the stored item to OnForwardTap. Images arrive
 * through OnImageLoaded, which every filled row subscribes to.
 */
using UnityEngine;

public class NewsLine : MonoBehaviour
{
	public dOnForwardTap OnForwardTap;

	public MeshRenderer icon;
	public SpriteText lbl_HeadLine;
	public UIButton btn_Forward;
	public GameObject line;

	private News news;

	public News News
	{
		get { return news; }
	}

	private void Awake()
	{
		icon.gameObject.active = false;
		btn_Forward.SetInputDelegate(OnBtn_ForwardInput);
	}

	public void SetNews(News news)
	{
		this.news = news;
		SetHeadline(news.Title);
	}

	private void SetHeadline(string s)
	{
		lbl_HeadLine.Text = s;
		line.active = true;
	}

	public void Show(bool show)
	{
		// A z of -0.01 is the shown position and 1 the hidden one, the same values NewsArticle
		// uses.
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, show ? -0.01f : 1);
	}

	private void SetIcon(Texture2D tex)
	{
		icon.gameObject.active = true;
		icon.material.mainTexture = tex;
	}

	public void OnImageLoaded(NewsList result, News loadedNews)
	{
		// Every row hears every image event from the list, so the id check keeps a row from taking
		// another item's picture.
		if (loadedNews.Id == news.Id)
			if (loadedNews.Image != null)
			{
				SetIcon(loadedNews.Image);
			}
	}

	private void OnBtn_ForwardInput(ref POINTER_INFO ptr)
	{
		switch (ptr.evt)
		{
			case POINTER_INFO.INPUT_EVENT.TAP:
				if (OnForwardTap != null)
					OnForwardTap(news);
				break;
			default:
				break;
		}
	}

	public delegate void dOnForwardTap(News toShow);
}
