/*
 * Manages icons floating above battle units. Awake maps each eIcons value to the prefab at the
 * same index in iconPrefabs. addIcon creates one as a child under a caller-chosen key and replaces
 * any icon already stored there. Icons are laid flat, scaled down, raised 0.15 and drawn by
 * rendererCam. Removal and repositioning work by key.
 */
using System.Collections.Generic;
using UnityEngine;

// For all kind of icons on the battle arena, that float above any units
public class IconModule : MonoBehaviour {

    #region members

    public Camera rendererCam;

    private Dictionary<eIcons, GameObject> dIcons;
    private Dictionary<int, GameObject> dIconInstances;

    // make this a List, and access it as an array
    public List<GameObject> iconPrefabs;

    #endregion

    #region inherited

    void Awake() {
        dIcons = new Dictionary<eIcons, GameObject>();

        // manually add the elements
        foreach (eIcons type in System.Enum.GetValues(typeof(eIcons))) {
            // iconPrefabs needs an entry for every enum value at the index of its int value; a
            // shorter list throws here.
            dIcons.Add(type, iconPrefabs[(int)type]);
        }

        dIconInstances = new Dictionary<int, GameObject>();
    }

    #endregion

    #region public methods
    public void addIcon(eIcons which, Vector3 whereTo, int key) {
        addIcon(which, whereTo, key, false);
    }

    public void addIcon(eIcons which, Vector3 whereTo, int key,bool isPulse) {
        if (dIconInstances.ContainsKey(key)) {
            remIcon(key);
        }

        GameObject icon = Instantiate(dIcons[which]) as GameObject;
        icon.transform.parent = this.gameObject.transform;
        // Placed in this object's local space, whereas setIconPos sets the world position.
        icon.transform.localPosition = whereTo + Vector3.up * 0.15f;
        icon.GetComponent<PackedSprite>().RenderCamera = rendererCam;       
        // A 90° turn about X lays the sprite flat, facing upward.
        icon.transform.localRotation = Quaternion.Euler(90.0f, 180.0f, 0.0f);
        icon.transform.localScale = new Vector3(0.225f, 0.225f, 0.225f);
        dIconInstances.Add(key, icon);

        if (isPulse && icon.animation != null) {
            icon.animation.Play();
        }
    }

    public void remIcon(int key) {
        if (dIconInstances.ContainsKey(key)) {
            Destroy(dIconInstances[key]);
            dIconInstances.Remove(key);
        }
    }

    public void removeIcons() {
        // The dictionary is cleared only after the loop, because removing entries while
        // enumerating Keys would throw.
        foreach (int key in dIconInstances.Keys) {
            Destroy(dIconInstances[key]);
        }
        dIconInstances.Clear();
    }


    public void setIconPos(int key, Vector3 whereTo) {
        if (dIconInstances.ContainsKey(key)) {
            dIconInstances[key].transform.position = whereTo + Vector3.up * 0.15f;
        }
    }
    #endregion
}
