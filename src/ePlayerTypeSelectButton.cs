    public enum ePlayerTypeSelectButton
    {
        clear = 0,
        computer,
        local,
        online
    }
