/*
 * Keeps the player's earned titles and finished tutorials as bit masks in PlayerPrefs, one bit per
 * enum value, and grants titles from campaign progress and leaderboard stats. ReachTitle sets a
 * title bit, and it may also select the title as current, test an achievement and grant a further
 * title once the mask is full. The static constructor fills the key table and the leaderboard
 * thresholds. It then starts a chain of four stat requests: Combined, then two, three and four
 * player, with each callback sending the next. A tutorial mask of exactly 0xFFF grants Recruit.
 */
using UnityEngine;
using System.Collections.Generic;

public class Titles : MonoBehaviour
{
    /// <summary>
    /// Threshold for one leaderboard title: the player qualifies when their rank in ratingType is
    /// at most rank and their count is at least matchCount.
    /// </summary>
    public struct titleParams 
    {
        public titleParams(eTitles title, PlayerRatingType ratingType, int rank, int count)
        {
            this.title = title;
            this.rank = rank;
            this.matchCount = count;
            this.ratingType = ratingType;
        }
        public eTitles title;
        public int rank;
        public int matchCount;
        public PlayerRatingType ratingType;
    }

    public static string PrefName = "Titles";

	/// <summary>
	/// Maps each title to a string key such as Title_Recruit.
	/// </summary>
	public static Dictionary<eTitles, string> titleNames = new Dictionary<eTitles,string>();
    public static Dictionary<eTitles, titleParams> leaderboardTitles = new Dictionary<eTitles, titleParams>(); 
    /// <summary>
    /// PlayerPrefs key for the tutorial bit mask, laid out like the title mask.
    /// </summary>
    static string tutorialPrefs = "Tutorials";
    static Titles()
    {
        titleNames.Add(eTitles.Recruit, "Title_Recruit");
        titleNames.Add(eTitles.Chief, "Title_Chief");
        titleNames.Add(eTitles.Admiral, "Title_Admiral");
        titleNames.Add(eTitles.Baron, "Title_Baron");
        titleNames.Add(eTitles.Emperor, "Title_Emperor");

		titleNames.Add(eTitles.Traveler, "Title_Traveler");
		titleNames.Add(eTitles.Explorer, "Title_Explorer");
		titleNames.Add(eTitles.Navigator, "Title_Navigator");

		titleNames.Add(eTitles.General, "Title_General");
		titleNames.Add(eTitles.Colonel, "Title_Colonel");
		titleNames.Add(eTitles.Major, "Title_Major");
		titleNames.Add(eTitles.Captain, "Title_Captain");
		titleNames.Add(eTitles.Lieutenant, "Title_Lieutenant");
		titleNames.Add(eTitles.Sergeant, "Title_Sergeant");
		titleNames.Add(eTitles.Corporal, "Title_Corporal");
		titleNames.Add(eTitles.Private, "Title_Private");

		titleNames.Add(eTitles.Champion, "Title_Champion");
		titleNames.Add(eTitles.Hero, "Title_Hero");
		titleNames.Add(eTitles.President, "Title_President");
		titleNames.Add(eTitles.Minister, "Title_Minister");
		titleNames.Add(eTitles.Tyrant, "Title_Tyrant");
		titleNames.Add(eTitles.Dictator, "Title_Dictator");
		titleNames.Add(eTitles.Crusader, "Title_Crusader");

		titleNames.Add(eTitles.Medalist, "Title_Medalist");
		titleNames.Add(eTitles.Veteran, "Title_Veteran");


        // Lower rank numbers are better. General needs rank 25 or better with a count of at least
        // 100, while Private accepts any rank up to 5000 with 20.
        leaderboardTitles.Add(eTitles.General, new titleParams(eTitles.General, PlayerRatingType.Combined, 25, 100));
        leaderboardTitles.Add(eTitles.Colonel, new titleParams(eTitles.Colonel, PlayerRatingType.Combined, 100, 90));
        leaderboardTitles.Add(eTitles.Major, new titleParams(eTitles.Major, PlayerRatingType.Combined, 200, 80));
        leaderboardTitles.Add(eTitles.Captain, new titleParams(eTitles.Captain, PlayerRatingType.Combined, 350, 70));
        leaderboardTitles.Add(eTitles.Lieutenant, new titleParams(eTitles.Lieutenant, PlayerRatingType.Combined, 500, 60));
        leaderboardTitles.Add(eTitles.Sergeant, new titleParams(eTitles.Sergeant, PlayerRatingType.Combined, 700, 50));
        leaderboardTitles.Add(eTitles.Corporal, new titleParams(eTitles.Corporal, PlayerRatingType.Combined, 1000, 40));
        leaderboardTitles.Add(eTitles.Private, new titleParams(eTitles.Private, PlayerRatingType.Combined, 5000, 20));

        leaderboardTitles.Add(eTitles.Champion, new titleParams(eTitles.Champion, PlayerRatingType.TwoPlayer, 1000, 40));
        leaderboardTitles.Add(eTitles.Hero, new titleParams(eTitles.Hero, PlayerRatingType.TwoPlayer, 5000, 20));
        leaderboardTitles.Add(eTitles.President, new titleParams(eTitles.President, PlayerRatingType.ThreePlayer, 1000, 40));
        leaderboardTitles.Add(eTitles.Minister, new titleParams(eTitles.Minister, PlayerRatingType.ThreePlayer, 5000, 20));
        leaderboardTitles.Add(eTitles.Tyrant, new titleParams(eTitles.Tyrant, PlayerRatingType.FourPlayer, 1000, 40));
        leaderboardTitles.Add(eTitles.Dictator, new titleParams(eTitles.Dictator, PlayerRatingType.FourPlayer, 5000, 20));

        // Runs once, when the class is first used. If Communicator is null at that moment, no
        // stats are requested and no leaderboard title is checked until updateLeaderboardTitles is
        // called again.
        updateLeaderboardTitles();


	}

    /// <summary>
    /// Selects a title as current only when its bit is already stored. Otherwise it returns false
    /// and leaves the selection unchanged.
    /// </summary>
    public static bool SetTitle(eTitles title)
    {
        bool retVal = false;
        List<eTitles> titleList = GetPlayerTitles();
        if (titleList.Contains(title))
        {
            SystemPlayer.SetTitle(title);
            retVal = true;
        }

        return retVal;
    }
	/// <summary>
	/// Grants a title once: it returns early when the bit is already set. Otherwise it stores the
	/// bit and may select the title, test an achievement and chain to Veteran.
	/// </summary>
	public static void ReachTitle(eTitles type)
	{
        // already have the title, do not anything
        if (GetTitleState(type))
            return;

		// find out the titles from PlayerPrefs
		int playerTitles = 0;
		// With no stored key, the mask starts at zero.
		if(PlayerPrefs.HasKey(PrefName))
		{
			playerTitles = PlayerPrefs.GetInt(PrefName);
		}

        // check if this title is better than the selected one
        List<eTitles> titles = GetPlayerTitles();
        // GetPlayerTitles lists titles in ascending enum order and is read before the new bit is
        // stored, so its last entry is the best title held. E.g. holding 1 and 4, reaching 6
        // selects 6, while reaching 3 leaves the selection alone.
        if(titles.Count == 0 || (int)type > (int)titles[titles.Count - 1])
        {
            SystemPlayer.SetTitle(type);
        }

		// Bit n marks title n; e.g. type 5 ORs in 0x20.
		playerTitles |= (0x01 << (int)type);

		PlayerPrefs.SetInt(PrefName, playerTitles);
        // Save writes the prefs to storage right away.
        PlayerPrefs.Save();

        int playerTitleCount = GetPlayerTitles().Count;
        // The achievement is tested only when the count of held titles is exactly 9, and that
        // count is passed on.
        if (playerTitleCount == 9)
            Achievements.TestAchievement(eAchievementType.MovingThroughTheRanks, playerTitleCount);


        // Only a mask equal to exactly 0xFFFFFF, that is all of the low 24 bits and no higher one,
        // grants Veteran. The nested call stores Veteran's bit like any other title.
        if(playerTitles == 0xFFFFFF)
            ReachTitle(eTitles.Veteran);

	}
	
	public static List<eTitles> GetPlayerTitles()
	{
		List<eTitles> titles = new List<eTitles>();
		if(PlayerPrefs.HasKey(PrefName))
		{
			// find out the titles from PlayerPrefs
			int playerTitles = PlayerPrefs.GetInt(PrefName);
			// Scans bits 0 to EnumEnd - 1 in order, so the list comes out ascending. With no
			// stored key, the list is empty.
			for (int i=0 ; i<(int)eTitles.EnumEnd ; i++)
			{
				if ((playerTitles & (0x01 << i)) != 0)
				{
					titles.Add( (eTitles)i );
				}
			}	
		}
		return titles;
	}

	public static bool GetTitleState(eTitles type)
	{
		bool retRes = false;
		if(PlayerPrefs.HasKey(PrefName))
		{
			// find out the titles from PlayerPrefs
			int playerTitles = PlayerPrefs.GetInt(PrefName);
            // With no stored key, no title is held.
            retRes = ((playerTitles & (0x01 << (int)type)) != 0);
		}

		return retRes;
	}

    /// <summary>
    /// Returns the stored selection index only when the player holds that title, else -1. E.g. a
    /// stored index of 3 with bit 3 clear gives -1.
    /// </summary>
    public static int GetSelectedTitleIdx()
    {
        int index = -1;
		List<eTitles> titles = GetPlayerTitles();
        int titleIdx = SystemPlayer.GetTitleIdx();
        if (titleIdx >= 0 && titles.Contains((eTitles)titleIdx))
        {
            index = titleIdx;
        }
        return index;
    }
    
    // tutorial
    public static bool GetTutorialState(TutorialIDs id)
    {
        bool retRes = false;
        if (PlayerPrefs.HasKey(tutorialPrefs))
        {
            // find out the tutorials from PlayerPrefs
            int playerTutorials = PlayerPrefs.GetInt(tutorialPrefs);
            // Same test as GetTitleState, but against the separate Tutorials mask.
            retRes = ((playerTutorials & (0x01 << (int)id)) != 0);
        }

        return retRes;
    }

    /// <summary>
    /// Sets the tutorial's bit and saves. When the mask becomes exactly 0xFFF, the low 12 bits, it
    /// calls ReachTitle(Recruit), which ignores repeats.
    /// </summary>
    public static void SetTutorialState(TutorialIDs id)
    {
        // find out the tutorials from PlayerPrefs
        int playerTutorials = 0;
        if (PlayerPrefs.HasKey(tutorialPrefs))
        {
            playerTutorials = PlayerPrefs.GetInt(tutorialPrefs);
        }

        playerTutorials |= (0x01 << (int)id);

        PlayerPrefs.SetInt(tutorialPrefs, playerTutorials);
        PlayerPrefs.Save();

        if(playerTutorials == 0xFFF)
        {
            ReachTitle(eTitles.Recruit);
        }
    }


    #region title conditions
    /// <summary>
    /// Recounts from scratch on each call, reading the campaign maps from the campaign_info text
    /// resource. For each map whose point count from SystemPlayer is exactly 6, it adds one to a
    /// counter chosen by the faction assignment count and one to a group chosen by the map's
    /// position in the list.
    /// </summary>
    public static void CheckCompletedMaps()
    {
        int twoPlayerCompleted = 0;
        int threePlayerCompleted = 0;
        int fourPlayerCompleted = 0;
        int freemenMissionCount = 0;
        int piratesMissionCount = 0;
        int cartelMissionCount = 0;
        int empireMissionCount = 0;
		TextAsset textAsset = Resources.Load("campaign_info", typeof(TextAsset)) as TextAsset;
		GameInfoLoader<CampaignMapInfo> gil = new GameInfoLoader<CampaignMapInfo>(textAsset.text, "campaign_map");
        
        for (int i = 0; i < gil.Infos.Count; ++i)
        {
            CampaignMapInfo mi = gil.Infos[i];


            int empoPoints = SystemPlayer.GetEmoPointsForMap(mi.Id);

            if(empoPoints == 6)
            {
                // Only 2, 3 or 4 assignments are counted; any other count adds nothing here.
                switch (mi.FactionAssignments.Count)
                {
                    case 2:
                        ++twoPlayerCompleted;
                        break;
                    case 3:
                        ++threePlayerCompleted;
                        break;
                    case 4:
                        ++fourPlayerCompleted;
                        break;
                }


                // Groups follow list order in blocks of six: indexes 0-5, 6-11, 12-17, and every
                // index from 18 on. E.g. a qualifying map at index 7 with three assignments raises
                // threePlayerCompleted and piratesMissionCount.
                if (i < 6)
                    ++freemenMissionCount;
                else if (i < 12)
                    ++piratesMissionCount;
                else if (i < 18)
                    ++cartelMissionCount;
                else
                    ++empireMissionCount;
            }
        }

        // Each title needs its counter to equal the number checked. ReachTitle ignores titles
        // already held, so repeat calls grant nothing new.
        if (twoPlayerCompleted == 8)
            ReachTitle(eTitles.Traveler);

        if (threePlayerCompleted == 8)
            ReachTitle(eTitles.Explorer);

        if (fourPlayerCompleted == 8)
            ReachTitle(eTitles.Navigator);

        if (freemenMissionCount == 6)
            ReachTitle(eTitles.Chief);

        if (piratesMissionCount == 6)
            ReachTitle(eTitles.Admiral);

        if (cartelMissionCount == 6)
            ReachTitle(eTitles.Baron);

        if (empireMissionCount == 6)
            ReachTitle(eTitles.Emperor);
        
    }
	#endregion





    #region title getting
    /// <summary>
    /// Starts the stat chain. Each later request is sent only after the previous one succeeds, so
    /// an error at any step stops the rest.
    /// </summary>
    public static void updateLeaderboardTitles()
    {
        if (SystemPlayer.Communicator != null)
        {
            SystemPlayer.Communicator.GetStat(SystemPlayer.GetUniqueId(), PlayerRatingType.Combined, CombinedStat);
        }
    }

    /// <summary>
    /// First link: checks the Combined thresholds, then requests the two-player stat.
    /// </summary>
    static void CombinedStat(SCResult result, bool hasError)
    {
        if (hasError)
        {
            Debug.Log("Error while GetStat: CombinedStat");
            return;
        }

        SCR_SingleStat stat = result as SCR_SingleStat;
        Debug.Log("CombinedStat: " + stat.rank + " " + stat.cnt);
        
        CheckLeaderboardTitles(PlayerRatingType.Combined, stat.rank, stat.cnt);

        SystemPlayer.Communicator.GetStat(SystemPlayer.GetUniqueId(), PlayerRatingType.TwoPlayer, TwoPlayerStat);     
    }

    /// <summary>
    /// Second link: checks the two-player thresholds, then requests the three-player stat.
    /// </summary>
    static void TwoPlayerStat(SCResult result, bool hasError)
    {
        if (hasError)
        {
            Debug.Log("Error while GetStat: TwoPlayerStat");
            return;
        }

        SCR_SingleStat stat = result as SCR_SingleStat;
        Debug.Log("TwoPlayerStat: " + stat.rank + " " + stat.cnt);

        CheckLeaderboardTitles(PlayerRatingType.TwoPlayer, stat.rank, stat.cnt);

        SystemPlayer.Communicator.GetStat(SystemPlayer.GetUniqueId(), PlayerRatingType.ThreePlayer, ThreePlayerStat);
    }

    /// <summary>
    /// Third link: checks the three-player thresholds, then requests the four-player stat.
    /// </summary>
    static void ThreePlayerStat(SCResult result, bool hasError)
    {
        if (hasError)
        {
            Debug.Log("Error while GetStat: ThreePlayerStat");
            return;
        }

        SCR_SingleStat stat = result as SCR_SingleStat;
        Debug.Log("ThreePlayerStat: " + stat.rank + " " + stat.cnt);

        CheckLeaderboardTitles(PlayerRatingType.ThreePlayer, stat.rank, stat.cnt);

        SystemPlayer.Communicator.GetStat(SystemPlayer.GetUniqueId(), PlayerRatingType.FourPlayer, FourPlayerStat);
    }

    /// <summary>
    /// Last link: checks the four-player thresholds and sends no further request.
    /// </summary>
    static void FourPlayerStat(SCResult result, bool hasError)
    {
        if (hasError)
        {
            Debug.Log("Error while GetStat: FourPlayerStat");
            return;
        }

        SCR_SingleStat stat = result as SCR_SingleStat;
        Debug.Log("FourPlayerStat: " + stat.rank + " " + stat.cnt);

        CheckLeaderboardTitles(PlayerRatingType.FourPlayer, stat.rank, stat.cnt);
    }

    /// <summary>
    /// Checks every threshold of the given rating type and grants each one met, so one call can
    /// grant several titles. E.g. Combined rank 150 with count 95 grants Major, Captain,
    /// Lieutenant, Sergeant, Corporal and Private, but not Colonel, which needs rank 100 or better.
    /// </summary>
    public static void CheckLeaderboardTitles(PlayerRatingType ratingType, int rank, int count)
    {
        foreach (titleParams param in leaderboardTitles.Values)
        {
            if (param.ratingType == ratingType)
            {
                if (rank <= param.rank && count >= param.matchCount)
                {
                    ReachTitle(param.title);
                }
            }
        }
    }
#endregion
}
