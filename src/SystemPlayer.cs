/*
 * Holds static state for the local user: seat id, faction, rating group and a server communicator,
 * plus settings kept in PlayerPrefs. The rating download is a chain of callbacks:
 * StartGetPlayerRating asks for the two-player stat, and each successful handler fills its
 * RatingGroup slot and requests the next, until FourPlayerStat marks the rating up to date. An
 * error stops the chain and leaves HasErrorWhileRatingUpdate set. Both the chain and the
 * UpdateRating methods need Communicator to exist first.
 */
using System;
using System.Text;
using UnityEngine;

public static class SystemPlayer
{
  public static int PlayerId { get; set; }

  public static Factions Faction { get; set; }

  public static RatingGroup Rating { get; set; }

  public static bool PlayerRatingUpToDate { get; private set; }

  public static ServerCommunication Communicator { get; private set; }

  public static bool HasErrorWhileRatingUpdate { get; private set; }

  public static bool IsIntroVideoUrlUpToDate { get; private set; }

  public static string IntroVideoUrl { get; set; }

  private static bool PlayVideoOnReceive { get; set; }

  public static string GetUniqueId()
  {
    // The id is created once and stored, so later calls return the same value.
    if (!PlayerPrefs.HasKey("UniqueId"))
      PlayerPrefs.SetString("UniqueId", Guid.NewGuid().ToString());
    return PlayerPrefs.GetString("UniqueId");
  }

  public static int GetEmoPoints()
  {
    return PlayerPrefs.GetInt("Emo", 0);
  }

  public static void SetEmoPoints(int points)
  {
    PlayerPrefs.SetInt("Emo", points);
    if (points != 144)
      return;
    Achievements.TestAchievement(eAchievementType.GlobalWarfare, points);
  }

  public static int SetEmoPointsForMap(string mapId, int emo)
  {
    PlayerPrefs.SetInt(mapId, emo);
    if (emo == 6)
      Titles.CheckCompletedMaps();
    return emo;
  }

  public static int GetEmoPointsForMap(string mapId)
  {
    return PlayerPrefs.GetInt(mapId, 0);
  }

  public static void SetName(string name)
  {
    PlayerPrefs.SetString("Name", name);
  }

  public static string GetName()
  {
    // A name under three characters after trimming falls back to "Player"; HasName uses the same
    // threshold.
    if (!PlayerPrefs.HasKey("Name") || PlayerPrefs.GetString("Name").Trim().Length < 3)
      return "Player";
    return PlayerPrefs.GetString("Name");
  }

  public static bool HasName()
  {
    if (PlayerPrefs.HasKey("Name"))
      return PlayerPrefs.GetString("Name").Trim().Length > 2;
    return false;
  }

  public static bool IsNameChecked()
  {
    return true;
  }

  public static void SetNameChecked()
  {
    PlayerPrefs.SetInt("Checked", 1);
  }

  public static void SetTitle(eTitles title)
  {
    PlayerPrefs.SetInt("TitleIdx", (int) title);
  }

  public static string GetTitle()
  {
    if (!PlayerPrefs.HasKey("TitleIdx"))
      return string.Empty;
    // The stored int is cast to eTitles and looked up in Titles.titleNames before it is localized.
    return Localizer.Localize(Titles.titleNames[(eTitles) PlayerPrefs.GetInt("TitleIdx")]);
  }

  public static int GetTitleIdx()
  {
    if (!PlayerPrefs.HasKey("TitleIdx"))
      return -1;
    return PlayerPrefs.GetInt("TitleIdx");
  }

  public static void SetIntroMoviePlayed()
  {
    PlayerPrefs.SetInt("IntroMoviePlayed", 1);
  }

  public static bool GetIntroMoviePlayed()
  {
    return PlayerPrefs.GetInt("IntroMoviePlayed", 0) == 1;
  }

  public static Player GetPlayerInfo()
  {
    // Indexes the seat table by PlayerId, so setup must have filled both.
    return PlayerInfos.Players[PlayerId];
  }

  public static void CreateServerCommunicator()
  {
    if (Communicator != null)
      return;
    // If the resource can't be loaded, this returns with Communicator still null.
    UnityEngine.Object original = Resources.Load("ServerKommunikator");
    if (original == null)
      return;
    UnityEngine.Object gameObject = UnityEngine.Object.Instantiate(original);
    UnityEngine.Object.DontDestroyOnLoad(gameObject);
    // Takes the first ServerCommunication found among the loaded scene objects.
    Communicator = UnityEngine.Object.FindSceneObjectsOfType(typeof (ServerCommunication))[0] as ServerCommunication;
  }

  public static void StartGetPlayerRating()
  {
    // Once all three slots have been downloaded, further calls do nothing.
    if (PlayerRatingUpToDate)
      return;
    CreateServerCommunicator();
    Communicator.GetStat(GetUniqueId(), PlayerRatingType.TwoPlayer, new ServerCommunication.Callback(TwoPlayerStat));
  }

  public static void UpdateRating(PlayerRatingType type, PlayerRating rating)
  {
    Communicator.SaveMatchStats(GetUniqueId(), GetName(), type, rating.Rating, rating.Confidence, null);
  }

  public static void UpdateRating(int rating)
  {
    // The combined rating is sent with a confidence of 0.
    Communicator.SaveMatchStats(GetUniqueId(), GetName(), PlayerRatingType.Combined, rating, 0, null);
  }

  private static void TwoPlayerStat(SCResult result, bool hasError)
  {
    HasErrorWhileRatingUpdate = hasError;
    if (HasErrorWhileRatingUpdate)
    {
      UnityEngine.Debug.Log("Error while Rating Update: TwoPlayerStat");
    }
    else
    {
      SCR_SingleStat scrSingleStat = result as SCR_SingleStat;
      // Only this first step creates the group; the later steps write into it.
      if (Rating == null)
        Rating = new RatingGroup();
      // Confidence is set to InitialConfidence, while the result's elo and cnt become the rating
      // and match count.
      Rating.Ratings[0] = new PlayerRating(scrSingleStat.elo, PlayerRating.InitialConfidence, scrSingleStat.cnt);
      Communicator.GetStat(GetUniqueId(), PlayerRatingType.ThreePlayer, new ServerCommunication.Callback(ThreePlayerStat));
    }
  }

  private static void ThreePlayerStat(SCResult result, bool hasError)
  {
    HasErrorWhileRatingUpdate = hasError;
    if (HasErrorWhileRatingUpdate)
    {
      UnityEngine.Debug.Log("Error while Rating Update: ThreePlayerStat");
    }
    else
    {
      SCR_SingleStat scrSingleStat = result as SCR_SingleStat;
      Rating.Ratings[1] = new PlayerRating(scrSingleStat.elo, PlayerRating.InitialConfidence, scrSingleStat.cnt);
      Communicator.GetStat(GetUniqueId(), PlayerRatingType.FourPlayer, new ServerCommunication.Callback(FourPlayerStat));
    }
  }

  private static void FourPlayerStat(SCResult result, bool hasError)
  {
    HasErrorWhileRatingUpdate = hasError;
    if (HasErrorWhileRatingUpdate)
    {
      UnityEngine.Debug.Log("Error while Rating Update: FourPlayerStat");
    }
    else
    {
      SCR_SingleStat scrSingleStat = result as SCR_SingleStat;
      Rating.Ratings[2] = new PlayerRating(scrSingleStat.elo, PlayerRating.InitialConfidence, scrSingleStat.cnt);
      // Set only here, after all three slots are filled.
      PlayerRatingUpToDate = true;
      UnityEngine.Debug.Log("Player Rating Successfully Downloaded");
    }
  }
}
