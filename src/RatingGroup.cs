/*
 * Keeps three ratings, one per player-count slot, reachable by index or by PlayerRatingType. The
 * indexer getters create a default entry for an empty slot. The average, the total and Serialize
 * read the array directly, so they need all three slots set.
 */
using System.Text;
using UnityEngine;

public class RatingGroup
{
  public PlayerRating[] Ratings = new PlayerRating[3];

  public PlayerRating this[int idx]
  {
    get
    {
      return GetRating(idx);
    }
    set
    {
      Ratings[idx] = value;
    }
  }

  public PlayerRating this[PlayerRatingType type]
  {
    get
    {
      return GetRating((int) type);
    }
    set
    {
      Ratings[(int) type] = value;
    }
  }

  public PlayerRating GetRating(int idx)
  {
    return Ratings[idx] ?? (Ratings[idx] = new PlayerRating());
  }

  public int GetAverageEffectiveRating()
  {
    float sum = 0.0f;
    for (int index = 0; index < Ratings.Length; ++index)
      sum += Ratings[index].GetEffectiveRating();
    // Divides by 3 whatever the array holds; effective ratings of 800, 900 and 1000 average to
    // 900.
    return (int) Mathf.Round(sum / 3f);
  }

  public int GetTotalMatchesPlayed()
  {
    int total = 0;
    for (int index = 0; index < Ratings.Length; ++index)
      total += Ratings[index].MatchesPlayed;
    return total;
  }

  public string Serialize()
  {
    StringBuilder stringBuilder = new StringBuilder();
    for (int index = 0; index < Ratings.Length; ++index)
      stringBuilder.Append(string.Format("{0}:", Ratings[index].ToString()));
    return stringBuilder.ToString();
  }

  public void Deserialize(string data)
  {
    string[] entries = data.Split(new char[1]
    {
      ':'
    }, System.StringSplitOptions.RemoveEmptyEntries);
    for (int index = 0; index < entries.Length; ++index)
    {
      string[] fields = entries[index].Split(new char[1]
      {
        ';'
      }, System.StringSplitOptions.RemoveEmptyEntries);
      // Entries fill the slots in order, so fewer than three entries leave the later slots
      // unchanged.
      Ratings[index] = new PlayerRating(int.Parse(fields[0]), int.Parse(fields[1]), int.Parse(fields[2]));
    }
  }
}
