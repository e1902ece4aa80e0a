using UnityEngine;

public class PreloadScript : MonoBehaviour {
	public Texture2D[] PreloadTextures;
	// Use this for initialization
	void Start () {	
		// Kept across scene loads so the referenced textures stay in memory after the logo scene
		// is replaced.
		DontDestroyOnLoad(gameObject);
	}
}
