/*
 * Runs libAI map queries of four kinds (general, per player, per tile and constructable) and
 * copies each count-prefixed native result into a ResultSet. The public GetQueryResult overloads
 * are told apart by the enum type of their first argument, which picks the native entry point.
 */
using System;
using System.Runtime.InteropServices;

public static class WorldTopoQuery
{
    [DllImport("libAI", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr GetQueryResultGeneral( QueryTypeGeneral queryType );

    [DllImport("libAI", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr GetQueryResultPerPlayer(QueryTypePerPlayer queryType, int playerIndex);

    [DllImport("libAI", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr GetQueryResultPerTile(QueryTypePerTile queryType, int tileIndex);

    [DllImport("libAI", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr GetQueryResultConstructable(ConstructableType queryType, int playerIndex);


    /// <summary>
    /// The enum type passed decides which native function runs. The int that follows is a player
    /// index for per-player and constructable queries and a tile index for per-tile ones.
    /// </summary>
    public static ResultSet GetQueryResult( QueryTypeGeneral queryType )
    {
        return new ResultSet(GetQueryResultGeneral(queryType));
    }

    public static ResultSet GetQueryResult( QueryTypePerPlayer queryType, int playerIndex )
    {
        return new ResultSet(GetQueryResultPerPlayer(queryType, playerIndex));
    }

    public static ResultSet GetQueryResult( QueryTypePerTile queryType, int tileIndex )
    {
        return new ResultSet(GetQueryResultPerTile(queryType, tileIndex));
    }

    public static ResultSet GetQueryResult( ConstructableType queryType, int playerIndex )
    {
        return new ResultSet(GetQueryResultConstructable(queryType, playerIndex));
    }
}
