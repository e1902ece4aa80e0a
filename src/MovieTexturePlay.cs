/*
 * Plays the intro movie full screen on a black background, fitted with its aspect kept and
 * cancelled by input. It uses mp4 on Android and mov elsewhere, then loads the MainMenu level.
 */
using UnityEngine;

public class MovieTexturePlay : MonoBehaviour {

    public const string IntroVideoExtension_iOS = "mov"; 
    public const string IntroVideoExtension_Android = "mp4"; 

	// Use this for initialization
	void Start () 
    {
        string introVideoUrl = string.Format("Greed Corp intro.{0}", 
            Application.platform == RuntimePlatform.Android ? IntroVideoExtension_Android : IntroVideoExtension_iOS);
        Handheld.PlayFullScreenMovie(introVideoUrl, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
        Application.LoadLevel("MainMenu");
    }
	
}
