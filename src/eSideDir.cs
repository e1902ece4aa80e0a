    /// <summary>
    /// Step direction: prev is zero and next is one.
    /// </summary>
    public enum eSideDir
    {
        prev,
        next
    }
