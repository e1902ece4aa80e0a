/*
 * Loads the settings screen at runtime and leaves for the MainMenu scene either through the
 * screen's back tap or through Escape.
 */
using UnityEngine;

public class SettingsBase : MonoBehaviour {
    public GameObject pSettings;
    private Settings settings;
    public GameObject GuiCam;

    private void Awake()
    {
        settings = (Instantiate(pSettings) as GameObject).GetComponent<Settings>();
        settings.transform.parent = GuiCam.transform;
        settings.transform.localPosition = Vector3.zero;
        settings.OnBackTap = Back;
    }

    private void Back()
    {
        Application.LoadLevel("MainMenu");
    }

	// Update is called once per frame
	void Update () {
        // Escape is ignored while a popup is open; otherwise unsaved sound levels are restored
        // before the scene change.
        if (Input.GetKeyUp(KeyCode.Escape) &&
            !CommonPopupManager.Instance.IsPopupOpen)
        {
            settings.soundSettings.back();
            settings.videoSettings.back();
            Back();
        }
	}

    private void Start()
    {
        GfxSettings.DragThreshold();
    }
}
