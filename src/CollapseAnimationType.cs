public enum CollapseAnimationType
{
    Collapse_0,
    Collapse_1,
    Collapse_2,
    Collapse_3,
    Collapse_NE,
    Collapse_E,
    Collapse_SE,
    Collapse_SW,
    Collapse_W,
    Collapse_NW,
    Collapse_Asset_0,
    /// <summary>
    /// These three entries follow Collapse_Asset_0 but refer to spots 0 to 2.
    /// </summary>
    Collapse_Asset_1, // 1x1 on 0th spot
    Collapse_Asset_2, // 1x1 on 1st spot
    Collapse_Asset_3, // 1x1 on 2nd spot
    Collapse_Asset_NE,
    Collapse_Asset_E,
    Collapse_Asset_SE,
    Collapse_Asset_SW,
    Collapse_Asset_W,
    Collapse_Asset_NW,
    DisappearAnim_Neutral = Collapse_Asset_0
}
