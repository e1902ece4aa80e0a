    /// <summary>
    /// Kinds of user setting, from resolution and graphics effects to vibration, HUD mode and
    /// localization.
    /// </summary>
    public enum eSettingTypes
    {
        resolution,
        shadows,
        vSync,
        particles,
        aAliasing,
        postEffects,
        bloom,
        vignetting,
        noise,
        vibration,
        hudMode,
        localization
    }
