    /// <summary>
    /// Three GUI enums: the HUD input mode, a low or high quality level, and the icon names used to
    /// highlight actions, most of which come as a normal and a red pair.
    /// </summary>
    public enum eHudMode
    {
        touch,
        pc,
        mobile
    }



    public enum eQuality
    {
        Low,
        High
    }

    /// <summary>
    /// Icons for build, fire, move and self-destruct actions, followed by build target, enemy and
    /// out-of-range markers; most icons are directly followed by their red twin, so the pair are
    /// adjacent values, but several usable or source icons have no red form.
    /// </summary>
    public enum eIcons
    {
        build_ammo_highlight,
        build_ammo_highlight_red,
        build_ammo_usable,
        build_armory_highlight,
        build_armory_highlight_red,
        build_cannon_highlight,
        build_cannon_highlight_red,
        build_cannon_range,
        build_cannon_range_red,
        build_harvester_highlight,
        build_harvester_highlight_red,
        build_harvester_range,
        build_harvester_range_red,
        build_walker_highlight,
        build_walker_highlight_red,
        build_walker_usable,
        fire_cannon_goal,
        fire_cannon_goal_red,
        fire_cannon_highlight,
        fire_cannon_highlight_red,
        fire_cannon_source,
        fire_cannon_source_red,
        fire_cannon_usable,
        move_walker_goal,
        move_walker_goal_red,
        move_walker_highlight,
        move_walker_highlight_red,
        move_walker_source,
        move_walker_usable,
        self_destruct_damage,
        self_destruct_highlight,
        self_destruct_highlight_red,
        self_destruct_usable,
        self_destruct_usable_red,
        build_target,
        build_target_red,
        enemy_highlight,
        enemy_highlight_red,
        out_of_range,
        out_of_range_red        
    }
