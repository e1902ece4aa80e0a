/*
 * StartLoadScene stores the target name in a static field and adds the LoadingScreen scene, whose
 * script reads that field in Start and loads the target asynchronously.
 */
using UnityEngine;

public class LoadingScript : MonoBehaviour {
	private static string SceneToLoad;
	
	private string sceneName;
	private int mX;
	private int mY;
	private int dX;
	private int dY;
	
	// Use this for initialization
	void Start () {
		
		sceneName = SceneToLoad;
		
		Debug.Log(string.Format("Start loading screen: {0}", sceneName));
		
		Application.LoadLevelAsync(sceneName);
	}

	void OnDisable() {
		Debug.Log(string.Format("\"{0}\" Loaded", sceneName));
	}
	
	public static void StartLoadScene(string sceneName) {
		SceneToLoad = sceneName;
		Application.LoadLevelAdditive("LoadingScreen");
	}
}
