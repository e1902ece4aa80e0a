/*
 * Tracks one-shot achievements in a bitmask saved under the PlayerPrefs key in PrefName, with one
 * bit per eAchievementType value. The static constructor fills ListenedAchievments with an
 * Achievement for each type whose bit is still clear. InitIngameAchievements then sets each
 * entry's precondition, and one Requirement, from the current match. After that, TestAchievement
 * adds progress to an entry; once the score meets the requirement, ReachAchievement sets and saves
 * the bit and the entry leaves the list. GetPlayerAchievements and GetAchievementState read the
 * saved mask directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Achievements : MonoBehaviour
{
    /// <summary>
    /// Holds the achievements not yet earned, each with its own running score. Entries are removed
    /// once reached, so an earned type is not tested again in this session.
    /// </summary>
    public static List<Achievement> ListenedAchievments = new List<Achievement>();
    public static string PrefName = "Achievements";

    /// <summary>
    /// Runs before the first use of any static member, so the list is already filled from the saved
    /// mask when InitIngameAchievements or TestAchievement first touch it.
    /// </summary>
    static Achievements() { LoadAchievements(); }
    public static void InitIngameAchievements()
    {
        // Stays true only when every played slot is either a Skilled or Expert AI or the local
        // system player; the placeholders of unplayed slots do not count.
        bool aiDifficulty = true;
        foreach (Player item in PlayerInfos.Players)
        {
            if (item == null || !item.IsPlayed)
            {
                continue;
            }
            // A slot fails only when it is neither an AI at one of the two allowed levels nor the
            // local player's own id. One failing slot ends the scan.
            if ((!item.IsAi || (item.Difficulty != DifficultyLevel.Skilled && item.Difficulty != DifficultyLevel.Expert)) && (item.IsAi || item.Id != SystemPlayer.PlayerId))
            {
                aiDifficulty = false;
                break;
            }
        }
        bool isCampaign = NativeWrapper.CurrentGameType == GameType.Campaign;
        // Every listened entry has its precondition reset here for the current match. Types with
        // no case below are always enabled.
        foreach (Achievement item in ListenedAchievments)
        {
            switch (item.Type)
            {
                case eAchievementType.LostInTheWave:
                    item.precondition = isCampaign && SystemPlayer.Faction == Factions.Freemen;
                    break;
                case eAchievementType.IslandOfDoom:
                    item.precondition = isCampaign && SystemPlayer.Faction == Factions.Pirates;
                    break;
                case eAchievementType.WithCannonYouCan:
                    item.precondition = isCampaign && SystemPlayer.Faction == Factions.Cartel;
                    break;
                case eAchievementType.FearOfFlying:
                    item.precondition = isCampaign && SystemPlayer.Faction == Factions.Empire;
                    break;
                case eAchievementType.DaylightSaving:
                    item.precondition = !isCampaign && aiDifficulty;
                    break;
                case eAchievementType.GotItCovered:
                    item.precondition = !isCampaign && aiDifficulty;
                    break;
                case eAchievementType.FinanciallyIndependent:
                    item.precondition = !isCampaign && aiDifficulty;
                    // Replaces the constructor's default of 1 with the negated value GetIncome
                    // returns at the moment this runs.
                    item.Requirement = -WorldStateQuery.GetIncome();
                    break;
                case eAchievementType.UseItWisely:
                    item.precondition = !isCampaign && aiDifficulty;
                    break;
                case eAchievementType.OneAtATime:
                case eAchievementType.ManualOverride:
                    // Length counts every slot in the array, including unplayed ones, so this
                    // checks for a four-slot setup, not four active players.
                    item.precondition = !isCampaign && aiDifficulty && PlayerInfos.Players.Length == 4;
                    break;
                default:
                    item.precondition = true;
                    break;
            }
        }
    }
    /// <summary>
    /// A missing key reads as 0, so every type from 0 up to EnumEnd - 1 is listened. Example: a
    /// stored mask of 5 (bits 0 and 2) skips types 0 and 2 and lists all the others.
    /// </summary>
    public static void LoadAchievements()
    {
        int achievements = 0;
        if (PlayerPrefs.HasKey(PrefName))
        {
            achievements = PlayerPrefs.GetInt(PrefName);
        }
        for (int i = 0; i < (int)eAchievementType.EnumEnd; i++)
        {
            int currentGoal = achievements & 1 << i;
            if (currentGoal == 0)
            {
                ListenedAchievments.Add(new Achievement((eAchievementType)i));
            }
        }
    }
    /// <summary>
    /// Checks the saved mask rather than the list, so an already set type returns without writing.
    /// Example: type 3 maps to bit value 8, so a stored 5 becomes 13 and is saved at once.
    /// </summary>
    public static void ReachAchievement(eAchievementType type)
    {
        int achievements = 0;
        if (PlayerPrefs.HasKey(PrefName))
        {
            achievements = PlayerPrefs.GetInt(PrefName);
        }
        int currentGoal = achievements & 1 << (int)type; // (int) is cast to remove converting error
        if (currentGoal != 0)
        {
            return;
        }
        achievements |= 1 << ((int)type);
        PlayerPrefs.SetInt(PrefName, achievements);
        PlayerPrefs.Save();

        // The title is granted only when this write makes the mask equal 0xfff, with bits 0 to 11
        // all set. Because of the early return above, that write can happen only once.
        if (achievements == 0xfff) // all achievemetns are done
        {
            Titles.ReachTitle(eTitles.Medalist);
        }
    }
    /// <summary>
    /// Returns the set types in ascending order, or an empty list when nothing is stored.
    /// </summary>
    public static List<eAchievementType> GetPlayerAchievements()
    {
        List<eAchievementType> achievementTypes = new List<eAchievementType>();
        if (PlayerPrefs.HasKey(PrefName))
        {
            int achievements = PlayerPrefs.GetInt(PrefName);
            for (int i = 0; i < (int)eAchievementType.EnumEnd; i++)
            {
                int currentGoal = achievements & 1 << i;
                if (currentGoal != 0)
                {
                    achievementTypes.Add((eAchievementType)i);
                }
            }
        }
        return achievementTypes;
    }
    public static bool GetAchievementState(eAchievementType type)
    {
        bool achievementState = false;
        if (PlayerPrefs.HasKey(PrefName))
        {
            int achievements = PlayerPrefs.GetInt(PrefName);
            achievementState = (achievements & 1 << (int)type) != 0;
        }
        return achievementState;
    }
    /// <summary>
    /// Only the first listened entry of the type counts. Nothing happens if the type was already
    /// reached or its precondition is false, which is the case before InitIngameAchievements runs.
    /// Example: IslandOfDoom needs 3, so three calls with count 1 reach it; a requirement of 0 is
    /// met by any call with a non-negative count.
    /// </summary>
    public static void TestAchievement(eAchievementType type, int count)
    {
        Achievement currentAchievement = null;
        foreach (Achievement item in ListenedAchievments)
        {
            if (item.Type == type)
            {
                currentAchievement = item;
                break;
            }
        }
        if (currentAchievement != null && currentAchievement.precondition)
        {
            currentAchievement.score += count;
            if (currentAchievement.score >= currentAchievement.Requirement)
            {
                ReachAchievement(currentAchievement.Type);
                ListenedAchievments.Remove(currentAchievement);
            }
        }
    }
}

/// <summary>
/// Holds one unearned achievement's progress for this session; score accumulates from
/// TestAchievement calls and is compared with Requirement.
/// </summary>
public class Achievement
{
    public eAchievementType Type;
    public int score = 0;
    public int Requirement
    {
        get;
        set;
    }
    /// <summary>
    /// Stays false until InitIngameAchievements sets it, and while false no progress is counted.
    /// </summary>
    public bool precondition = false;

    public Achievement(eAchievementType type)
    {
        Type = type;
        score = 0;
        // Types with no case below, or with an empty case, keep this requirement of 1, which one
        // call with count 1 meets.
        Requirement = 1; // default; can be changed

        switch (type)
        {
            case eAchievementType.LostInTheWave:
                break;
            case eAchievementType.IslandOfDoom:
                Requirement = 3;
                break;
            case eAchievementType.WithCannonYouCan:
                break;
            case eAchievementType.FearOfFlying:
                Requirement = 0;
                break;
            case eAchievementType.GlobalWarfare:
                Requirement = 24;
                break;
            case eAchievementType.MovingThroughTheRanks:
                Requirement = 9;
                break;
            case eAchievementType.DaylightSaving:
                Requirement = 0;
                break;
            case eAchievementType.GotItCovered:
                break;
            case eAchievementType.FinanciallyIndependent: // set up with condition
                break;
            case eAchievementType.UseItWisely:
                break;
            case eAchievementType.OneAtATime:
                break;
            case eAchievementType.ManualOverride:
                break;
        }
    }
}
