/*
 * Creates the MusicPlayer prefab from Resources on first access and keeps its component for every
 * later call.
 */
using UnityEngine;

public class SoundManager
{
	private static MusicPlayer instance;
	
	public static MusicPlayer Instance
	{
		get
		{
			if (instance == null)
			{
				instance = (UnityEngine.Object.Instantiate(Resources.Load("MusicPlayer")) as GameObject).GetComponent<MusicPlayer>();
				return instance;
			}
			
			return instance;			
		}
		private set { instance = value; }
	}
}
