using System.Runtime.InteropServices;



/// <summary>
/// Static P/Invoke bindings into the native libAI world state. Every call depends on that library
/// being present on the platform.
/// </summary>
public static class WorldState
{

    #region World functions

    [DllImport("libAI")]
    public static extern int GetActivePlayerIndex();


    [DllImport("libAI")]
    public static extern int GetNumRound();

    /// <summary> set round to some number </summary>
    [DllImport("libAI")]
    public static extern void SetNumRound(int round);    
    
    /// <summary> how many seconds have passed since the start of the game </summary>
    [DllImport("libAI")]
    public static extern double GetTimeElapsed();

    /// <summary> ends the active turn the given number of times </summary>
    public static void ForceEndTurn(int turns)
    {
        for (int i = 0; i < turns; i++)
            NativeWrapper.ExecuteAction(new Action(ActionTypes.EndTurn, 0, 0, 0));
    }
    #endregion



    #region TileState functions

    /// <summary> retrieve tilestate for tile by index (no player or neighbour can be supplied) </summary>
    [DllImport("libAI")]
    public static extern TileState GetTileState(int tileIndex);

    #endregion
    
    #region PlayerState functions

    /// <summary> Returns the playerstate for a player which index is >= 0 </summary> 
    [DllImport("libAI")]
    public static extern PlayerState GetPlayerState(int playerIndex);

    /// <summary> Returns the playerstate for the current player </summary> 
    [DllImport("libAI")]
    public static extern PlayerState GetPlayerStateForCurrentPlayer();


    /// <summary>
    /// The enum is marshalled as an int, so DifficultyLevel must keep the same values as the native
    /// side.
    /// </summary>
    [DllImport("libAI")]
    public static extern void SetPlayerDifficultyLevel(int playerId, DifficultyLevel difficulty);


    /// <summary> set playerstate </summary>
    [DllImport("libAI")]
    public static extern void SetPlayerState(PlayerState playerState);

    /// <summary>
    /// A C# bool parameter is marshalled as a 4-byte value by default.
    /// </summary>
    [DllImport("libAI")]
    public static extern void SetTutorialMode(bool isInTutorial);

    [DllImport("libAI")]
    public static extern bool GetTutorialMode();
    #endregion

}
