    /// <summary>
    /// Three size options numbered from zero, Small first.
    /// </summary>
    public enum eSize
    {
        Small,
        Large,
        iPhone4s_Ultra
    }
