    /// <summary>
    /// Match kind: friendly is zero and ranked is one.
    /// </summary>
    public enum eMatchType
    {
        friendly,
        ranked
    }
