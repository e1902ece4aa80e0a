/*
 * Plays in-game music, ambient loops, interface sounds and positional effects through one
 * persistent instance held in a static field. The Instance getter starts loading the scene that
 * holds the manager, Awake registers the first copy and destroys any later one, and Update
 * restarts the music whenever a track ends. Music and effect volumes come from SoundManager's
 * MusicPlayer, while the ambient volume is a separate static setting kept in PlayerPrefs. Effect
 * methods pick a clip from IngameSounds by enum value or offset and play it on an AudioSource
 * found on, or added to, the given object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class IngameSoundManager : MonoBehaviour
{
	public AudioSource MusicSource;
	public AudioClip[] IngameMusics;
		
	public AudioSource AmbientSource;
	public AudioClip[] AmbientSounds;
	private static float ambientVolume;
	 /// <summary>
	 /// Runs once before the type is first used and reads the saved ambient volume, 0.4 by default,
	 /// through the setter; a nonzero value differs from the initial 0, so it is written back, and
	 /// with no instance yet no source is touched.
	 /// </summary>
	 static IngameSoundManager()
	{
		AmbientVolume = PlayerPrefs.GetFloat ("AmbientVolume", 0.4f);
	}
	private MusicModes Mode { get; set; }

	public static float AmbientVolume {
		get{
			return ambientVolume;
		}
		set{
			// Equal values return early, so repeated sets neither write PlayerPrefs nor touch the
			// source.
			if(ambientVolume == value)
				return;
			
			PlayerPrefs.SetFloat ("AmbientVolume", ambientVolume = value);
			if (instance != null)
				instance.AmbientSource.volume = value;
		}
	}
	public AudioSource InterfaceSource;
	public AudioClip[] InterfaceSounds;
	
	public AudioSource IngameSource;
	public AudioClip[] IngameSounds;
	public AudioClip[] Ingame1DSounds;
	
	private Dictionary<string, AudioClip> ClipCache = new Dictionary<string, AudioClip>();

	private static IngameSoundManager instance;
	private static AsyncOperation loading;
	
	public static bool IsSingletonCreated(){
		return instance != null;
	}

	public static IngameSoundManager Instance
	{
		get
		{
			// With no instance this starts loading the scene that holds the manager, once, and returns
			// a bare object that has no scene sources, so callers get nulls until Awake runs.
			if (instance == null)
			{
				if (loading == null || loading.isDone)
					loading = Application.LoadLevelAdditiveAsync("IngamePlayerScene");
				return new IngameSoundManager();
			}
			
			return instance;			
		}
		private set { instance = value; }
	}
	
	void Awake()
	{
		// The count includes this object, so any second copy destroys itself and the first one
		// stays registered.
		if (FindSceneObjectsOfType(typeof(IngameSoundManager)).Length > 1)
		{
			Destroy(gameObject);
		}
		else
		{
			DontDestroyOnLoad(gameObject);
			// Because Instance is set first, the MusicPlayer call inside SetMusicMode already
			// finds the singleton and calls back into it.
			Instance = this;
			SetMusicMode(MusicModes.Ingame);
		}
	}
	
	void Update()
	{
		// Tracks play with loop off, so when one finishes this picks a new random track, as long
		// as the mode is not None.
		if (MusicSource != null && Mode != MusicModes.None && !MusicSource.isPlaying)			
		{
			SetMusicMode(MusicModes.Ingame);
		}
	}
	
	public void SetMusicMode(MusicModes mode)
	{
		// Ambient sound stops for None even when music is off or there is no music source, because
		// this runs before the early return below.
		if (mode == MusicModes.None && IsPlayingAmbient()) {
			AmbientSource.Stop ();
		}
		
		
		// With music volume 0 the mode is left unchanged and nothing plays.
		if (MusicSource == null || SoundManager.Instance.MusicVolume == 0.0f)
			return;
		
		switch (mode)
		{
			case MusicModes.None:
				Mode = mode;
				MusicSource.Stop();
				break;

			default:
				// While this singleton exists, MusicPlayer.SetMusicMode calls back into this
				// method with None, which stops MusicSource, stops any playing ambient sound and
				// sets Mode to None; the requested Mode is set only after that call returns.
				SoundManager.Instance.SetMusicMode(MusicModes.None);
				Mode = mode;
				if (MusicSource.isPlaying)
					return;
				
				MusicSource.loop = false;				
				// Random.Range with ints excludes the upper bound, so any index from 0 to Length -
				// 1 can be chosen.
				MusicSource.clip = IngameMusics[UnityEngine.Random.Range(0, IngameMusics.Length)];
				MusicSource.volume = SoundManager.Instance.MusicVolume;
				MusicSource.Play();
				break;				
		}
	}

	public void PlayAmbient (Ambients ambient)
	{
		if (AmbientSource == null || AmbientVolume == 0.0f)
			return;
		
		AmbientSource.clip = AmbientSounds [(int)ambient];
		AmbientSource.volume = AmbientVolume;
		AmbientSource.Play ();
	}

	public void PlayAmbient(VisualThemes theme, bool day)
	{
		Ambients a = Ambients.Grass_Day_1;
		switch (theme) {
		case VisualThemes.Grass:
			// Grass picks 0, 1 or 2 by day and 3, 4 or 5 by night; Rocky gives 7 or 8 and Snow
			// gives 10 or 11, because the upper bound is exclusive. Any other theme keeps
			// Grass_Day_1.
			a = (Ambients)((day ? 0 : 3) + UnityEngine.Random.Range (0, 3));
			break;
		case VisualThemes.Rocky:
			a = (Ambients)UnityEngine.Random.Range (7, 9);
			break;
		case VisualThemes.Snow:
			a = (Ambients)UnityEngine.Random.Range (10, 12);
			break;
		}
		PlayAmbient (a);
	}

	public bool IsPlayingAmbient(){
		return AmbientSource != null && AmbientSource.isPlaying;
	}

	public void PlayGUI(IngameGUISounds sound)
	{
		if (InterfaceSource == null || SoundManager.Instance.EffectsVolume == 0.0f)
			return;
		
		InterfaceSource.clip = InterfaceSounds[(int)sound];
		InterfaceSource.volume = SoundManager.Instance.EffectsVolume;
		InterfaceSource.Play();
	}
	
	public void PlayIngame1DSounds(Ingame1DSounds sound)
	{
		if (IngameSource == null || SoundManager.Instance.EffectsVolume == 0.0f)
			return;
		
		IngameSource.clip = Ingame1DSounds[(int) sound];
		IngameSource.volume = SoundManager.Instance.EffectsVolume;
		IngameSource.Play();
	}

	public AudioClip GetFactionTaxySound(Factions faction)
	{
		AudioClip sound = null;
		// Returns null when the array is missing or the faction is none of the four listed.
		if (Ingame1DSounds == null)
			return sound;
		switch (faction)
		{
			case Factions.Cartel:
				sound = Ingame1DSounds[0];
				break;

			case Factions.Empire:
				sound = Ingame1DSounds[1];
				break;

			case Factions.Freemen:
				sound = Ingame1DSounds[2];
				break;

			case Factions.Pirates:
				sound = Ingame1DSounds[3];
				break;
		}

		return sound;
	}
	
	public void PlayIngameSound(IngameEffectSounds sound, GameObject rootNode)
	{
		// Unlike the other effect methods, this one also checks that the enum value falls inside
		// the array.
		if (IngameSounds == null || IngameSounds.Length <= (int)sound || SoundManager.Instance.EffectsVolume == 0.0f)
			return;
		
		AudioSource ingameSource = FindAudioSource(rootNode);
		
		ingameSource.loop = false;
		ingameSource.clip = IngameSounds[(int) sound];
		ingameSource.volume = SoundManager.Instance.EffectsVolume;
		ingameSource.Play();
	}
	
	public void PlayRandomSelfCollapse(GameObject rootNode)
	{		
		if (IngameSounds == null || SoundManager.Instance.EffectsVolume == 0.0f)
			return;

		AudioSource ingameSource = FindAudioSource(rootNode);
		
		ingameSource.loop = false;
		// Picks one of three consecutive clips starting at Tile_Broken_SelfCollapse, e.g. offsets 0, 1 or 2.
		ingameSource.clip = IngameSounds[(int) IngameEffectSounds.Tile_Broken_SelfCollapse + UnityEngine.Random.Range(0, 3)];
		ingameSource.volume = SoundManager.Instance.EffectsVolume;
		ingameSource.Play();
	}

	public void PlayRandomSideCollapse(GameObject rootNode)
	{
		if (IngameSounds == null || SoundManager.Instance.EffectsVolume == 0.0f)
			return;

		AudioSource ingameSource = FindAudioSource(rootNode);

		ingameSource.loop = false;
		ingameSource.clip = IngameSounds[(int)IngameEffectSounds.Tile_Broken_SideCollapse + UnityEngine.Random.Range (0, 3)];
		ingameSource.volume = SoundManager.Instance.EffectsVolume;
		ingameSource.Play();
	}

	public void PlayRandomTileImpact(GameObject rootNode)
	{
		if (IngameSounds == null || SoundManager.Instance.EffectsVolume == 0.0f)
			return;

		AudioSource ingameSource = FindAudioSource(rootNode);

		ingameSource.loop = false;
		// Range(0, 2) gives only Tile_Impact_1 or the clip right after it.
		ingameSource.clip = IngameSounds[(int)IngameEffectSounds.Tile_Impact_1 + UnityEngine.Random.Range (0, 2)];
		ingameSource.volume = SoundManager.Instance.EffectsVolume;
		ingameSource.Play();
	}
	
	public void PlayFactionSoundEffect(Factions faction, FactionSoundEffects effect, GameObject rootNode)
	{
		if (IngameSounds == null || SoundManager.Instance.EffectsVolume == 0.0f)
			return;
		
		AudioClip clip = null;
		switch(faction)
		{
		case Factions.Cartel:
			// Cartel clips start at index 0, so the effect value is the index itself; the other
			// factions add it to their own first clip, so Empire with effect value 1 uses
			// Empire_Cannon_Fire + 1.
			clip = IngameSounds[(int) effect];
			break;
		
		case Factions.Empire:
			clip = IngameSounds[(int) IngameEffectSounds.Empire_Cannon_Fire + (int) effect];
			break;
			
		case Factions.Freemen:
			clip = IngameSounds[(int) IngameEffectSounds.Kangaroo_Cannon_Fire + (int) effect];
			break;
			
		case Factions.Pirates:
			if (effect == FactionSoundEffects.Cannon_Fire)
			{
				// Pirates fire with one of three cannon clips instead of a faction block.
				PlayPiratesCannonEffect((PiratesCannonEffects) UnityEngine.Random.Range(0, 3), rootNode);
				return;
			}
			else
				clip = IngameSounds[(int) IngameEffectSounds.Pirates_Cannon_Fire_Side + (int) effect];
			break;
		}
		
		AudioSource source = FindAudioSource(rootNode);
		
		source.clip = clip;
		source.volume = SoundManager.Instance.EffectsVolume;
		source.Play();
	}
	
	public void PlayPiratesCannonEffect(PiratesCannonEffects effect, GameObject rootNode)
	{
		if (IngameSounds == null || SoundManager.Instance.EffectsVolume == 0.0f)
			return;
			
		// The effect value is an offset from Pirates_Cannon_Fire_Back, for example 0, 1 or 2 from
		// the random pick in PlayFactionSoundEffect.
		AudioClip clip = IngameSounds[(int) IngameEffectSounds.Pirates_Cannon_Fire_Back + (int) effect];
		
		AudioSource source = FindAudioSource(rootNode);
		
		source.clip = clip;
		source.volume = SoundManager.Instance.EffectsVolume;
		source.Play();
	}
	
	/// <summary>
	/// Without a root, the shared IngameSource is used; otherwise the root's own source, then one
	/// in its children, then a new one with linear rolloff. Volume is reset to 0.5 here, and every
	/// caller in this class sets it again afterwards.
	/// </summary>
	private AudioSource FindAudioSource(GameObject root)
	{
		if (root == null)
			return IngameSource;
		
		AudioSource existingSource = root.GetComponent<AudioSource>();
		if (existingSource == null)
			existingSource = root.GetComponentInChildren<AudioSource>();
		
		if (existingSource == null)
		{
			existingSource = root.AddComponent<AudioSource>();
			existingSource.rolloffMode = AudioRolloffMode.Linear;
		}
		
		existingSource.volume = 0.5f;
		
		return existingSource;
	}
	
	public IEnumerator PlayWWWClip(string name, GameObject rootNode, float volume)
	{
		AudioClip clip = null;
		bool inCache = true;
		
		// The name is both the cache key and the download URL; only a cache miss waits on a
		// download.
		if (ClipCache.TryGetValue(name, out clip) == false)
		{
			WWW www = new WWW(name);
			yield return www;	
			clip = www.GetAudioClip(true, false);
			inCache = false;
		}
		
		
		if (clip != null)
		{
			AudioSource source = FindAudioSource(rootNode);

			source.loop = false;
			source.clip = clip;
			source.volume = volume;
			source.Play();
			
			// Only newly loaded clips are stored; a null clip is not cached, so the same name is
			// fetched again next time.
			if (inCache == false)
				ClipCache[name] = clip;
		}
		else
		{
			Debug.Log(string.Format("Can't find WWW clip {0}", name));
		}
	}
}
