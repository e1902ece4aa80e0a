/*
 * Tints this object's material a dark, mostly transparent grey at start.
 */
using UnityEngine;

public class ChangeBgrColor : MonoBehaviour
{
	void Start ()
    {
        gameObject.renderer.material.color = new Color(0.1f, 0.1f, 0.1f, 0.2f);
	}
}
