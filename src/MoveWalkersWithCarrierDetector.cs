/*
 * Runs the carrier tutorial. On init the system player is given three taxies, and the menus allow
 * moving soldiers, using taxies and ending turns. The tutorial is won when a successful move or
 * taxi action leaves player index 2 with no tiles. Winning records the tutorial and loads the
 * harvester tutorial after three seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MoveWalkersWithCarrierDetector : TutorialDetectorBase
{
	private enum PopupSequence
	{
		None,
		ALeapOfFaith
	}

	private MoveWalkersWithCarrierDetector.PopupSequence CurrentPopup;

	protected override void OnInited()
	{
		base.OnInited();
		// The player state is read, both taxi counts are changed, and the state is written back
		// through SetPlayerState.
		PlayerState playerState = WorldState.GetPlayerState(SystemPlayer.PlayerId);
		playerState.NumTotalTaxies = 3;
		playerState.NumActiveTaxies = 3;
		WorldState.SetPlayerState(playerState);
	}

	public override void NotifyTutorialStart()
	{
		base.NotifyTutorialStart();
		Map.UseableActionMenus = (UseableActionMenuItems.MoveSoldiers | UseableActionMenuItems.UseTaxi | UseableActionMenuItems.EndTurn);
	}

	protected override void HandleStartCameraAnimEnded(CameraAnimControl sender)
	{
		base.HandleStartCameraAnimEnded(sender);
		this.ShowInfo(true);
	}

	protected override void HandleNativeWrapperOnAfterActionExecuted(Action action, int prevPlayerIdx, int actPlayerIdx, bool actionResult)
	{
		base.HandleNativeWrapperOnAfterActionExecuted(action, prevPlayerIdx, actPlayerIdx, actionResult);
		if (actionResult)
		{
			// Only moves and taxi uses can clear the last enemy tile here; other actions skip the
			// check.
			if (action.ActionType == ActionTypes.MoveSoldiers || action.ActionType == ActionTypes.UseTaxi)
			{
				ResultSet queryResult = WorldTopoQuery.GetQueryResult(QueryTypePerPlayer.TilesOwnedBy, 2);
				// An empty result for player 2's tiles is the win condition.
				if (queryResult.Size == 0)
				{
					this.WonTutorial();
				}
			}
		}
	}

	private IEnumerator NextTask()
	{
		yield return new WaitForSeconds(3f);
		TutorialScreen.LoadTutorial(TutorialIDs.BuildHarvester);
	}

	protected override void Reload()
	{
		TutorialScreen.LoadTutorial(TutorialIDs.MoveWalkersWithCarrier);
	}

	protected override void WonTutorial()
	{
		base.WonTutorial();
		Titles.SetTutorialState(TutorialIDs.MoveWalkersWithCarrier);
		Manager.StartCoroutine(this.NextTask());
	}

	protected override void ShowInfo(bool start)
	{
		base.ShowInfo(start);
		this.CurrentPopup = MoveWalkersWithCarrierDetector.PopupSequence.None;
		this.ShowNextInfo();
	}

	private void ShowNextInfo()
	{
		this.CurrentPopup++;
		// ALeapOfFaith (1) gives id 9 and picture 8.
		this.ShowInfoWindow(this.CurrentPopup.ToString(), 8 + (int)this.CurrentPopup, (eTutorialPics)(8 + (int)this.CurrentPopup - 1));
	}

	protected override void OnInfoWindowOnOk()
	{
		// With one popup, every OK sets up the task, without checking StartAfterInfoPopups.
		base.OnInfoWindowOnOk();
		Manager.tutModule.setUpperHeadline(Localizer.Localize("Label_Task"));
		Manager.tutModule.setUpperDesc(Localizer.Localize("Label_TaskActionMoveWalkersWithCarrierTitle"));
		Manager.tutModule.setLowerHeadline(Localizer.Localize("Label_TaskActionMoveWalkersWithCarrierHowToTitle"));
		string[] steps = Localizer.Localize("Label_TaskActionMoveWalkersWithCarrierHowToSteps").Split(new char[]
		{
			'\n'
		});
		foreach (string step in steps)
		{
			Manager.tutModule.addHowTo(step);
		}
		// After the how-to steps are added, the HUD taxi panel for the system player's faction is
		// set to 3 and 0.
		Map.actualMap.IngameHUD.PlayerPanels.setPlayerTaxies(SystemPlayer.Faction, 3, 0);
	}
}
