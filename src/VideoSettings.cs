/*
 * Builds the list of game options offered for the current platform preset and holds the player's
 * choices as pending values until acceptChanges() writes them to GfxSettings and Localizer. Start
 * copies the live settings into the gfx fields, then adds one VideoSettingsBar per option. Each
 * bar reports a new index through a callback looked up in dCallbacks by setting type, and that
 * callback only updates the matching field. Bars are laid out in two columns as they are added.
 * Leaving without accepting discards the pending fields, since nothing has been written yet.
 */
using UnityEngine;
using System.Collections.Generic;

public class VideoSettings : MonoBehaviour {
    public GameObject pVideoSettingsBar;

    private List<VideoSettingsBar> lSettingsBars;
    /// <summary>
    /// Maps each setting type to the method that stores that bar's chosen index. addSettingsBar
    /// looks types up here, so a type missing from this map would throw there.
    /// </summary>
    private Dictionary<eSettingTypes, VideoSettingsBar.dOnVideoSettingChanged> dCallbacks;
    private Dictionary<eSettingTypes, List<string>> dSettingValues;
    private Dictionary<eSettingTypes, int> dCurrentSetting;
    public SpriteText lbl_Video;

    private bool gfxShadows;
    private bool gfxVSync;
    private bool gfxDetailedFog;
    /// <summary>
    /// Anti-aliasing index into Off, 2x and 4x; the GfxSettings value is twice this.
    /// </summary>
    private int gfxAAliasing;
    private bool gfxBloom;
    private bool gfxVignetting;
    private bool gfxNoise;
    private bool gfxPostEffects;
    private bool gfxVibrate;
    /// <summary>
    /// Bar index for the floating HUD option, stored as 1 minus the HudMode value, so HudMode 0 is
    /// index 1 (On).
    /// </summary>
    private int gfxHudMode;
    /// <summary>
    /// Localizer.Current as an int, used as an index into the language list.
    /// </summary>
    private int local;

    private void Awake()
    {
        dCallbacks = new Dictionary<eSettingTypes, VideoSettingsBar.dOnVideoSettingChanged>()
        {
            {eSettingTypes.resolution, resolution},
            {eSettingTypes.shadows, shadows},
            {eSettingTypes.vSync, vSync},
            {eSettingTypes.particles, particles},
            {eSettingTypes.aAliasing, aAliasing},
            {eSettingTypes.postEffects, postEffects},
            {eSettingTypes.bloom, bloom},
            {eSettingTypes.vignetting, vignetting},
            {eSettingTypes.noise, noise},
            {eSettingTypes.hudMode, hudMode},
            {eSettingTypes.vibration, vibration},
            {eSettingTypes.localization, localization},
        };

        lSettingsBars = new List<VideoSettingsBar>();
    }
	
	// Use this for initialization
	void Start () {
        // Cleared here and set by addSettingsBar, so the title shows only when at least one bar
        // has been added.
        lbl_Video.Text = string.Empty;

        InitGfxOptions();
	}

    /// <summary>
    /// Adds a new setting
    /// </summary>
    /// <param name="name">Attribute name</param>
    /// <param name="lValues">List of possible values to cycle</param>
    /// <param name="currSetting">Current setting index</param>
    public void addSettingsBar(eSettingTypes sType, string name, List<string> lValues, int currSetting)
    {
        lbl_Video.Text = Localizer.Localize("Label_GameSettings");

        // The bar's Awake runs during Instantiate and empties its value list, so LValues must be
        // assigned before setValue indexes into it.
        VideoSettingsBar vBar = (Instantiate(pVideoSettingsBar) as GameObject).GetComponent<VideoSettingsBar>();
        vBar.gameObject.transform.parent = gameObject.transform;
        if (GfxSettings.HudMode == eHudMode.mobile)
        {
            vBar.gameObject.transform.localScale = Vector3.one;
        }
        vBar.setOptionName(name);
        vBar.LValues = lValues;
        vBar.setValue(currSetting);
        vBar.OnVideoSettingChanged = dCallbacks[sType];

        lSettingsBars.Add(vBar);

        arrangeSettings();
    }

    /// <summary>
    /// A single bar goes at (0, -150). Otherwise, even indices go left at -300 and odd ones right
    /// at 300, with each pair 130 lower than the last, and an odd last bar is centered. For
    /// example, three bars land at (-300,-150), (300,-150) and (0,-280).
    /// </summary>
    private void arrangeSettings()
    {
        if (lSettingsBars.Count == 1)
        {
            lSettingsBars[0].gameObject.transform.localPosition = new Vector3(0, -150, 0);
        }
        else
        {
            int x, y;
            for (int i = 0; i < lSettingsBars.Count; i++)
            {
                x = (i % 2 == 0) ? -300 : 300;
                y = -150 + -130 * (i / 2);

                if (i == lSettingsBars.Count - 1 && lSettingsBars.Count % 2 > 0)
                {
                    x = 0;
                }

                lSettingsBars[i].gameObject.transform.localPosition = new Vector3(x, y, 0);
            }
        }
    }

    /// <summary>
    /// Each property is assigned only when its pending value differs from the live one.
    /// Anti-aliasing index 2 is written as 4, and a HUD index of 1 becomes HudMode 0.
    /// </summary>
    public void acceptChanges()
    {
        if (GfxSettings.Shadows != gfxShadows)
        {
            GfxSettings.Shadows = gfxShadows;
        }
        if (GfxSettings.VSync != gfxVSync)
        {
            GfxSettings.VSync = gfxVSync;
        }
        if (GfxSettings.DetailedFog != gfxDetailedFog)
        {
            GfxSettings.DetailedFog = gfxDetailedFog;
        }
        if (GfxSettings.Antialiasing != gfxAAliasing*2)
        {
            GfxSettings.Antialiasing = gfxAAliasing*2;
        }
        if (GfxSettings.Bloom != gfxBloom)
        {
            GfxSettings.Bloom = gfxBloom;
        }
        if (GfxSettings.Vignetting != gfxVignetting)
        {
            GfxSettings.Vignetting = gfxVignetting;
        }
        if (GfxSettings.Noise != gfxNoise)
        {
            GfxSettings.Noise = gfxNoise;
        }
        if (GfxSettings.PostEffects != gfxPostEffects)
        {
            GfxSettings.PostEffects = gfxPostEffects;
        }
        if (GfxSettings.Vibrate != gfxVibrate)
        {
            GfxSettings.Vibrate = gfxVibrate;
        }
        if ((int)GfxSettings.HudMode != (1 - gfxHudMode))
        {
            GfxSettings.HudMode = (eHudMode)(1- gfxHudMode);
        }
        if ((int)Localizer.Current != local)
        {
            Localizer.Current = (Localizer.Locals)local;
        }
    }

    public void back()
    {
    }

    private void resolution(int newVal)
    {
    }

    /// <summary>
    /// Off/On bars report 0 or 1, so each boolean callback treats index 1 as on and any other index
    /// as off.
    /// </summary>
    private void shadows(int newVal)
    {
        gfxShadows = newVal == 1;
    }

    private void vSync(int newVal)
    {
        gfxVSync = newVal == 1;
    }

    /// <summary>
    /// The particles setting type drives DetailedFog.
    /// </summary>
    private void particles(int newVal)
    {
        gfxDetailedFog = newVal == 1;
    }

    private void aAliasing(int newVal)
    {
        gfxAAliasing = newVal;
    }

    private void postEffects(int newVal)
    {
        gfxPostEffects = newVal == 1;
    }

    private void bloom(int newVal)
    {
        gfxBloom = newVal == 1;
    }

    private void vignetting(int newVal)
    {
        gfxVignetting = newVal == 1;
    }

    private void noise(int newVal)
    {
        gfxNoise = newVal == 1;
    }

    private void hudMode(int newVal)
    {
        gfxHudMode = newVal;
    }

    private void vibration(int newVal)
    {
        gfxVibrate = newVal == 1;
    }

    private void localization(int newVal)
    {
        local = newVal;
    }

    private void InitGfxOptions()
    {
        //Init video setting
        gfxShadows = GfxSettings.Shadows;
        gfxVSync = GfxSettings.VSync;
        gfxDetailedFog = GfxSettings.DetailedFog;
        // Halving maps 2 to 1 and 4 to 2. The clamp below keeps larger values within the three
        // entries; for example, 8 halves to 4 and is clamped to 2.
        gfxAAliasing = GfxSettings.Antialiasing/2;
        gfxBloom = GfxSettings.Bloom;
        gfxVignetting = GfxSettings.Vignetting;
        gfxNoise = GfxSettings.Noise;
        gfxPostEffects = GfxSettings.PostEffects;
        gfxVibrate = GfxSettings.Vibrate;
        gfxHudMode = 1 - (int)GfxSettings.HudMode;

        List<string> lOffOn = new List<string>()
        {
            Localizer.Localize("Label_Off"),
            Localizer.Localize("Label_On")
        };

        List<string> lAntiAliasing = new List<string>()
        {
            Localizer.Localize("Label_Off"), "2x", "4x"
        };
        gfxAAliasing = Mathf.Clamp(gfxAAliasing, 0, lAntiAliasing.Count - 1);

        local = (int)Localizer.Current;
        List<string> lLangs = new List<string>()
        {
            "English", "Francais", "Deutsch", "Espanol"
        };

        // Bars per preset: Android shows vibration, plus debug-only anti-aliasing and, when
        // Map.actualMap is null, fog. OSX shows four bars, Ipad1 none, and Ipad2 anti-aliasing
        // only on iOS 5 or later. Any other preset adds nothing here.
        switch (GfxSettings.CurrentGfxSettings)
        {
            case eGfxPreset.Android:
                addSettingsBar(eSettingTypes.vibration, Localizer.Localize("Label_Vibrate"), lOffOn, GfxSettings.Vibrate ? 1 : 0);
                if (Debug.isDebugBuild)
                {
                    addSettingsBar(eSettingTypes.aAliasing, Localizer.Localize("Label_AntiAliasing"), lAntiAliasing, gfxAAliasing);
                    if (Map.actualMap == null)
                    {
                        addSettingsBar(eSettingTypes.particles, Localizer.Localize("Label_Fog"), lOffOn, GfxSettings.DetailedFog ? 1 : 0);
                    }
                }
                break;
            case eGfxPreset.OSX:
                addSettingsBar(eSettingTypes.postEffects, Localizer.Localize("Label_PostEffects"), lOffOn, GfxSettings.PostEffects ? 1 : 0);
                addSettingsBar(eSettingTypes.aAliasing, Localizer.Localize("Label_AntiAliasing"), lAntiAliasing, gfxAAliasing);
                addSettingsBar(eSettingTypes.shadows, Localizer.Localize("Label_Shadows"), lOffOn, GfxSettings.Shadows ? 1 : 0);
                addSettingsBar(eSettingTypes.vSync, Localizer.Localize("Label_VerticalSync"), lOffOn, GfxSettings.VSync ? 1 : 0);
                break;
            case eGfxPreset.Ipad1:
                break;
            case eGfxPreset.Ipad2:
                if (GfxSettings.IOSVersion >= 5)
                {
                    addSettingsBar(eSettingTypes.aAliasing, Localizer.Localize("Label_AntiAliasing"), lAntiAliasing, gfxAAliasing);
                }
                break;
        }
        // Language and, in debug builds, the floating HUD bar are offered only when Map.actualMap
        // is null. The HUD bar starts at 1 when HudMode is 0, matching gfxHudMode.
        if (Map.actualMap == null)
        {
            addSettingsBar(eSettingTypes.localization, Localizer.Localize("Label_Language"), lLangs, (int)Localizer.Current);
            if (Debug.isDebugBuild)
            {
                addSettingsBar(eSettingTypes.hudMode, "Floating HUD", lOffOn, (int)GfxSettings.HudMode == 0 ? 1 : 0);
            }
        }
    }
}
