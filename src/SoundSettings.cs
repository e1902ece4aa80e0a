/*
 * Lets the player set effects, music and ambient volume as whole percentages from 0 to 100,
 * pushing each change to the sound managers at once so it can be heard while editing. Start
 * snapshots the volumes on entry, and back() puts that snapshot back unless acceptChanges() was
 * called first. Each of the six plus/minus buttons steps its volume by 1 on a tap; while a button
 * is held, it repeats the step through changeSetting, paced by the interval countdown in Update.
 * The pressed and repeat flags and the interval are shared by all six buttons, so only one hold is
 * tracked at a time.
 */
using UnityEngine;

public class SoundSettings : MonoBehaviour {

    public SpriteText lbl_Sound;
    public SpriteText lbl_Effects;
    public SpriteText lbl_EffectsVal;
    public SpriteText lbl_Music;
    public SpriteText lbl_MusicVal;
    public SpriteText lbl_Ambient;
    public SpriteText lbl_AmbientVal;
    public UIButton btn_EffPlus;
    public UIButton btn_EffMinus;
    public UIButton btn_MusicPlus;
    public UIButton btn_MisucMinus;
    public UIButton btn_AmbPlus;
    public UIButton btn_AmbMinus;

    /// <summary>
    /// Current levels in percent; each change method keeps its value within 0 to 100.
    /// </summary>
    private int effectsVol;
    private int musicVol;
    private int ambientVol;
    /// <summary>
    /// Levels captured in Start and written back by back().
    /// </summary>
    private int original_effectsVol;
    private int original_musicVol;
    private int original_ambientVol;

    /// <summary>
    /// isBeingPressed is true from a PRESS until a RELEASE or TAP; isChangeAllowed is raised by
    /// Update when interval runs out and consumed by changeSetting.
    /// </summary>
    private bool isBeingPressed = false;
    private bool isChangeAllowed = false;
    private bool isAccepted = false;
    /// <summary>
    /// Countdown decremented once per frame rather than by elapsed time.
    /// </summary>
    private float interval = 0.1f;

    private void Awake()
    {
        if (btn_EffPlus != null)
        {
            btn_EffPlus.SetInputDelegate(OnBtn_EffPlus_Input);
        }
        if (btn_EffMinus != null)
        {
            btn_EffMinus.SetInputDelegate(OnBtn_EffMinus_Input);
        }
        if (btn_MusicPlus != null)
        {
            btn_MusicPlus.SetInputDelegate(OnBtn_MusicPlus_Input);
        }
        if (btn_MisucMinus != null)
        {
            btn_MisucMinus.SetInputDelegate(OnBtn_MisucMinus_Input);
        }
        if (btn_AmbPlus != null)
        {
            btn_AmbPlus.SetInputDelegate(OnBtn_AmbPlus_Input);
        }
        if (btn_AmbMinus != null)
        {
            btn_AmbMinus.SetInputDelegate(OnBtn_AmbMinus_Input);
        }
    }

	// Use this for initialization
	void Start () {
        lbl_Sound.Text = Localizer.Localize("Label_SoundTitle");
        lbl_Effects.Text = Localizer.Localize("Label_Sound");
        lbl_Music.Text = Localizer.Localize("Label_Music");
        lbl_Ambient.Text = Localizer.Localize("Button_Ambient");

        // Snapshot taken before any edits; back() restores it. Rounded, not truncated: 0.53 times
        // 100 is 52.99999 in float, which a cast would turn into 52.
        original_effectsVol = Mathf.RoundToInt(SoundManager.Instance.EffectsVolume * 100);
        original_musicVol = Mathf.RoundToInt(SoundManager.Instance.MusicVolume * 100);
        original_ambientVol = Mathf.RoundToInt(IngameSoundManager.AmbientVolume * 100);

        // The fields start at 0, so passing the full level as the amount sets it outright: 53
        // gives 0 + 53 = 53. A level outside 0 to 100 is rejected, which leaves 0, and that 0 is
        // then written back to the manager.
        changeEffectsVol(Mathf.RoundToInt(SoundManager.Instance.EffectsVolume * 100));
        changeMusicVol(Mathf.RoundToInt(SoundManager.Instance.MusicVolume * 100));
        changeAmbientVol(Mathf.RoundToInt(IngameSoundManager.AmbientVolume * 100));

        btn_EffPlus.Text = "$";
        btn_EffMinus.Text = "-";

        btn_MusicPlus.Text = "$";
        btn_MisucMinus.Text = "-";

        btn_AmbPlus.Text = "$";
        btn_AmbMinus.Text = "-";
	}
	
	// Update is called once per frame
	void Update () {
        // Counted per frame: PRESS sets interval to 0.2, so the first repeat is allowed after
        // about 20 frames. After that it resets to 0.02, giving a repeat about every 2 frames
        // while the button is held.
        if (isBeingPressed)
        {
            interval -= 0.01f;
            if (interval <= 0)
            {
                interval = 0.02f;
                isChangeAllowed = true;
            }
        }
	}

    /// <summary>
    /// Adds amount only when the result stays within 0 to 100, playing a cursor sound on success;
    /// for example, 100 plus 1 is dropped. The label and manager volume are refreshed either way,
    /// with the manager getting the level divided by 100.
    /// </summary>
    public void changeEffectsVol(int amount)
    {
        int newValue = effectsVol + amount;

        if (newValue <= 100 && newValue >= 0)
        {
            effectsVol = newValue;
            SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Move_Cursor);
        }

        lbl_EffectsVal.Text = effectsVol + "%";
        SoundManager.Instance.EffectsVolume = effectsVol / 100f;
    }

    /// <summary>
    /// Same rule as changeEffectsVol: an out-of-range step is dropped, then the label and music
    /// volume are refreshed.
    /// </summary>
    public void changeMusicVol(int amount)
    {
        int newValue = musicVol + amount;

        if (newValue <= 100 && newValue >= 0)
        {
            musicVol = newValue;
            SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Move_Cursor);
        }

        lbl_MusicVal.Text = musicVol + "%";
        SoundManager.Instance.MusicVolume = musicVol / 100f;
    }

    /// <summary>
    /// Same rule again for ambient volume, which is written to IngameSoundManager rather than
    /// SoundManager.
    /// </summary>
    public void changeAmbientVol(int amount)
    {
        int newValue = ambientVol + amount;

        if (newValue <= 100 && newValue >= 0)
        {
            ambientVol = newValue;
            SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Move_Cursor);
        }

        lbl_AmbientVal.Text = ambientVol + "%";
        IngameSoundManager.AmbientVolume = ambientVol / 100f;
    }

    /// <summary>
    /// Applies one step only while a button is held and Update has released a repeat; clearing
    /// isChangeAllowed makes the next step wait for the next expiry of the interval.
    /// </summary>
    private void changeSetting(int dir, dChangeValue valChangeDelegate)
    {
        if (isBeingPressed && isChangeAllowed)
        {
            valChangeDelegate(dir);
            isChangeAllowed = false;
        }
    }

    /// <summary>
    /// isAccepted is never cleared in this class, so every later back() keeps the current levels.
    /// </summary>
    public void acceptChanges()
    {
        isAccepted = true;
    }

    /// <summary>
    /// Restores the levels captured in Start by dividing by 100, so 53 becomes 0.53. Only the
    /// managers are reset, not the fields or labels.
    /// </summary>
    public void back()
    {
        if (!isAccepted)
        {
            SoundManager.Instance.EffectsVolume = (float)original_effectsVol / 100;
            SoundManager.Instance.MusicVolume = (float)original_musicVol / 100;
            IngameSoundManager.AmbientVolume = (float)original_ambientVol / 100;
        }
    }

    /// <summary>
    /// PRESS starts a hold and sets the first, longer wait. NO_CHANGE events during the hold
    /// request a repeat step. A TAP applies one step itself and ends the hold, so no repeat
    /// follows. The other five handlers follow the same pattern with their own direction and
    /// volume.
    /// </summary>
    private void OnBtn_EffPlus_Input(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                isBeingPressed = true;
                isChangeAllowed = false;
                interval = 0.2f;
                break;
            case POINTER_INFO.INPUT_EVENT.RELEASE:
                isBeingPressed = false;
                break;
            case POINTER_INFO.INPUT_EVENT.NO_CHANGE:
                changeSetting(1, changeEffectsVol);
                break;
            case POINTER_INFO.INPUT_EVENT.TAP:
                changeEffectsVol(1);
                isBeingPressed = false;
                break;
        }
    }

    private void OnBtn_EffMinus_Input(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                isBeingPressed = true;
                isChangeAllowed = false;
                interval = 0.2f;
                break;
            case POINTER_INFO.INPUT_EVENT.RELEASE:
                isBeingPressed = false;
                break;
            case POINTER_INFO.INPUT_EVENT.NO_CHANGE:
                changeSetting(-1, changeEffectsVol);
                break;
            case POINTER_INFO.INPUT_EVENT.TAP:
                changeEffectsVol(-1);
                isBeingPressed = false;
                break;
        }
    }

    private void OnBtn_MusicPlus_Input(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                isBeingPressed = true;
                isChangeAllowed = false;
                interval = 0.2f;
                break;
            case POINTER_INFO.INPUT_EVENT.RELEASE:
                isBeingPressed = false;
                break;
            case POINTER_INFO.INPUT_EVENT.NO_CHANGE:
                changeSetting(1, changeMusicVol);
                break;
            case POINTER_INFO.INPUT_EVENT.TAP:
                changeMusicVol(1);
                isBeingPressed = false;
                break;
        }
    }

    private void OnBtn_MisucMinus_Input(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                isBeingPressed = true;
                isChangeAllowed = false;
                interval = 0.2f;
                break;
            case POINTER_INFO.INPUT_EVENT.RELEASE:
                isBeingPressed = false;
                break;
            case POINTER_INFO.INPUT_EVENT.NO_CHANGE:
                changeSetting(-1, changeMusicVol);
                break;
            case POINTER_INFO.INPUT_EVENT.TAP:
                changeMusicVol(-1);
                isBeingPressed = false;
                break;
        }
    }

    private void OnBtn_AmbPlus_Input(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                isBeingPressed = true;
                isChangeAllowed = false;
                interval = 0.2f;
                break;
            case POINTER_INFO.INPUT_EVENT.RELEASE:
                isBeingPressed = false;
                break;
            case POINTER_INFO.INPUT_EVENT.NO_CHANGE:
                changeSetting(1, changeAmbientVol);
                break;
            case POINTER_INFO.INPUT_EVENT.TAP:
                changeAmbientVol(1);
                isBeingPressed = false;
                break;
        }
    }

    private void OnBtn_AmbMinus_Input(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.PRESS:
                isBeingPressed = true;
                isChangeAllowed = false;
                interval = 0.2f;
                break;
            case POINTER_INFO.INPUT_EVENT.RELEASE:
                isBeingPressed = false;
                break;
            case POINTER_INFO.INPUT_EVENT.NO_CHANGE:
                changeSetting(-1, changeAmbientVol);
                break;
            case POINTER_INFO.INPUT_EVENT.TAP:
                changeAmbientVol(-1);
                isBeingPressed = false;
                break;
        }
    }

    /// <summary>
    /// Signature shared by the three change methods, so changeSetting can step any of them.
    /// </summary>
    public delegate void dChangeValue(int amount);
}
