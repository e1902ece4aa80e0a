/*
 * Rating table kinds for two to four players, indexed 0 to 2; Count is three and Combined follows
 * it.
 */
using UnityEngine;

    public enum PlayerRatingType
    {
        TwoPlayer,
        ThreePlayer,
        FourPlayer,

        Count,
        Combined

    }
