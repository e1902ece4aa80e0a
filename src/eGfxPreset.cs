/// <summary>
/// Graphics presets, numbered from zero with Android first.
/// </summary>
public enum eGfxPreset
{
    Android,
    Ipad1,
    Ipad2,
    OSX,
    AndroidLow
}
