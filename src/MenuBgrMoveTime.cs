/*
 * Keeps the menu background animation time in a static field across scene loads.
 */
using UnityEngine;

public class MenuBgrMoveTime  {

    static float ANIM_TIME_ = 0;

    public static float ANIM_TIME
    {
        get
        {
            return ANIM_TIME_;
        }
        set
        {
            ANIM_TIME_ = value;
        }
    }
	
}
