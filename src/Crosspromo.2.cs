using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Security.Cryptography;

/// <summary>
/// Utilize Crosspromo Banner.
/// </summary>
public class Crosspromo : MonoBehaviour {

    // 크로스 프로모 Header 사이즈
    public static int headerSize = 40;
    // 크로스 프로모 의미없는 처분.. 그래서 변수 이름을 startCount로..
    public static int startCount = -1;
	
    // Info API info
    public static string crosspromoListURL = "http://crosspromo.publisher.example/promo/add_device/xml/";
    private static string crosspromoFirstURL = "/thanks";
    public static string crosspromoURL = "http://crosspromo.publisher.example/promo/show/game/{0}/device/{1}/platform/{2}/type/{3}/os/{4}/version/{5}";
    
    // Game info - 주의 : 서버로 부터 할당받은 정보 !!!
    private static string game_id = "25";
    private static string game_version_iPad = "1.2.2";
    private static string game_version_iPhone = "1.0.3";
    private static string game_version_andriodPhone = "1.7";
    private static string game_version_andriodTablet = "1.7";
	
    // Device infos
    private static string device_id;
    private static string platform_type;
    private static string platform_name;
    private static string os_version;
    private static string game_name;
    private static string game_version = string.Empty;
    private static string opengl;
    private static string device;
    private static string width;
    private static string height;
    
    // Webview
    private WebViewObject webViewObject;
    
    // 웹뷰가 열렸는지 확인용 변수
    private bool isCrosspromoOpen = false;
    private static bool hasCrosspromoList = false;
    public static bool IsPaidApp
    {
        get; 
        private set;
    }

    public UIButton btn_Crosspromo;

    private bool visibility = true;
    private Vector3 scaleVector = new Vector3(1.25f, 1.25f, 1.25f);

    void Awake()
    {
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
            btn_Crosspromo.transform.localScale = scaleVector;
            Vector3 vecAdj = btn_Crosspromo.transform.localPosition;
            btn_Crosspromo.transform.localPosition = new Vector3(vecAdj.x * 1.25f, vecAdj.y * 1.25f - 108.0f, vecAdj.z * 1.25f);
        }
    }

    void Start ()
    {
        // 크로스 프로모 해더 부분..
        #if UNITY_IPHONE || UNITY_ANDROID
        if (Screen.dpi > 200)
        {
            headerSize = 80;
        }
        else
        {
            headerSize = 40;
        }
        #else
        headerSize = 40;
        #endif

        
        // Device info
        device_id = GetMD5Hash(PlayerCommon.GetDeviceIDforCrossPromo());
        platform_type = GfxSettings.IsMobile ? "phone" : "tablet";
        platform_name = PlayerCommon.GetPlatformName();
	    os_version = GetOSVersion();
        game_name = "Greed Corp";
	  
	 	if (Application.platform == RuntimePlatform.IPhonePlayer) {
            game_version = GfxSettings.IsMobile ? game_version_iPhone : game_version_iPad;
        } else if (Application.platform == RuntimePlatform.Android) {
           game_version = PlayerCommon.GetAndroidGameVersion();
        }
		
        opengl = GetOpenGLVersion();
        device = GetDeviceName();
	    width = Screen.width.ToString();
	    height = Screen.height.ToString();
	    
	    IsPaidApp = true;

		StartCoroutine(PostIds());
        
        if (btn_Crosspromo != null)
        {
            btn_Crosspromo.SetInputDelegate(OnBtn_GetMoreInput);
        }
	}

	IEnumerator PostIds ()
    {
		WWWForm form = new WWWForm();

        form.AddField("device_id", device_id);
		form.AddField("platform_type", platform_type);
		form.AddField("platform_name", platform_name);
		form.AddField("os_version", os_version);
		form.AddField("game_name", game_name);
		form.AddField("game_version", game_version);
		form.AddField("opengl", opengl);
		form.AddField("width", width);
		form.AddField("height", height);
        form.AddField("device", device);
		
        // Upload to a cgi script
        WWW wwwResult = new WWW(crosspromoListURL, form);
        yield return wwwResult;

        if (wwwResult.error != null && wwwResult.error != string.Empty)
        {
            print("Error downloading: " + wwwResult.error);
        }
        else
        {
            Debug.Log(wwwResult.text);
            
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(wwwResult.text);

            game_id = doc["success"]["game"].InnerText;
            hasCrosspromoList = doc["success"]["has_list"].InnerText == "1";

            if (startCount == 0)
            {
                StartCoroutine(ShowThanksPage());
            }
            else
            {
                if (IsPaidApp == false && hasCrosspromoList)
                {
                    StartCoroutine(ShowCrosspromo());
                }
            }
        }
    }

    public void CreateWebView(string Url)
    {
        if (webViewObject != null)
            DestroyImmediate(webViewObject.gameObject);
        webViewObject = null;
        
        webViewObject = (new GameObject("WebViewObject")).AddComponent<WebViewObject>();
        webViewObject.Init(WebViewCallBack);
        webViewObject.LoadURL(Url);
        webViewObject.SetMargins(0, headerSize, 0, 0);
        switch(Application.platform)
        {
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.IPhonePlayer:
                webViewObject.EvaluateJS(
                    @"window.addEventListener('load', function() {" +
                    @"	window.Unity = {" +
                    @"		call:function(msg) {" +
                    @"			var iframe = document.createElement('IFRAME');" +
                    @"			iframe.setAttribute('src', 'unity:' + msg);" +
                    @"			document.documentElement.appendChild(iframe);" +
                    @"			iframe.parentNode.removeChild(iframe);" +
                    @"			iframe = null;" +
                    @"		}" +
                    @"	}}, false);");
                    break;
        }
        webViewObject.EvaluateJS(
            @"window.addEventListener('load', function() {" +
            @"	window.addEventListener('click', function(event) {" +
            @"		Unity.call(jQuery(event.target).is('a') ? jQuery(event.target).attr('href') : jQuery(event.target).parents('a:first').attr('href'));" +
            @"	}, false);}, false);");
    }

    // 콜백 처리
    public void WebViewCallBack(string msg)
    {
        Debug.Log(string.Format("CallFromJS[{0}]", msg));
        if(msg != "undefined") {
            OpenURL(msg);
        }
    }

    // 웹뷰 닫기
	private void CloseWebview()
    {
		CommonPopupManager.Instance.closePopup();

        if (webViewObject != null)
        {
		    webViewObject.SetVisibility(false);
		    DestroyImmediate(webViewObject.gameObject);
		}
        webViewObject = null;
        isCrosspromoOpen = false;

        Time.timeScale = 1.0f;
		Debug.Log("Webview closed!");
	}

    // 첫 인사말 표시
    public IEnumerator ShowThanksPage()
    {
        if (startCount == 0)
        {
            // The greeting waits for an open popup (the first run's name input) to close.
            while (CommonPopupManager.Instance.IsPopupOpen)
                yield return null;

            // 웹뷰 열기
            string url = string.Format(crosspromoURL, game_id, device_id, platform_name, platform_type, os_version, game_version);
            url = url + crosspromoFirstURL;
            
            Debug.Log(url);

            startCount++;
            PlayerPrefs.SetInt("StartCount", startCount);

			CommonPopupManager.Instance.throwCrossPromo(headerSize, OnCloseWebview, OnClickWebview);

            CreateWebView(url);
            yield return new WaitForSeconds(0.5f);
            // 로딩 후 띄위기
            webViewObject.SetVisibility(true);
            
            // 잠깐 Pause인사!
            Time.timeScale = 0.0f;
            // Real time: a scaled wait never ends while timeScale is 0.
            float until = Time.realtimeSinceStartup + 3.0f;
            while (Time.realtimeSinceStartup < until)
                yield return null;

            OnCloseWebview();
            Time.timeScale = 1.0f;
        }

        // 일반 크로스 프로모 실행
        if (IsPaidApp == false && hasCrosspromoList)
        {
            StartCoroutine(ShowCrosspromo());
        }
    }

    // 크로스 프로모 메인 출력
    public IEnumerator ShowCrosspromo ()
    {

        if (hasCrosspromoList)
        {
			CommonPopupManager.Instance.throwCrossPromo(headerSize, OnCloseWebview, OnClickWebview);

            // 웹뷰 열기
            string url = string.Format(crosspromoURL, game_id, device_id, platform_name, platform_type, os_version, game_version);
            Debug.Log(url);

            CreateWebView(url);
            webViewObject.SetVisibility(true);
            isCrosspromoOpen = true;

            Time.timeScale = 0.0f;
            yield return null;
        }
	}

    // url Open
    public void OpenURL(string url)
    {
        Debug.Log("Open URL: " + url);

        if (IsCrosspromoHost(url))
        {
            // 같은 도메인
            webViewObject.LoadURL(url);
        }
        else
        {
            Application.OpenURL(url);
        }
	}

    private static bool IsCrosspromoHost(string url)
    {
        string promoHost = new System.Uri(crosspromoListURL).Host;
        System.Uri target;
        if (!System.Uri.TryCreate(url, System.UriKind.Absolute, out target))
        {
            return false;
        }
        if (target.Scheme != System.Uri.UriSchemeHttp && target.Scheme != System.Uri.UriSchemeHttps)
        {
            return false;
        }
        string host = target.Host;
        return string.Equals(host, promoHost, System.StringComparison.OrdinalIgnoreCase)
            || host.EndsWith("." + promoHost, System.StringComparison.OrdinalIgnoreCase);
    }

    public IEnumerator OpenBrowser(string url)
    {
        Debug.Log("OpenBrowser");
        yield return null;
        Application.OpenURL(url);
    }

    public void OpenMarket(string url)
    {
        Debug.Log("OpenMarket: " + url);
        Application.OpenURL(url);
    }

	// Delegates

    private void OnClickWebview(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.NO_CHANGE)
        {
            return;
        }

        InputActions type = InputActions.PRESS; 
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.TAP:
                webViewObject.SendInput(InputActions.PRESS, (int)ptr.devicePos.x, Screen.height - (int)ptr.devicePos.y);
                type = InputActions.RELEASE;
                break;
            case POINTER_INFO.INPUT_EVENT.PRESS:
                type = InputActions.PRESS;
                break;
            case POINTER_INFO.INPUT_EVENT.MOVE:
            case POINTER_INFO.INPUT_EVENT.DRAG:
                type = InputActions.MOVE;
                break;
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
            case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
                type = InputActions.NONE;
                break;
        }
        webViewObject.SendInput(type, (int)ptr.devicePos.x, Screen.height - (int)ptr.devicePos.y);

    }

    private void OnCloseWebview()
    {
		CloseWebview();
    }

	// Pause callbacks
    public void OnApplicationFocus(bool focus)
    {
        Debug.Log("Sleep: " + !focus);

        if (focus && isCrosspromoOpen)
        {
            if (webViewObject == null)
            {
                string url = string.Format(crosspromoURL, game_id, device_id, platform_name, platform_type, os_version, game_version);
                Debug.Log(url);
                
                CreateWebView(url);
                webViewObject.SetVisibility(true);
                Time.timeScale = 0.0f;
            }
            else
            {
                webViewObject.SetVisibility(false);
                webViewObject.SetVisibility(true);
            }
        }
    }

    private void OnBtn_GetMoreInput(ref POINTER_INFO ptr )
    {
        switch ( ptr.evt )
        {
        case POINTER_INFO.INPUT_EVENT.TAP:
            StartCoroutine( ShowCrosspromo() );
            Debug.Log( "Open Crosspromo" );
        	break;
        }
    }

    public static string GetMD5Hash(string input)
    {
        MD5 md5Hasher = MD5.Create();

        // Convert the input string to a byte array and compute the hash.
        byte[] data = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(input));

        // Create a new Stringbuilder to collect the bytes
        // and create a string.
        StringBuilder sBuilder = new StringBuilder();

        // Loop through each byte of the hashed data 
        // and format each one as a hexadecimal string.
        for (int i = 0; i < data.Length; i++)
        {
            sBuilder.Append(data[i].ToString("x2").ToLower());
        }

        // Return the hexadecimal string.
        return sBuilder.ToString();
    }

    private string GetOpenGLVersion ()
    {
        string version = SystemInfo.graphicsDeviceVersion.ToLower ();
        if( version.StartsWith( "opengl es ") )
        {
            version = version.Replace( "opengl es ", string.Empty );
            int watchPos = version.IndexOf( " " );
            if( watchPos > 0 )
            {
                version = version.Substring( 0, watchPos );
            }
            return version;
        }
        return string.Empty;
    }

    public static string GetOSVersion ()
    {
        string osVersion = SystemInfo.operatingSystem.ToLower ();
        osVersion = osVersion.Replace ("android os ", string.Empty);
        osVersion = osVersion.Replace ("iphone os ", string.Empty);
        osVersion = osVersion.Replace ("mac os x ", string.Empty);
		
        int watchPos = osVersion.IndexOf (" ");
        if (watchPos > 0)
        {
            osVersion = osVersion.Substring (0, watchPos);
        }
        Debug.Log(osVersion);
        return osVersion;
    }
	
	public static string GetDeviceName()
	{
		string name = string.Empty;
		
		return name;
	}
}
