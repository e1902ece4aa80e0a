/*
 * Pairs a room's match score with its index in the host array. CompareTo returns the other score
 * minus this one, so sorting puts higher scores first: 80 against 30 gives 30 − 80, below zero, so
 * 80 goes first.
 */
using UnityEngine;
using System;

public class RoomHostDataHolder:IComparable<RoomHostDataHolder>
{
    public RoomHostDataHolder(int points, int idx)
    {
        this.Points = points;
        this.Idx = idx;
    }


    public int Points { get; set; }
    public int Idx { get; set; }

    #region IComparable<RoomHostDataHolder> Members

    public int CompareTo(RoomHostDataHolder room)
    {
        return room.Points - this.Points;
    }

    #endregion
}
