/*
 * Bridges the managed game to libAI by reading native result blocks into arrays, wrapping game
 * start and action execution with events, and choosing where AI moves come from. ExecuteAction is
 * the managed path for a move: before-handlers may veto it, the native step runs, the outcome is
 * reported, then end-of-turn and win events are raised. In tutorial mode a scripted list filled by
 * CalculateAIMoves stands in for the native AI, so CalculateAIMoves must run before GetNextAction.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Copies a native block made of an int count followed by that many ints; for example, a block 3,
/// 10, 11, 12 gives Size 3 and Results {10, 11, 12}. Marshal.Copy copies the data, so both values
/// stay valid whatever happens to the native block afterwards.
/// </summary>
public class ResultSet
{
    public ResultSet(IntPtr ptr)
    {
        int[] dest = new int[1];
        Marshal.Copy(ptr, dest, 0, 1);
        Size = dest[0];

        Results = new int[Size];
        // The +4 skips the count word.
        Marshal.Copy(IntPtr.Add(ptr, 4), Results, 0, Size);
    }

    public int Size
    {
        get;
        private set;
    }

    public int[] Results
    {
        get;
        private set;
    }
}

public static class NativeWrapper
{
    [DllImport("libAI", CallingConvention = CallingConvention.Cdecl)]
    private static extern int Init(int aiTicksPerTurn, [MarshalAs(UnmanagedType.LPStr)] string levelContent);

    [DllImport("libAI", CallingConvention = CallingConvention.Cdecl)]
    private static extern int InitGameRecord([MarshalAs(UnmanagedType.LPStr)] string levelContent);

    public static event OnInitedDelegate OnInited;
    public static event OnBeforeActionDelegate OnBeforeActionExecuted;
    public static event OnAfterActionDelegate OnAfterActionExecuted;
    public static event OnEndTurnDelegate OnEndTurnExecuted;
    public static event OnPlayerWonDelegate OnPlayerWon;

    /// <summary>
    /// Starts as Unknown, so the first assignment of any other type always reaches the setter body.
    /// </summary>
    private static GameType currentGameType = GameType.Unknown;
    public static GameType CurrentGameType
    {
        get { return currentGameType; }
        // Setting the same value returns early, so the native tutorial flag is pushed only on a
        // real change. Tutorial turns it on; Campaign, Multi and Custom turn it off; any other
        // value leaves it as it was.
        set
        {
            if (currentGameType == value)
                return;

            GameType oldGameType = currentGameType;
            currentGameType = value;
            switch (currentGameType)
            {
                case GameType.Campaign:
                    WorldState.SetTutorialMode(false);
                    break;
                case GameType.Tutorial:
                    WorldState.SetTutorialMode(true);
                    break;
                case GameType.Multi:
                    WorldState.SetTutorialMode(false);
                    break;
                case GameType.Custom:
                    WorldState.SetTutorialMode(false);
                    break;
            }
            Debug.Log(string.Format("CurrentGameType changed from {0} to {1}. Native TutorialMode: {2}", 
                oldGameType, CurrentGameType, WorldState.GetTutorialMode()));
        }
    }

    /// <summary>
    /// OnInited fires after native Init whatever code Init returned, and that code is handed back
    /// unchanged.
    /// </summary>
    public static int InitGame(int aiTicksPerTurn, string levelContent)
    {
        int retval = Init(aiTicksPerTurn, levelContent);

        if (OnInited != null)
            OnInited();

        return retval;
    }

    [DllImport("libAI", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetAIBehaviorSeed(System.Int64 seed);

    [DllImport("libAI", CallingConvention = CallingConvention.Cdecl)]
    private static extern int RunAI();

    [DllImport("libAI", CallingConvention = CallingConvention.Cdecl)]
    public static extern int AbortAI();

    [DllImport("libAI", CallingConvention = CallingConvention.Cdecl)]
    private static extern Action GetAction(int idx);

    [DllImport("libAI", CallingConvention = CallingConvention.Cdecl)]
    private static extern bool ExecuteAction(ref Action action);

    public static bool ExecuteAction(Action action)
    {
        // Captured before the native step so after-handlers can compare who was active before and
        // after the move.
        int activePlayerIndex = WorldState.GetActivePlayerIndex();

        // callbacks executed before action occured
        if (OnBeforeActionExecuted != null)
        {
            // When several handlers are subscribed, a multicast delegate returns only the last
            // handler's result, so only that handler decides the veto.
            bool abort = !OnBeforeActionExecuted(action, activePlayerIndex);
            if (abort)
                return false;
        }

        bool retVal = ExecuteAction(ref action);

        // callbacks executed after action occured
        if (OnAfterActionExecuted != null)
        {
            // After-handlers run whether or not the native step succeeded, and retVal tells them
            // which.
            int newActivePlayerIndex = WorldState.GetActivePlayerIndex();
            OnAfterActionExecuted(action, activePlayerIndex, newActivePlayerIndex, retVal);
        }

        if (retVal)
        {
            if (action.ActionType == ActionTypes.EndTurn)
            {
                if (OnEndTurnExecuted != null)
                    OnEndTurnExecuted();
            }

            // The winner check and rank update run only when something listens to OnPlayerWon. An
            // index of -1 means no winner yet; otherwise the winner's rank is its place among the
            // alive players from GetPosition.
            if (OnPlayerWon != null)
            {
                int winnerIndex = WorldStateQuery.GetWinnerPlayerIndex();
                if (winnerIndex != -1)
                {
                    int[] newAlives = WorldStateQuery.GetAlivePlayers();
                    PlayerInfos.Players[winnerIndex].Rank = PlayerCommon.GetPosition(newAlives, winnerIndex);
                    OnPlayerWon(action, winnerIndex);
                }
            }
        }

        return retVal;
    }

    public static void RunPlayerLoseBridge()
    {
        // Calls the private native overload directly, so no action events fire; the map is told
        // about the end of turn by hand instead.
        if (WorldState.GetActivePlayerIndex() == SystemPlayer.PlayerId)
        {
            Action act = Action.CreateActionEndTurn();
            NativeWrapper.ExecuteAction(ref act);
            Map.actualMap.OnEndTurnExecuted();
        }
    }

    /// <summary>
    /// Holds the scripted tutorial moves and stays null until CalculateAIMoves runs in tutorial
    /// mode.
    /// </summary>
    private static List<Action> Actions;

    public static int CalculateAIMoves()
    {
        if (CurrentGameType == GameType.Tutorial)
        {
            Actions = TutorialManager.CurrentDetector.CreateActionSequence();
            return Actions.Count;
        }

        return RunAI();
    }

    public static Action GetNextAction(int idx)
    {
        // Must be called in the same mode that CalculateAIMoves ran in, with idx below the count
        // it returned.
        if (CurrentGameType == GameType.Tutorial)
            return Actions[idx];

        return GetAction(idx);
    }

    [DllImport("libAI", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool Destroy();
}
