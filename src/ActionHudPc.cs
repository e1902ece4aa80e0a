/*
 * Drives a PC action bar made of twelve button objects that it finds in the scene by name. Start
 * collects them, maps each ActionTypes value to its button (EnumEnd maps to the shared "selected"
 * highlight) and resizes every mapped object around its center. While global_visibility is set,
 * each left-mouse press is raycast from the HUD camera, and the hit object's name gives a button
 * number that collisionCheck turns into an action. click restores the enabled texture on the other
 * buttons, shows the highlight and raises OnActionSelected; Cancel only hides the highlight. setUp
 * must run before any click is handled, because it fills enabledList, which collisionCheck reads.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class ActionHudPc : MonoBehaviour
{
    /// <summary>
    /// Parent for the temporary pivot objects in ScaleToButtonsCenter. Its MobileHUDScaler supplies
    /// the BackgroundScale given to those pivots.
    /// </summary>
    private GameObject hardwareHUDCam;
    private MobileHUDScaler scaler;
    /// <summary>
    /// Four state objects. enabled, unavailable and selected lend their renderer's mainTexture to
    /// buttons. selected is also the highlight object itself, through the EnumEnd entry of
    /// gamesObjects.
    /// </summary>
    GameObject enabled;
    GameObject inactive;
    GameObject unavailable;
    GameObject selected;


    private GameObject actionPcObject;
    private GameObject Label;
    public bool global_visibility = false;
    /// <summary>
    /// Filled with button0 to button11 in Start. Click handling works from hit object names, not
    /// from this list.
    /// </summary>
    private List<GameObject> buttons;
    /// <summary>
    /// Tells, for each action, whether its button reacts to clicks. setUp fills it, and
    /// collisionCheck indexes it without checks, so a click before setUp throws
    /// KeyNotFoundException.
    /// </summary>
    private Dictionary<ActionTypes, bool> enabledList;
    /// <summary>
    /// Maps each action to its button object and EnumEnd to the highlight. The button numbers here
    /// must match the cases in collisionCheck; for example BuildHarvester is button10 in both
    /// places.
    /// </summary>
    private Dictionary<ActionTypes, GameObject> gamesObjects;
    /// <summary>
    /// Every name looked up here must exist in the scene. Later code dereferences the results
    /// without null checks.
    /// </summary>
    void Start()
    {
        hardwareHUDCam = GameObject.Find("_HardwareHUDCam");
        scaler = hardwareHUDCam.GetComponent<MobileHUDScaler>();
        actionPcObject = GameObject.Find("ActionPC");
        Label = GameObject.Find("Label");
        buttons = new List<GameObject>();
        enabledList = new Dictionary<ActionTypes, bool>();
        gamesObjects = new Dictionary<ActionTypes, GameObject>();

        int cnter = 0;
        while (cnter < 12)
        {
            buttons.Add(GameObject.Find("button" + cnter));
            ++cnter;
        }


        enabled = GameObject.Find("enabled");
        inactive = GameObject.Find("inactive");
        unavailable = GameObject.Find("unavailable");
        selected = GameObject.Find("selected");

        // Because the highlight is stored under EnumEnd, the resize loop below processes it too.
        // click and setEnabled skip it or hide it.
        gamesObjects.Add(ActionTypes.EnumEnd, selected);
        gamesObjects.Add(ActionTypes.BuildBarrack, GameObject.Find("button0"));
        gamesObjects.Add(ActionTypes.BuildCannon, GameObject.Find("button1"));
        gamesObjects.Add(ActionTypes.BuildHarvester, GameObject.Find("button10"));
        gamesObjects.Add(ActionTypes.BuildShells, GameObject.Find("button5"));

        gamesObjects.Add(ActionTypes.UseShells, GameObject.Find("button7"));
        gamesObjects.Add(ActionTypes.BuildSoldiers, GameObject.Find("button3"));
        gamesObjects.Add(ActionTypes.BuildTaxies, GameObject.Find("button4"));
        gamesObjects.Add(ActionTypes.MoveSoldiers, GameObject.Find("button2"));
        gamesObjects.Add(ActionTypes.Cancel, GameObject.Find("button8"));
        gamesObjects.Add(ActionTypes.PowerHarvest, GameObject.Find("button6"));

            // Each mapped object must have children named "_Collider_Action" and "Button", or
            // ScaleToButtonsCenter fails on a null child.
            foreach (var gamesObject in gamesObjects.Values)
            {
                ScaleToButtonsCenter(gamesObject);
            }

        setVisibility(false);
        Deselect();
    }

    /// <summary>
    /// Creates two pivots under the HUD camera, one at the button visual and one at its collider,
    /// both with the scaler's BackgroundScale. The collider is moved into its pivot with
    /// ChangeParent, which keeps local offsets rather than the world pose. The visual is attached
    /// to its pivot by plain parent assignment, which keeps its world pose. On presets other than
    /// Ipad1 and AndroidLow the visual pivot is halved in scale, which shrinks the visual about its
    /// own position. Both parts then return under the button with their new world poses, and the
    /// pivots are destroyed.
    /// </summary>
    private void ScaleToButtonsCenter(GameObject button)
    {

        GameObject collider = button.transform.FindChild("_Collider_Action").gameObject;
        GameObject buttonGameObject = button.transform.FindChild("Button").gameObject;
        GameObject tmpBtnPos = new GameObject("tmpBtnPos");
        tmpBtnPos.transform.parent = hardwareHUDCam.transform;
        tmpBtnPos.transform.position = buttonGameObject.transform.position;
        tmpBtnPos.transform.rotation = buttonGameObject.transform.rotation;
        tmpBtnPos.transform.localScale = scaler.BackgroundScale;


        GameObject tmpPos = new GameObject("tmpPos");
        tmpPos.transform.parent = hardwareHUDCam.transform;
        tmpPos.transform.position = collider.transform.position;
        tmpPos.transform.rotation = collider.transform.rotation;
        tmpPos.transform.localScale = scaler.BackgroundScale;

        ChangeParent(collider, hardwareHUDCam.transform);
        buttonGameObject.transform.parent = tmpBtnPos.transform;
        ChangeParent(collider, tmpPos.transform);
        if (GfxSettings.CurrentGfxSettings != eGfxPreset.Ipad1 && GfxSettings.CurrentGfxSettings != eGfxPreset.AndroidLow)
            tmpBtnPos.transform.localScale /= 2;

        buttonGameObject.transform.parent = button.transform;
        collider.transform.parent = button.transform;
        Destroy(tmpBtnPos);
        Destroy(tmpPos);
    }
    /// <summary>
    /// Unlike a plain transform.parent assignment, which keeps the world pose, this writes the old
    /// local position, rotation and scale back after the parent changes. The object therefore keeps
    /// the same offsets relative to the new parent and moves in the world. It returns early when
    /// the object is already a child of newParent.
    /// </summary>
    private void ChangeParent(GameObject child, Transform newParent)
    {
        if (child.transform.parent == newParent)
            return;

        Vector3 localPosition = child.transform.localPosition;
        Quaternion localRotation = child.transform.localRotation;
        Vector3 localScale = child.transform.localScale;

        child.transform.parent = newParent;
        child.transform.localPosition = localPosition;
        child.transform.localRotation = localRotation;
        child.transform.localScale = localScale;
    }
    void Update()
    {
        if (!global_visibility)
            return;

        TouchHandler info = new TouchHandler();
        if (!Input.GetMouseButtonDown(0))
            return;

        info.mouse = Input.mousePosition;

        collisionCheck(info);
    }

    /// <summary>
    /// Casts a ray from the screen point through the HUD camera. For a hit name such as "button7"
    /// it removes "button" and parses the remainder, giving 7. It returns 14 when nothing is hit or
    /// the name lacks "button". A hit name that contains "button" plus other non-digit text makes
    /// int.Parse throw.
    /// </summary>
    private int checkCollision(TouchHandler info)
    {
        Camera c = GameObject.Find("_HardwareHUDCam").camera;
        Vector3 vpPos = c.ScreenToViewportPoint(info.mouse);
        Ray ray = c.ViewportPointToRay(vpPos);

        RaycastHit hit = new RaycastHit();
        if (Physics.Raycast(ray, out hit))
        {
            string name = hit.transform.gameObject.name;
            if (name.Contains("button"))
                return int.Parse(name.Replace("button", ""));
        }
        return 14;
    }

    private void collisionCheck(TouchHandler info)
    {
        int buttonId = checkCollision(info);
        // Ids 9, 11 and the no-hit value 14 have no case, so those clicks do nothing. Every case
        // other than Cancel first checks enabledList.
        switch (buttonId)
        {
            case 0:
                {
                    if (enabledList[ActionTypes.BuildBarrack])
                        click(ActionTypes.BuildBarrack);
                    break;
                }
            case 1:
                {
                    if (enabledList[ActionTypes.BuildCannon])
                        click(ActionTypes.BuildCannon);
                    break;
                }
            case 2:
                {
                    if (enabledList[ActionTypes.MoveSoldiers])
                        click(ActionTypes.MoveSoldiers);
                    break;
                }
            case 3:
                {
                    if (enabledList[ActionTypes.BuildSoldiers])
                        click(ActionTypes.BuildSoldiers);
                    break;
                }
            case 4:
                {
                    if (enabledList[ActionTypes.BuildTaxies])
                        click(ActionTypes.BuildTaxies);
                    break;
                }
            case 5:
                {
                    if (enabledList[ActionTypes.BuildShells])
                        click(ActionTypes.BuildShells);
                    break;
                }
            case 6:
                {
                    if (enabledList[ActionTypes.PowerHarvest])
                        click(ActionTypes.PowerHarvest);
                    break;
                }
            case 7:
                {
                    if (enabledList[ActionTypes.UseShells])
                        click(ActionTypes.UseShells);
                    break;
                }
            case 8:
                {
                    // Cancel is clicked without consulting enabledList, so it stays usable even
                    // when every other action is disabled.
                    click(ActionTypes.Cancel);
                    break;
                }
            case 10:
                {
                    if (enabledList[ActionTypes.BuildHarvester])
                        click(ActionTypes.BuildHarvester);
                    break;
                }
        }
    }

    /// <summary>
    /// Switches only the four state objects' renderers so that just the unavailable one shows. The
    /// mapped buttons keep their current textures.
    /// </summary>
    public void setAllButtonsUnavailable()
    {
        enabled.renderer.enabled = false;
        selected.renderer.enabled = false;
        unavailable.renderer.enabled = true;
        inactive.renderer.enabled = false;
    }

    /// <summary>
    /// Turns every listed button's renderer on. Enabled actions get the enabled texture and
    /// disabled ones the unavailable texture. The highlight is hidden last, so a previous selection
    /// disappears.
    /// </summary>
    private void setEnabled()
    {
        foreach (KeyValuePair<ActionTypes, bool> cit in enabledList)
        {
            if (cit.Value)
            {
                gamesObjects[cit.Key].renderer.enabled = true;
                gamesObjects[cit.Key].renderer.material.mainTexture = enabled.renderer.material.mainTexture;
            }
            else
            {
                gamesObjects[cit.Key].renderer.enabled = true;
                gamesObjects[cit.Key].renderer.material.mainTexture = unavailable.renderer.material.mainTexture;
            }
        }

        gamesObjects[ActionTypes.EnumEnd].renderer.enabled = false;
    }

    /// <summary>
    /// Resets every other enabled button to the enabled texture; buttons disabled in enabledList
    /// keep their unavailable look. Cancel hides the highlight and returns without raising
    /// OnActionSelected. Any other action shows the highlight and notifies listeners.
    /// </summary>
    private void click(ActionTypes button)
    {
        foreach (KeyValuePair<ActionTypes, GameObject> cit in gamesObjects)
        {
            if (cit.Key == ActionTypes.EnumEnd)
                continue;

            if (cit.Key != button)
            {
                if (enabledList[cit.Key])
                    cit.Value.renderer.material.mainTexture = enabled.renderer.material.mainTexture;
            }
        }

        if (button == ActionTypes.Cancel)
        {
            gamesObjects[ActionTypes.EnumEnd].renderer.enabled = false;
            return;
        }

        gamesObjects[ActionTypes.EnumEnd].renderer.enabled = true;
        gamesObjects[ActionTypes.EnumEnd].renderer.material.mainTexture = selected.renderer.material.mainTexture;

        OnActionSelected(button);
    }

    /// <summary>
    /// Marks every ActionTypes value enabled and then repaints the buttons. Calling it a second
    /// time would add duplicate keys to enabledList and throw ArgumentException.
    /// </summary>
    public void setUp()
    {
        foreach (ActionTypes actType in System.Enum.GetValues(typeof(ActionTypes)))
        {
            enabledList.Add(actType, true);
        }
        setEnabled();
    }
}
