/*
 * Fades a full-screen logo in, holds it, then fades out and moves on. OnGUI steps alpha each frame
 * in the direction set by FadeIn or FadeOut; full opacity starts a hold that also adds
 * PreloadScene in the background, and zero after a quit loads IntroVideo, or MainMenu when a key
 * or touch forced the quit.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System.Security.Cryptography;

public class LogoScript : MonoBehaviour {
	
	public float fadeSpeed = 0.3f;
	public Texture2D LogoTexture;
	public float waitOnFull = 1.5f;
	
	bool quitStarted;
	bool forcedQuit;
	
	private int drawDepth = -1000;
	private float alpha = 1.0f;
	private int fadeDir = -1;
	
    void Start()
	{
		alpha = 0.0f;
		FadeIn();
		// Counts launches in PlayerPrefs; with no stored value the default -1 makes the first
		// launch 0.
		Crosspromo.startCount = PlayerPrefs.GetInt("StartCount", -1) + 1;
        PlayerPrefs.SetInt("StartCount", Crosspromo.startCount);
		Debug.Log("StartCount: " + Crosspromo.startCount);
	}
	
	void Update()
	{
		if(Input.anyKey || (Input.touchCount > 0)) {
			forcedQuit = true;
			StartQuit();
		}
	}
	
    void OnGUI()
    {
		alpha += fadeDir * fadeSpeed * Time.deltaTime;	
		alpha = Mathf.Clamp01(alpha);
		
		GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, alpha);
		GUI.depth = drawDepth;
		
		GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height), LogoTexture);
			
		// Clamp01 pins alpha at exactly 1 and 0, so these equality checks can be met; quitStarted
		// keeps the hold coroutine from starting twice.
		if(!quitStarted && alpha == 1.0)
		{
			StartCoroutine(WaitToFadeOut());
		}
		
		if(quitStarted && alpha == 0)
		{
			if(forcedQuit) {
				Application.LoadLevel("MainMenu");
			} else {
				Application.LoadLevel("IntroVideo");
			}
		}
    }
		
	IEnumerator WaitToFadeOut()
	{
		quitStarted = true;
		yield return 0;
		yield return 0;
		Application.LoadLevelAdditiveAsync("PreloadScene");
		yield return new WaitForSeconds(waitOnFull);
		StartQuit();
	}
	
	public void FadeIn()
	{
		fadeDir = 1;
	}
	
	public void FadeOut()
	{
		fadeDir = -1;
	}
	
	public void StartQuit()
	{
		quitStarted = true;
		FadeOut();
	}
	
	/// <summary>
	/// Returns the MD5 digest of the UTF-8 bytes as 32 lowercase hex characters, two per byte.
	/// </summary>
	string GetMD5Hash(string input)
	{
	    MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
	    byte[] bs = System.Text.Encoding.UTF8.GetBytes(input);
	    bs = x.ComputeHash(bs);
	    System.Text.StringBuilder s = new System.Text.StringBuilder();
	    foreach (byte b in bs)
	    {
	        s.Append(b.ToString("x2").ToLower());
	    }
	    return s.ToString();
	}
}
