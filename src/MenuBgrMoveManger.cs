/*
 * Resumes the menu background animation at the time saved in MenuBgrMoveTime, and saves its time
 * back when disabled.
 */
using UnityEngine;

public class MenuBgrMoveManger : MonoBehaviour {

    public PackedSprite pS_Bgr;
    void Start()
    {
        pS_Bgr.animation["MainMenuBg"].time = MenuBgrMoveTime.ANIM_TIME;
        pS_Bgr.animation["MainMenuBg"].speed = 1.0f;
        pS_Bgr.animation.Play();
    }

    void OnDisable()
    {
        MenuBgrMoveTime.ANIM_TIME = pS_Bgr.animation["MainMenuBg"].time;
    }
}
