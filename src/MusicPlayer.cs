/*
 * Holds the persistent menu music and interface sound sources, with music and effects volumes
 * saved in PlayerPrefs. Changing the music mode first silences the in-game manager's music when
 * that singleton exists.
 */
using UnityEngine;


public class MusicPlayer : MonoBehaviour {

	public AudioSource MusicSource;

	public AudioSource InterfaceSource;
	public AudioClip[] InterfaceSounds;

	/// <summary>
	/// A value of -1 marks the volumes as not yet loaded; Awake reads PlayerPrefs only while it
	/// holds, with defaults of 1 and 0.5.
	/// </summary>
	private float musicVolume = -1;
	public float MusicVolume {
		get {
			return musicVolume;
		}
		set {
			if(musicVolume == value)
				return;
			
			PlayerPrefs.SetFloat("MusicVolume", musicVolume = value);
			MusicSource.volume = value;
			// The check avoids the Instance getter, which would start a scene load when no manager
			// exists.
			if ( IngameSoundManager.IsSingletonCreated() )
				IngameSoundManager.Instance.MusicSource.volume = value;
		}
	}

	private float effectsVolume;
	public float EffectsVolume {
		get {
			return effectsVolume;
		}
		set {
			if(effectsVolume == value)
				return;
			
			PlayerPrefs.SetFloat("EffectsVolume", effectsVolume = value);
			InterfaceSource.volume = value;
		}
	}

	private MusicModes CurrentMode;

	void Awake() {
		if(MusicVolume < 0)
		{
			MusicVolume = PlayerPrefs.GetFloat("MusicVolume", 1f);
			EffectsVolume = PlayerPrefs.GetFloat("EffectsVolume", 0.5f);
		}

		DontDestroyOnLoad(gameObject);
		DontDestroyOnLoad(InterfaceSource);
		DontDestroyOnLoad(MusicSource);
	}
	
	public void SetMusicMode(MusicModes mode)
	{
		this.SetMusicMode(mode, false);
	}
	
	public void SetMusicMode(MusicModes mode, bool force)
	{
		if ( IngameSoundManager.IsSingletonCreated() )
			IngameSoundManager.Instance.SetMusicMode(MusicModes.None);

		if (MusicSource == null || (CurrentMode == mode && !force) )
			return;
				
		// Menu turns looping on, and None stops playback and returns; other modes play the current
		// clip with its loop setting unchanged.
		switch (CurrentMode = mode)
		{
			case MusicModes.Menu:
				MusicSource.loop = true;
				break;

			case MusicModes.None:
				MusicSource.Stop();
				return;
		}
		
		MusicSource.volume = MusicVolume;
		MusicSource.Play();		
	}
	
	public void PlayGUI(GeneralGUISounds sound)
	{
		if (InterfaceSource == null || EffectsVolume == 0.0f)
			return;
		
		InterfaceSource.clip = InterfaceSounds[(int) sound];
		InterfaceSource.volume = EffectsVolume;
		InterfaceSource.Play();
	}
}
