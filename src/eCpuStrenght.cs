    /// <summary>
    /// CPU strength, from beginner at zero to expert at two.
    /// </summary>
    public enum eCpuStrenght
    {
        beginner = 0,
        skilled,
        expert
    }
