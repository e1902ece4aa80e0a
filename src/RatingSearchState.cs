/*
 * Stages of a ranked room search: no rating, within range, above the range, below it.
 */
using UnityEngine;

    public enum RatingSearchState
    {
        None,
        RangeAroundRating,
        OutOfRangeAboveRating,
        OutOfRangeBelowRating
    }
