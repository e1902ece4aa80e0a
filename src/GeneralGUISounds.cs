/// <summary>
/// Six general menu sound cues, numbered from zero.
/// </summary>
public enum GeneralGUISounds
{
    Menu_Select = 0,
    Menu_Forward,
    Menu_Back,
    Menu_Player_Joined,
    Menu_Room_Ready,
    Menu_Move_Cursor
};
