    /// <summary>
    /// Player count choice with two at zero, so the count is the value plus two; any skips the
    /// count check.
    /// </summary>
    public enum ePlayerNo
    {
        two = 0,
        three,
        four,
        any
    }
