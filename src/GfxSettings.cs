/*
 * Holds the graphics and input options as static state shared by the whole game and keeps them in
 * PlayerPrefs. The static constructor picks a preset from the platform and writes its values
 * straight into the backing fields. It then replays any saved values through the public setters,
 * so saved choices win over the preset and are stored again. Most setters persist their value, and
 * some also push it to Unity or the scene, while UsePreset only changes fields and saves nothing.
 * Screen size and HUD mode together decide whether the mobile interface is used.
 */
using UnityEngine;

public class GfxSettings : MonoBehaviour
{
	private static bool bloom = false;

	private static bool noise = false;

	private static bool vignetting = false;

	private static int antialiasing = 0;

	private static bool detailedFog = false;

	private static bool particles = false;

	private static bool shadows = false;

	private static bool vSync = false;

	private static int screenRes = 0;

	private static bool vibrate = false;

	private static eHudMode hudMode = eHudMode.pc;

	private static eSize screenSize = eSize.Large;

	private static bool lowResolutionScreen = false;

	private static eQuality vegetationType = eQuality.High;

	/// <summary>
	/// Kept unchanged by presets that do not set a count, namely Ipad2 and OSX.
	/// </summary>
	private static int vegetationCount = 40;

	private static int iOSVersion = 0;

	public static bool isLiteVersion = false;

	/// <summary>
	/// Reads true if any of the three effects is on; setting it switches all three, and each setter
	/// saves its own key.
	/// </summary>
	public static bool PostEffects
	{
		get
		{
			return Bloom || Noise || Vignetting;
		}
		set
		{
			Bloom = (Noise = (Vignetting = value));
		}
	}

	public static bool Bloom
	{
		get
		{
			return bloom;
		}
		set
		{
			bloom = value;
			EnableBloom(value);
		}
	}

	public static bool Noise
	{
		get
		{
			return noise;
		}
		set
		{
			noise = value;
			EnableNoise(value);
		}
	}

	public static bool Vignetting
	{
		get
		{
			return vignetting;
		}
		set
		{
			vignetting = value;
			EnableVignetting(value);
		}
	}

	public static int Antialiasing
	{
		get
		{
			return antialiasing;
		}
		set
		{
			// The assignment inside the call stores the field first, so the saved key and
			// QualitySettings get the same value.
			PlayerPrefs.SetInt("GfxAntialiasing", antialiasing = value);
			QualitySettings.antiAliasing = antialiasing;
		}
	}

	public static bool DetailedFog
	{
		get
		{
			return detailedFog;
		}
		set
		{
			detailedFog = value;
			EnableFog(value);
		}
	}

	public static bool Particles
	{
		get
		{
			return particles;
		}
		set
		{
			PlayerPrefs.SetInt("Particles", (particles = value) ? 1 : 0);
		}
	}

	public static bool Shadows
	{
		get
		{
			return shadows;
		}
		set
		{
			PlayerPrefs.SetInt("GfxShadows", (shadows = value) ? 1 : 0);
			// Shadows reach the scene only when Map.TOD exists; otherwise only the setting is
			// stored.
			if (Map.TOD != null)
			{
				Map.TOD.SetShadow(value);
			}
		}
	}

	public static bool VSync
	{
		get
		{
			return vSync;
		}
		set
		{
			PlayerPrefs.SetInt("GfxVSync", (vSync = value) ? 1 : 0);
		}
	}

	public static int ScreenRes
	{
		get
		{
			return screenRes;
		}
		set
		{
			PlayerPrefs.SetInt("ScreenResolution", screenRes = value);
		}
	}

	public static bool Vibrate
	{
		get
		{
			return vibrate;
		}
		set
		{
			PlayerPrefs.SetInt("Vibrate", (vibrate = value) ? 1 : 0);
		}
	}

	public static eHudMode HudMode
	{
		get
		{
			// A stored pc mode is reported as mobile on small screens while the stored value is
			// kept; IsMobile follows this result.
			return (hudMode == eHudMode.pc && ScreenSize == eSize.Small) ? eHudMode.mobile : hudMode;
		}
		set
		{
			hudMode = value;
			PlayerPrefs.SetInt("HudMode", (int)value);
		}
	}

	public static eGfxPreset DefaultGfxSettings { get; private set; }

	public static eGfxPreset CurrentGfxSettings { get; private set; }

	public static eSize ScreenSize
	{
		get
		{
			return screenSize;
		}
		private set
		{
			screenSize = value;
		}
	}

	public static bool LowResolutionScreen
	{
		get
		{
			return lowResolutionScreen;
		}
		private set
		{
			lowResolutionScreen = value;
		}
	}

	public static eQuality VegetationType
	{
		get
		{
			return vegetationType;
		}
		private set
		{
			vegetationType = value;
		}
	}

	public static int VegetationCount
	{
		get
		{
			return vegetationCount;
		}
		private set
		{
			vegetationCount = value;
		}
	}

	public static int IOSVersion
	{
		get
		{
			return iOSVersion;
		}
		private set
		{
			iOSVersion = value;
		}
	}

	public static bool IsMobile => HudMode == eHudMode.mobile;

	static GfxSettings()
	{
		switch (Application.platform)
		{
		case RuntimePlatform.Android:
			DefaultGfxSettings = eGfxPreset.Android;
			// Low resolution means the longer side is under 800 pixels, so 480x320 counts and
			// 1280x720 does not.
			LowResolutionScreen = Mathf.Max(Screen.width, Screen.height) < 800;
			// Only mobile Android builds get the small screen size and mobile HUD; hudMode is set
			// through its field, so nothing is saved here.
			if (PlayerCommon.IsMobileBuild)
			{
				ScreenSize = eSize.Small;
				hudMode = eHudMode.mobile;
			}
			break;
		case RuntimePlatform.IPhonePlayer:
			// Nothing is set for iPhone, so DefaultGfxSettings keeps the enum's default value.
			break;
		case RuntimePlatform.OSXEditor:
		case RuntimePlatform.OSXPlayer:
		case RuntimePlatform.WindowsPlayer:
		case RuntimePlatform.OSXWebPlayer:
		case RuntimePlatform.OSXDashboardPlayer:
		case RuntimePlatform.WindowsWebPlayer:
		case RuntimePlatform.WindowsEditor:
			DefaultGfxSettings = eGfxPreset.OSX;
			break;
		}
		Debug.Log("Language: " + Application.systemLanguage);
		Debug.Log("GFX Settings: " + DefaultGfxSettings);
		Debug.Log("Operating System: " + SystemInfo.operatingSystem);
		// The preset must come before the saved values, which then override it one key at a time.
		UsePreset(DefaultGfxSettings);
		if (PlayerPrefs.HasKey("GfxBloom"))
		{
			Bloom = PlayerPrefs.GetInt("GfxBloom") == 1;
		}
		if (PlayerPrefs.HasKey("GfxNoise"))
		{
			Noise = PlayerPrefs.GetInt("GfxNoise") == 1;
		}
		if (PlayerPrefs.HasKey("GfxVignetting"))
		{
			Vignetting = PlayerPrefs.GetInt("GfxVignetting") == 1;
		}
		if (PlayerPrefs.HasKey("GfxAntialiasing"))
		{
			// Each key found goes through its setter, which writes the same key back and applies
			// side effects such as QualitySettings or shadows.
			Antialiasing = PlayerPrefs.GetInt("GfxAntialiasing", 0);
		}
		if (PlayerPrefs.HasKey("Particles"))
		{
			Particles = PlayerPrefs.GetInt("Particles") == 1;
		}
		if (PlayerPrefs.HasKey("GfxShadows"))
		{
			Shadows = PlayerPrefs.GetInt("GfxShadows") == 1;
		}
		if (PlayerPrefs.HasKey("GfxVSync"))
		{
			VSync = PlayerPrefs.GetInt("GfxVSync") == 1;
		}
		if (PlayerPrefs.HasKey("Vibrate"))
		{
			Vibrate = PlayerPrefs.GetInt("Vibrate", 0) == 1;
		}
		if (PlayerPrefs.HasKey("HudMode"))
		{
			HudMode = (eHudMode)PlayerPrefs.GetInt("HudMode", 0);
		}
	}

	public static void UsePreset(eGfxPreset preset)
	{
		CurrentGfxSettings = preset;
		switch (preset)
		{
		case eGfxPreset.Android:
		case eGfxPreset.Ipad1:
			// Backing fields are written directly, so no PlayerPrefs keys are written and no
			// effect hooks run.
			noise = (vignetting = (bloom = false));
			antialiasing = 0;
			detailedFog = false;
			shadows = false;
			vSync = false;
			vibrate = false;
			vegetationType = eQuality.Low;
			vegetationCount = 6;
			break;
		case eGfxPreset.Ipad2:
			noise = (vignetting = (bloom = false));
			antialiasing = 0;
			detailedFog = true;
			shadows = false;
			vSync = false;
			vibrate = false;
			// vegetationCount is not set here and keeps its previous value.
			vegetationType = eQuality.High;
			break;
		case eGfxPreset.OSX:
			noise = (vignetting = (bloom = false));
			antialiasing = 2;
			detailedFog = true;
			shadows = true;
			vSync = true;
			// vibrate and vegetationCount are not set here and keep their previous values.
			vegetationType = eQuality.High;
			break;
		}
	}

	private static void EnableBloom(bool enabled)
	{
		GameObject gameObject = GameObject.Find("Main Camera");
		if (gameObject)
		{
		}
		// The key is saved whether or not a camera object is found.
		PlayerPrefs.SetInt("GfxBloom", enabled ? 1 : 0);
	}

	private static void EnableNoise(bool enabled)
	{
		GameObject gameObject = GameObject.Find("Main Camera");
		if (gameObject)
		{
		}
		PlayerPrefs.SetInt("GfxNoise", enabled ? 1 : 0);
	}

	private static void EnableVignetting(bool enabled)
	{
		GameObject gameObject = GameObject.Find("Main Camera");
		if (gameObject)
		{
		}
		PlayerPrefs.SetInt("GfxVignetting", enabled ? 1 : 0);
	}

	private static void EnableFog(bool enabled)
	{
	}

	public static void DragThreshold()
	{
		// Only small screens get a screen-relative threshold; otherwise UIManager keeps its
		// current values.
		if (ScreenSize != eSize.Small)
		{
			return;
		}
		UIManager uiManager = Object.FindObjectOfType(typeof(UIManager)) as UIManager;
		if (uiManager != null)
		{
			// Integer division of the width by 16, so a screen 1280 pixels wide gives 80.
			uiManager.dragThreshold = (uiManager.rayDragThreshold = Screen.width / 16);
		}
	}
}
