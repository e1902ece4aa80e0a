/*
 * Delegate signatures for game events: before an action (returning a bool), after an action with
 * the previous and current player, a click on an object, end of turn, initialisation and a player
 * winning.
 */
using System;


public delegate void OnAfterActionDelegate(Action action, int prevPlayerIdx, int actPlayerIdx, bool actionResult);
public delegate bool OnBeforeActionDelegate(Action action, int playerIdx);
public delegate void OnClickedOnObjectDelegate(POINTER_INFO ptr, UnityEngine.Transform clickedObj);
public delegate void OnEndTurnDelegate();
public delegate void OnInitedDelegate();
public delegate void OnPlayerWonDelegate(Action lastAction, int playerIdx);
