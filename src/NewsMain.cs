/*
 * Runs the news panel: it fetches a news list, fills a fixed set of NewsLine rows, and switches
 * between that list and a single NewsArticle view. Awake wires the row and article delegates and
 * hides them all. Start localizes the header and requests the news, and NewsCallback fills rows
 * and starts image and thumbnail loading. isInArticle decides whether the exit button returns to
 * the list or hides the whole panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class NewsMain : MonoBehaviour
{

	public dOnThumbnailArrived OnThumbnailArrived;

	public SpriteText lbl_Header;
	public UIButton btn_Exit;

	public List<NewsLine> lNewsLines;

	public NewsArticle article;
    public UIButton btn_Bgr;

	private bool isInArticle;
	private bool isFirstOpen = true;

	private void Awake()
	{
		isFirstOpen = false;



		btn_Exit.SetInputDelegate(OnBtn_ExitInput);

		foreach (NewsLine each in lNewsLines)
		{
			each.OnForwardTap = ShowArticle;
			each.Show(false);
		}
		// Needs at least one entry in lNewsLines, since it indexes Count - 1.
		lNewsLines[lNewsLines.Count - 1].line.SetActiveRecursively(false);

		article.HideArticle();
		article.OnBackTap = OnArticleBack;

        if(GfxSettings.HudMode == eHudMode.mobile)
        {
            btn_Bgr.transform.localScale = new Vector3(1.5f, 1.5f, 1);
            btn_Bgr.transform.localPosition = new Vector3(-30, btn_Bgr.transform.localPosition.y, btn_Bgr.transform.localPosition.z);
        }
		PlayerCommon.TrackPageView("/News");
	}

	void Start()
	{
		lbl_Header.Text = Localizer.Localize("Label_News");
		FillNews();
	}

	private void FillNews()
	{
		NewsList newsList = new NewsList("greed-corp", 0);


		NewsService.Instance.StartGetNews(newsList, NewsCallback);
	}

	public void Show(bool show)
	{
		if (!show)
			gameObject.transform.localPosition = new Vector3(-10000, 0, gameObject.transform.localPosition.z);
		else
		{
			gameObject.transform.localPosition = new Vector3(0, 0, gameObject.transform.localPosition.z);
			PlayerCommon.TrackPageView("/News");
		}

	}

	private void ShowArticle(News news)
	{
		this.isInArticle = true;
		if (news != null)
		{
			article.ShowArticle(news);
			PlayerCommon.TrackPageView(string.Format("/News/{0} - {1}", news.Id, news.Title));
		}
		foreach (NewsLine each in lNewsLines)
		{
			each.Show(false);
		}
	}

	private void OnArticleBack()
	{
		article.HideArticle();

		foreach (NewsLine each in lNewsLines)
		{

			// Rows the callback left without news stay hidden when returning from an article.
			if (each.News != null)
			{
				each.Show(true);
			}
		}
		isInArticle = false;
	}

	private void OnThumbnail(NewsList result)
	{
		if (result.Thumbnail != null && OnThumbnailArrived != null)
		{
			OnThumbnailArrived(result.Thumbnail);
		}
	}

	#region service callback

	/// <summary>
	/// Lines beyond the number of news items are hidden; items beyond the number of lines are not
	/// shown at all. A failed request leaves every line hidden.
	/// </summary>
	private void NewsCallback(NewsList result, bool hasError)
	{
		if (hasError || result == null)
			return;

		result.OnThumbnailLoaded += new NewsList.OnSingleImageLoadedDelegate(OnThumbnail);
		result.StartLoadThumbnail();

		int i = 0;
		// i carries on into the next loop: with 3 items and 5 rows, rows 0 to 2 are filled and
		// shown, and rows 3 and 4 are hidden.
		for (; i < result.News.Count && i < lNewsLines.Count; i++)
		{
			lNewsLines[i].SetNews(result.News[i]);
			lNewsLines[i].Show(true);

			// Every filled row subscribes to the same image event and filters by news id itself.
			result.OnImageLoaded += new NewsList.OnImageLoadedDelegate(lNewsLines[i].OnImageLoaded);
		}
		result.StartLoadImages();

		for (; i < lNewsLines.Count; i++)
		{
			lNewsLines[i].Show(false);
		}
	}

	#endregion

	private void OnBtn_ExitInput(ref POINTER_INFO ptr)
	{
		switch (ptr.evt)
		{
			case POINTER_INFO.INPUT_EVENT.TAP:
				// While an article is open, exit acts like the article's back button instead of
				// closing the panel.
				if (isInArticle)
					OnArticleBack();
				else
					Show(false);
				break;
			default:
				break;
		}
	}

	public delegate void dOnThumbnailArrived(Texture2D tex);
}
