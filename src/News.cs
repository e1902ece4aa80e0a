/*
 * Downloads a news feed and its images. NewsService, a scene-persistent singleton, builds the
 * request address from a NewsList's abbreviation, device type and count, fetches XML through WWW
 * in a coroutine, fills the NewsList from the response element and then calls back. NewsList turns
 * the item nodes into News objects. StartLoadThumbnail and StartLoadImages each spawn a
 * NewsImageLoader from a prefab, which fetches the static BaseUri plus the file name and then
 * destroys itself. Completion is reported through NewsList's OnThumbnailLoaded and OnImageLoaded
 * events. Images can load only after a feed response has set BaseUri.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Xml;

/// <summary>
/// A single-use loader: after its one request it removes its own GameObject.
/// </summary>
public class NewsImageLoader : MonoBehaviour
{
    public delegate void Callback(Texture2D image, bool hasError);
    
    private IEnumerator SendRequest(string imageUrl, Callback callback)
    {
        WWW www = new WWW(imageUrl);
        yield return www;
        try
        {
            // The load counts as failed on a WWW error or when the response text contains "Error"
            // anywhere. On failure the callback receives a null texture.
            bool hasError = (www.error != null && www.error.Length > 0) || www.text.Contains("Error");

            string text = hasError ? string.Empty : www.text;
            if (hasError)
            {
                Debug.LogError(string.Format("Error in server communication: {0} text: {1} ", www.error, text));
            }

            // invoke callback because of result
            callback(hasError ? null : www.texture, hasError);
        }
        finally
        {
            // Runs even if the callback throws, so the loader object is always destroyed after its
            // single request.
            www.Dispose();
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Starts loading the image from the given URL.
    /// </summary>
    /// <param name="imageUrl">Image URL.</param>
    /// <param name="callback">Callback.</param>
    public void StartGetImage(string imageUrl, Callback callback)
    {        
        StartCoroutine(SendRequest(imageUrl, callback));
    }
}


/// <summary>
/// One news item parsed from an item node. It reports the end of its image load to Parent.
/// </summary>
public class News
{
    public News(NewsList parent)
    {
        Parent = parent;          
    }

    public int Id
    {
        get;
        private set;
    }

    public string Title
    {
        get;
        private set;
    }

    public string Description
    {
        get;
        private set;
    }

    public DateTime Created
    {
        get;
        private set;
    }

    public string LinkText
    {
        get;
        private set;
    }

    public string LinkUrl
    {
        get;
        private set;
    }

    public string ImageName
    {
        get;
        private set;
    }

    public Texture2D Image
    {
        get;
        private set;
    }

    public bool ImageLoaded
    {
        get;
        private set;
    }

    public NewsList Parent
    {
        get;
        private set;
    }

    public void LoadFromXml(XmlNode node)
    {
        // A missing element makes the indexer return null, and non-numeric text makes int.Parse
        // throw. Either exception reaches NewsService's catch, which passes a null list to the
        // callback.
        Id = int.Parse(node["id"].InnerText);        
        Title = node["title"].InnerText;
        Description = node["description"].InnerText;

        // The value is read as seconds since the Unix epoch.
        Created = UnixTimeStampToDateTime(int.Parse(node["created"].InnerText));

        LinkText = node["link_text"].InnerText;
        LinkUrl = node["link_url"].InnerText;

        ImageName = node["image"].InnerText;

        // Items with no image name count as loaded already, so StartLoadImage notifies the parent
        // at once without a download.
        ImageLoaded = string.IsNullOrEmpty(ImageName);
    }
    
    /// <summary>
    /// Once loaded, a repeat call notifies Parent again synchronously instead of downloading again.
    /// </summary>
    public void StartLoadImage()
    {
        if (!ImageLoaded)
        {
           try
            {
                //run the Loader Object
                GameObject loaderGo = UnityEngine.Object.Instantiate(Resources.Load("NewsImageLoaderPrefab")) as GameObject;

                NewsImageLoader loader = loaderGo.GetComponent<NewsImageLoader>();
                // The address is the static NewsList.BaseUri followed by ImageName. For example,
                // "img/" and "a.png" give "img/a.png".
                loader.StartGetImage(string.Format("{0}{1}",NewsList.BaseUri,ImageName), OnImageLoaded);
                } catch (Exception ex)
                 {
                	Debug.Log(ex.Message);
                }
            
        }
        else
        {
            Parent.OnNewsImageLoaded(this);
        }
    }

    /// <summary>
    /// Marks the item loaded even on error, leaving Image null, so Parent hears about every item
    /// either way.
    /// </summary>
    private void OnImageLoaded(Texture2D image, bool hasError)
    {
        Image = image;
        ImageLoaded = true;
        Parent.OnNewsImageLoaded(this);
		
    }
    
    
        /// <summary>
        /// Unix time stamp is seconds past epoch
        /// </summary>
        public static DateTime UnixTimeStampToDateTime( double unixTimeStamp )
        {
            // Unix timestamp is seconds past epoch
            System.DateTime dtDateTime = new DateTime(1970,1,1,0,0,0,0);
            // The epoch DateTime has unspecified kind, and ToLocalTime treats that as UTC. A value
            // of 86400 is the epoch plus one day, converted to local time.
            dtDateTime = dtDateTime.AddSeconds( unixTimeStamp ).ToLocalTime();
            return dtDateTime;
        }
    
}

/// <summary>
/// Holds one feed and its items. A LoadCount of 0 requests all items.
/// </summary>
public class NewsList
{
    public delegate void OnSingleImageLoadedDelegate(NewsList sender);
    public event OnSingleImageLoadedDelegate OnThumbnailLoaded;
    public delegate void OnImageLoadedDelegate(NewsList sender, News news);
    public event OnImageLoadedDelegate OnImageLoaded;
    
    public NewsList(string abr, int loadCount)
    {
        // Negative counts are rejected here, so GetUrl only ever sees 0 ("all") or a positive
        // number.
        if (loadCount < 0)
        {
            throw new ArgumentException("LoadCount must be a non negative number. 0 means all news will be downloaded.");
        }

        Abreviation = abr;
        LoadCount = loadCount;
        News = new System.Collections.Generic.List<News>();
    }

    /// <summary>
    /// Static and shared by all lists; the most recently parsed response sets it.
    /// </summary>
    public static string BaseUri
    {
        get;
        private set;
    }

    public int LoadCount
    {
        get;
        private set;
    }

    public string Abreviation
    {
        get;
        private set;
    }

    public string ThumbnailName
    {
        get;
        private set;
    }

    public Texture2D Thumbnail
    {
        get;
        private set;
    }

    public bool ThumbnailLoaded
    {
        get;
        private set;
    }


    public System.Collections.Generic.List<News> News
    {
        get;
        private set;
    }

  

    /// <summary>
    /// Requires uri and thumbnail elements, otherwise a NullReferenceException is thrown. It resets
    /// the thumbnail state and replaces the item list.
    /// </summary>
    public void LoadFromXml(XmlNode responseNode)
    {
        BaseUri = responseNode["uri"].InnerText;
        ThumbnailName = responseNode["thumbnail"].InnerText;
        ThumbnailLoaded = false;
		// Without a news element the list stays empty. Only children named "item" become News
		// objects.
		XmlNode newsNode = responseNode["news"];
		News.Clear();
		if (newsNode != null)
		{
	        foreach (XmlNode node in newsNode.ChildNodes)
	        {
	            if (node.LocalName == "item")
	            {				
					News news = new News(this);
					// The item is added before parsing, so if parsing throws, a partly filled News
					// stays in the list.
					News.Add(news);
					news.LoadFromXml(node);
				}
			}
		}
    }
    
     /// <summary>
     /// Does nothing once the thumbnail is loaded, and no event is raised in that case.
     /// </summary>
     public void StartLoadThumbnail()
    {
        if (!ThumbnailLoaded)
        {
           try
            {
                //run the Loader Object
                GameObject loaderGo = UnityEngine.Object.Instantiate(Resources.Load("NewsImageLoaderPrefab")) as GameObject;

                NewsImageLoader loader = loaderGo.GetComponent<NewsImageLoader>();
                
                loader.StartGetImage(string.Format("{0}{1}",BaseUri,ThumbnailName), OnThumbnailImageLoaded);
                } catch (Exception ex)
                 {
                	Debug.Log(ex.Message);
                }
            
        }
        
    }

    /// <summary>
    /// Sets ThumbnailLoaded and raises the event even on error, with Thumbnail null.
    /// </summary>
    private void OnThumbnailImageLoaded(Texture2D image, bool hasError)
    {
        Thumbnail = image;
        ThumbnailLoaded = true;

        if (OnThumbnailLoaded != null)
        {
            OnThumbnailLoaded(this);
        }
    }
    
    /// <summary>
    /// Starts every item's image load. Items that have no image raise OnImageLoaded synchronously
    /// within this call.
    /// </summary>
    public void StartLoadImages()
    {
        foreach (News news in News)
        {
            news.StartLoadImage();
        }
    }
    
    /// <summary>
    /// News items call this after their image load ends; it forwards the item to subscribers of
    /// OnImageLoaded.
    /// </summary>
    public void OnNewsImageLoaded(News news)
    {
        if (OnImageLoaded != null)
        {
            OnImageLoaded(this, news);
        }

    }
}

/// <summary>
/// Used to get the Properties of the news
/// </summary>
public class NewsService : MonoBehaviour
{    
    public delegate void Callback(NewsList result, bool hasError);

    /// <summary>
    /// The format fields are: {0} the abbreviation, {1} "-hd" on non-phone builds and empty
    /// otherwise, {2} the OS string, {3} the count or "all". For example, "en" on a tablet with
    /// count 5 fills in "en", "-hd", "android-tablet" and "5".
    /// </summary>
    public static string BaseUrl = "http://news.example/game-news/api/get_news/{0}{1}/{2}/{3}";
    private static NewsService instance;

    /// <summary>
    /// Created lazily from the NewsPrefab resource and kept alive across scene loads with
    /// DontDestroyOnLoad.
    /// </summary>
    public static NewsService Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = Instantiate(Resources.Load("NewsPrefab")) as GameObject;
                DontDestroyOnLoad(go);
                return instance = go.GetComponent<NewsService>();
            }

            return instance;
        }
    }

    /// <summary>
    /// Gets the URL that contains the news for the given list
    /// </summary>
    /// <param name="list">List.</param>
    protected string GetUrl(NewsList list)
    {
        string osType = "android-tablet";
        bool isPhone = false;

        // PlayerCommon.IsMobileBuild alone picks phone or tablet; the initial values above are
        // overwritten.
        isPhone = PlayerCommon.IsMobileBuild;
        osType = isPhone ? "android-phone" : "android-tablet";        
        return string.Format(BaseUrl, list.Abreviation, isPhone?String.Empty: "-hd", osType, list.LoadCount == 0 ? "all" : list.LoadCount.ToString());
    }


    private IEnumerator SendRequest(NewsList result, Callback callback)
    {
        WWW www = new WWW(GetUrl(result));
        try
        {
            yield return www;
            bool hasError = (www.error != null && www.error.Length > 0) || www.text.Contains("Error");

            string text = hasError ? string.Empty : www.text;

            if (hasError)
            {
                Debug.LogError(string.Format("Error in server communication: {0} text: {1} ", www.error, text));
            }


            if (!hasError)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, the parser does not fetch external DTDs or entities.
                    doc.XmlResolver = null;
                    doc.LoadXml(text);
					
					// A missing response or news element throws here and ends in the catch below.
					// An error element marks the request failed but leaves the list unchanged.
					if (doc["response"]["news"]["error"] != null)
					{
						hasError = true;
					}
					else
					{
						result.LoadFromXml(doc["response"]);
					}
                }
                catch (Exception ex)
                {
                    Debug.Log(string.Format("Exception while loading news xml: {0}", ex.Message));
                    // A parse exception passes a null list to the callback. A network error passes
                    // the original list unchanged.
                    result = null;
                    hasError = true;

                }
            }

            // invoke callback because of result
            callback(result, hasError);
        }
        finally
        {
            www.Dispose();
        }
    }


    /// <summary>
    /// Starts the request to the server for the given List.
    /// </summary>
    /// <param name="list">List.</param>
    /// <param name="callback">Callback.</param>
    public void StartGetNews(NewsList list, Callback callback)
    {
        // A null list fails immediately, before any request starts.
        if (list == null)
        {
            throw new ArgumentNullException();
        }

        StartCoroutine(SendRequest(list, callback));
    }
}
