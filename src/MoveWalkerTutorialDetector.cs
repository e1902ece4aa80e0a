/*
 * Runs the move-walker tutorial with only the movement and end-turn menus. After three popups, the
 * task panel shows how-to steps. The tutorial is won when a successful move leaves player index 2
 * with no tiles while no winner is set, or when the match reports any winner. Winning records the
 * tutorial and loads the carrier tutorial after three seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MoveWalkerTutorialDetector : TutorialDetectorBase
{
	private enum PopupSequence
	{
		None,
		TimeForAction,
		FirstSteps,
		ConqueringTheWorld
	}

	private MoveWalkerTutorialDetector.PopupSequence CurrentPopup;

	public override void NotifyTutorialStart()
	{
		base.NotifyTutorialStart();
		Map.UseableActionMenus = (UseableActionMenuItems.MoveSoldiers | UseableActionMenuItems.EndTurn);
	}

	protected override void HandleStartCameraAnimEnded(CameraAnimControl sender)
	{
		base.HandleStartCameraAnimEnded(sender);
		this.ShowInfo(true);
	}

	protected override void HandleNativeWrapperOnAfterActionExecuted(Action action, int prevPlayerIdx, int actPlayerIdx, bool actionResult)
	{
		base.HandleNativeWrapperOnAfterActionExecuted(action, prevPlayerIdx, actPlayerIdx, actionResult);
		if (actionResult && action.ActionType == ActionTypes.MoveSoldiers)
		{
			ResultSet queryResult = WorldTopoQuery.GetQueryResult(QueryTypePerPlayer.TilesOwnedBy, 2);
			// The winner test leaves a move that also ends the match to HandleOnPlayerWon.
			if (queryResult.Size == 0 && WorldStateQuery.GetWinnerPlayerIndex() == -1)
			{
				this.WonTutorial();
			}
		}
	}

	protected override void HandleOnPlayerWon(Action lastAction, int playerIdx)
	{
		base.HandleOnPlayerWon(lastAction, playerIdx);
		// Called for every winner index, not only the system player.
		this.WonTutorial();
	}

	private IEnumerator NextTask()
	{
		yield return new WaitForSeconds(3f);
		TutorialScreen.LoadTutorial(TutorialIDs.MoveWalkersWithCarrier);
	}

	protected override void WonTutorial()
	{
		base.WonTutorial();
		Titles.SetTutorialState(TutorialIDs.MoveWalker);
		Manager.StartCoroutine(this.NextTask());
	}

	protected override void Reload()
	{
		TutorialScreen.LoadTutorial(TutorialIDs.MoveWalker);
	}

	protected override void ShowInfo(bool start)
	{
		base.ShowInfo(start);
		this.CurrentPopup = MoveWalkerTutorialDetector.PopupSequence.None;
		this.ShowNextInfo();
	}

	private void ShowNextInfo()
	{
		this.CurrentPopup++;
		// TimeForAction (1) gives id 6 and picture 5.
		this.ShowInfoWindow(this.CurrentPopup.ToString(), 5 + (int)this.CurrentPopup, (eTutorialPics)(5 + (int)this.CurrentPopup - 1));
	}

	protected override void OnInfoWindowOnOk()
	{
		base.OnInfoWindowOnOk();
		// After the third popup, the task is set up without checking StartAfterInfoPopups.
		if (this.CurrentPopup != MoveWalkerTutorialDetector.PopupSequence.ConqueringTheWorld)
		{
			this.ShowNextInfo();
		}
		else
		{
			Manager.tutModule.setUpperHeadline(Localizer.Localize("Label_Task"));
			Manager.tutModule.setUpperDesc(Localizer.Localize("Label_TaskActionMoveWalkerText"));
			Manager.tutModule.setLowerHeadline(Localizer.Localize("Label_TaskActionMoveWalkerHowToTitle"));
			string[] steps = Localizer.Localize("Label_TaskActionMoveWalkerHowToSteps").Split(new char[]
			{
				'\n'
			});
			foreach (string step in steps)
			{
				Manager.tutModule.addHowTo(step);
			}
		}
	}
}
