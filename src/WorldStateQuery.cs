/*
 * Reads game state from libAI: income, winner, alive flags, tile distances and cannon reach.
 * Native result blocks are turned into managed arrays or ResultSet copies, so callers never hold
 * native pointers.
 */
using System;
using System.Runtime.InteropServices;

public static class WorldStateQuery
{
    public static int GetIncome()
    {
        // Passes through whatever GetHarvesterIncome returns, with no further calculation.
        return GetHarvesterIncome();
    }

    [DllImport("libAI", CallingConvention = CallingConvention.Cdecl)]
    private static extern int GetHarvesterIncome();

    [DllImport("libAI", CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetWinnerPlayerIndex();

    [DllImport("libAI", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr GetAlivePlayerIndexes();

    /// <summary>
    /// Copies exactly 5 ints from the native pointer, one flag for each player slot 0 to 4, where 1
    /// means alive; CheckPlayerKilled and GetPosition read the flags this way.
    /// </summary>
    public static int[] GetAlivePlayers()
    {
        IntPtr ptr = GetAlivePlayerIndexes();

        int[] alives = new int[5];
        Marshal.Copy(ptr, alives, 0, 5);
        return alives;
    }

    [DllImport("libAI", CallingConvention = CallingConvention.Cdecl)]
    public static extern int GetDistance( int tileIndexA, int tileIndexB );


    [DllImport("libAI", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool IsInCannonRange( int cannonTileIndex, int targetTileIndex );


    [DllImport("libAI", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr GetTileIndexSetInCannonRange( int tileIndex );

    /// <summary>
    /// Both wrappers copy a count-prefixed native block into a ResultSet, so the tile indexes stay
    /// usable after the call returns.
    /// </summary>
    public static ResultSet GetTilesInCannonRange( int tileIndex )
    {
        return new ResultSet(GetTileIndexSetInCannonRange(tileIndex));
    }

    [DllImport("libAI", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr GetConnectedTileIndexes(int tileIndex);

    public static ResultSet GetConnectedTiles(int tileIndex)
    {
        return new ResultSet(GetConnectedTileIndexes(tileIndex));
    }
}
