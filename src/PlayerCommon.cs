/*
 * Shared static helpers for end-of-game reward and rank maths, faction-to-campaign mapping,
 * multiplayer map lists, master-server setup and calls into the Android activity through its
 * static Activity object. Map lists are built once per player count from a fixed name table plus
 * campaign maps loaded from the campaign_info resource, then cached and reused. It also builds
 * lowercase hex MD5 digests of strings.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Text;
using System;
using System.Collections.Generic;
using System.Diagnostics;


public static class PlayerCommon
{
    //PHP Server Domain name:
    public const string BririlixKulsoCim = "203.0.113.49";
    public const string Ben = "192.168.123.50";
    //PHP Server internal address:
    public const string BririlixBelsoCim = "192.168.125.12";

    public static string MasterServerAddress = "203.0.113.233";

    /// <summary>
    /// The winner gets 6 at any player count. With 3 players second place gets 3; with 4 players
    /// second gets 4 and third gets 2; every other place and count gets 0. For example, second of 4
    /// earns 4, while second of 2 earns 0.
    /// </summary>
    public static int CalculateEmoReward(int playerPos, int totalPlayers)
    {
        if (playerPos == 1)
            return 6;

        switch (totalPlayers)
        {
            case 2:
                return 0;
            case 3:
                return playerPos == 2 ? 3 : 0;
            case 4:
                return playerPos == 2 ? 4 : playerPos == 3 ? 2 : 0;
            default:
                return 0;
        }
    }

    /// <summary>
    /// The four listed factions map to their own campaign; any other value falls back to cartel.
    /// </summary>
    public static eCampaign FactionToCampaign( Factions faction )
    {
        switch (faction)
        {
            case Factions.Cartel: return eCampaign.cartel;
            case Factions.Empire: return eCampaign.empire;
            case Factions.Freemen: return eCampaign.freemen;
            case Factions.Pirates: return eCampaign.pirates;
        }
        return eCampaign.cartel;
    }

    /// <summary>
    /// True only for a change from 1 to 0, that is, alive before and dead after; both arrays need
    /// an entry at playerIdx.
    /// </summary>
    public static bool CheckPlayerKilled(int[] oldAlives, int[] newAlives, int playerIdx)
    {
        return (oldAlives[playerIdx] == 1 && newAlives[playerIdx] == 0);
    }

    /// <summary>
    /// Counts the alive players other than playerIdx at indexes 1 to 4, skipping index 0, and adds
    /// one. For example, alives {0,1,0,1,1} with playerIdx 1 has 2 others alive, giving rank 3; a
    /// lone survivor gets 1. The array needs at least 5 entries.
    /// </summary>
    public static int GetPosition( int[] alives, int playerIdx )
    {
        int rank = 0;
        for (int i = 1; i < 5; ++i)
        {
            if (alives[i] == 1 && i != playerIdx)
                rank += 1;
        }
     
        return rank + 1;
    }

    /// <summary>
    /// Row i holds the fixed map names for i + 2 players, matching the index used in GetMultiMaps.
    /// </summary>
    private static string[][] MultiLevels = new string[][]
    {
        new string[] {"2p_04", "2p_20", "2p_21", "2p_23"}, 
        new string[] {"3p_03", "3p_05", "3p_15", "3p_16"}, 
        new string[] {"4p_01", "4p_20", "4p_21", "4p_22"}
    };

    /// <summary>
    /// One cached list per player count in slot players - 2, each null until first built.
    /// </summary>
    private static List<MultiMapInfo>[] MultiFilteredLevels = new List<MultiMapInfo>[3];

    public static List<MultiMapInfo> GetMultiMaps(int players)
    {
        if (players < 2 || players > 4)
            throw new IndexOutOfRangeException(String.Format("'players' should be in the range of 2..4! GetMultiMaps called with {0}", players));

        // Once built, the same list instance is returned on every call, so any change a caller
        // makes to it shows up for all later callers.
        int idx = players - 2;
        if (MultiFilteredLevels[idx] != null)
            return MultiFilteredLevels[idx];

        List<MultiMapInfo> levels = new List<MultiMapInfo>();

        foreach (string lvl in MultiLevels[idx])
        {
            levels.Add(new MultiMapInfo(lvl));
        }

        TextAsset owBin = Resources.Load("campaign_info", typeof(TextAsset)) as TextAsset;
        GameInfoLoader<CampaignMapInfo> cmLoad = new GameInfoLoader<CampaignMapInfo>(owBin.text, "campaign_map");
        // After the fixed names, adds each campaign map whose faction assignment count equals the
        // player count.
        foreach (CampaignMapInfo cmInfo in cmLoad.Infos)
        {
            if (cmInfo.FactionAssignments.Count == players)
                levels.Add(new MultiMapInfo(cmInfo.Level));
        }

        return MultiFilteredLevels[idx] = levels;
    }

    public static MultiMapInfo FindMultiMap(int players, string level)
    {
        List<MultiMapInfo> levels = GetMultiMaps(players);

        foreach (MultiMapInfo info in levels)
        {
            // Matches names without regard to case and returns the first hit, or null if nothing
            // matches.
            if (String.Compare(info.Level, level, true) == 0)
                return info;
        }

        return null;
    }

    public static void SetupNetwork()
    {
        // The chained assignment points both the master server and the NAT facilitator at
        // MasterServerAddress, so changing that field before this call moves both.
        Network.natFacilitatorIP = MasterServer.ipAddress = PlayerCommon.MasterServerAddress;
        MasterServer.port = 23466;
        Network.natFacilitatorPort = 50005;
    }

    // Android specific functions

    public static bool IsMobileBuild = false;

    public static string AndroidActivityName
    {
        get
        {
            // Only the Mobile infix varies; when IsMobileBuild is false, an empty string takes its
            // place.
            return String.Format("com.Zalderex.GreedCorp{0}Paid.GreedCorpActivity", IsMobileBuild ? "Mobile" : String.Empty);
        }
    }

    /// <summary>
    /// Looks up the activity class, reads its static Activity field and calls the named Java method
    /// with args; nothing is called if that object is null.
    /// </summary>
    public static void CallJavaFunction(string functionName, params object[] args)
    {
        AndroidJavaClass jc = new AndroidJavaClass(PlayerCommon.AndroidActivityName);
        if (jc != null)
        {
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("Activity");
            if (jo != null)
            {
                jo.Call(functionName, args);
            }
        }
    }

    /// <summary>
    /// The typed variants follow the same path and return a fallback when the Activity object is
    /// null: -1 here, and 0.0, false and an empty string in the ones below.
    /// </summary>
    public static int CallJavaFunctionI(string functionName, params object[] args)
    {
        AndroidJavaClass jc = new AndroidJavaClass(PlayerCommon.AndroidActivityName);
        if (jc != null)
        {
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("Activity");
            if (jo != null)
            {
                return jo.Call<int>(functionName, args);
            }
        }

        return -1;
    }

    public static double CallJavaFunctionD(string functionName, params object[] args)
    {
        AndroidJavaClass jc = new AndroidJavaClass(PlayerCommon.AndroidActivityName);
        if (jc != null)
        {
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("Activity");
            if (jo != null)
            {
                return jo.Call<double>(functionName, args);
            }
        }

        return 0.0;
    }

    public static bool CallJavaFunctionB(string functionName, params object[] args)
    {
        AndroidJavaClass jc = new AndroidJavaClass(PlayerCommon.AndroidActivityName);
        if (jc != null)
        {
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("Activity");
            if (jo != null)
            {
                return jo.Call<bool>(functionName, args);
            }
        }

        return false;
    }

    public static string CallJavaFunctionS(string functionName, params object[] args)
    {
        AndroidJavaClass jc = new AndroidJavaClass(PlayerCommon.AndroidActivityName);
        if (jc != null)
        {
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("Activity");
            if (jo != null)
            {
                return jo.Call<string>(functionName, args);
            }
        }

        return String.Empty;
    }

    public static void TrackPageView(string page)
    {
        CallJavaFunction("TrackPageView", page);
    }

    public static bool TakeTurn()
    {
        return true;
    }

    public static void DisplayTokenCounter()
    {
    }

    public static void DisplayTokenCounter(int left, int top)
    {
    }

    public static void RemoveTokenCounter()
    {
    }


    // cross promo specific
    public static string GetDeviceIDforCrossPromo()
    {
        return CallJavaFunctionS("GetDeviceIDforCrossPromo");
    }

    public static string GetPlatformName()
    {
        // iOS gets a fixed name, Android asks the Java side, and every other platform gets
        // "unknown".
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            return "ios";

        if (Application.platform == RuntimePlatform.Android)
            return CallJavaFunctionS("getPlatformName");

        return "unknown";
    }

    public static string GetAndroidGameVersion()
    {
        return CallJavaFunctionS("GetVersion");
    }

    public static void OpenMarket()
    {
    }

    public static void OpenBuyPopup()
    {
        // The cancel path only closes the popup; confirm goes through OnBuyConfirm, which closes
        // the popup and then calls OpenMarket.
        CommonPopupManager.Instance.throwBuyThisPopup(
            Localizer.Localize("Desc_BuyFullVersion"),
            CommonPopupManager.Instance.closePopup,
            OnBuyConfirm);
    }

    static void OnBuyConfirm()
    {
        CommonPopupManager.Instance.closePopup();
        OpenMarket();
    }


    // Diverse
    public static string GetMD5Hash(string input)
    {
        MD5 md5 = new MD5CryptoServiceProvider();

        // ASCIIEncoding.UTF8 is the inherited Encoding.UTF8, so the input is hashed as UTF-8
        // bytes.
        byte[] bytes = ASCIIEncoding.UTF8.GetBytes(input);
        bytes = md5.ComputeHash(bytes);

        StringBuilder sb = new StringBuilder();
        foreach (byte b in bytes)
        {
            // encode each byte as a hex string
            sb.Append(b.ToString("x2").ToLower());
        }

        // The 16-byte digest becomes 32 lowercase hex characters, two per byte.
        return sb.ToString();
    }

}
