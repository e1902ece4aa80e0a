    public enum eSize
    {
        Small,
        Large
    }
