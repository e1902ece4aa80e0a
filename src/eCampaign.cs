    /// <summary>
    /// Four campaigns, freemen through empire, numbered zero to three.
    /// </summary>
    public enum eCampaign
    {
        freemen,
        pirates,
        cartel,
        empire
    }
