/*
 * Sets up the progress scene. Awake instantiates the Progress prefab under GuiCam at its origin
 * and wires OnBackTap to Back, which loads the MainMenu scene; the Escape key does the same.
 */
using UnityEngine;

public class ProgressBase : MonoBehaviour
{
  public GameObject pProgress;
  Progress progress;
  
  public GameObject GuiCam;

  void Awake()
  {
    progress = (GameObject.Instantiate(pProgress) as GameObject).GetComponent<Progress>();
    progress.transform.parent = GuiCam.transform;
    progress.transform.localPosition = Vector3.zero;

    progress.OnBackTap = Back;
  }
  
  void Back()
  {
    Application.LoadLevel("MainMenu");
  }

  void Update()
  {
    if (Input.GetKeyUp(KeyCode.Escape))
    {
      SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
      Back();
    }
  }

  void Start()
  {
    GfxSettings.DragThreshold();
  }

}
