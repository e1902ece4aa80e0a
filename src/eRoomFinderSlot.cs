    /// <summary>
    /// Slot states; their values index RoomFinderGui's prefab array.
    /// </summary>
    public enum eRoomFinderSlot
    {
        empty,
        filled,
        ready
    }
