/*
 * Runs the harvester tutorial. The player may only build harvesters, move soldiers and end turns,
 * and wins once 50 credits have been counted as harvester income. Credits are sampled just before
 * the opponent's EndTurn and again when the turn returns to the system player. Each difference,
 * less 10, is added to a running total shown in the task panel. The opponent's first two turns
 * each move soldiers and build a harvester on a fixed tile, and later turns use generic AI moves.
 * Winning records the tutorial and loads the Undermine tutorial after three seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildHarvesterTutorialDetector : TutorialDetectorBase
{
	private enum PopupSequence
	{
		None,
		MoneyVersusLand,
		HarvestingTheLand
	}

	private BuildHarvesterTutorialDetector.PopupSequence CurrentPopup;
	/// <summary>
	/// Running total across turns; reaching 50 wins.
	/// </summary>
	private int creditsEarned;
	/// <summary>
	/// Written in the before-action hook and read in the after-action hook.
	/// </summary>
	private int creditsBefore;
	private int AITurn;

	protected override void HandleStartCameraAnimEnded(CameraAnimControl sender)
	{
		Map.UseableActionMenus = (UseableActionMenuItems.BuildHarvester | UseableActionMenuItems.MoveSoldiers | UseableActionMenuItems.EndTurn);
		base.HandleStartCameraAnimEnded(sender);
		this.ShowInfo(true);
	}

	public override List<Action> CreateActionSequence()
	{
		// Every branch assigns list; an invalid scripted move leaves it empty, so that turn is
		// only EndTurn.
		List<Action> list = null;
		switch (this.AITurn++)
		{
		case 0:
		{
			list = new List<Action>();
			Dictionary<int, TileNumSoldierInfo> soldiers = AI.CreateNumSoldierInfoPerTileContainer();
			AIActionHelper moveHelper = new AIActionHelper(ActionTypes.MoveSoldiers, soldiers[25].NumActiveSoldiers, 25, 26);
			if (moveHelper.IsValidAIActionForCurrentPlayer(soldiers))
			{
				list.Add(moveHelper.CreateAIActionForCurrentPlayer(soldiers));
				// The harvester is queued only when the move onto tile 26 is valid.
				list.Add(Action.CreateActionBuildHarvester(26));
			}
			break;
		}
		case 1:
		{
			list = new List<Action>();
			Dictionary<int, TileNumSoldierInfo> soldiers = AI.CreateNumSoldierInfoPerTileContainer();
			AIActionHelper moveHelper = new AIActionHelper(ActionTypes.MoveSoldiers, soldiers[23].NumActiveSoldiers, 23, 22);
			if (moveHelper.IsValidAIActionForCurrentPlayer(soldiers))
			{
				list.Add(moveHelper.CreateAIActionForCurrentPlayer(soldiers));
				list.Add(Action.CreateActionBuildHarvester(22));
			}
			break;
		}
		default:
			list = AI.CreateAIMoves(2, CreateAIMoveFlags.MoveRandomNumSoldiersWithinTerritory | CreateAIMoveFlags.EvacuateFromCriticalTilesInHarvesterRange);
			break;
		}
		list.Add(Action.CreateActionEndTurn());
		return list;
	}

	protected override bool HandleNativeWrapperOnBeforeActionExecuted(Action action, int playerIdx)
	{
		// Sampling at the opponent's EndTurn gives the baseline that the after-hook compares
		// against once control returns.
		if (action.ActionType == ActionTypes.EndTurn && playerIdx != SystemPlayer.PlayerId)
		{
			this.creditsBefore = WorldState.GetPlayerState(SystemPlayer.PlayerId).NumCredits;
		}
		return base.HandleNativeWrapperOnBeforeActionExecuted(action, playerIdx);
	}

	protected override void HandleNativeWrapperOnAfterActionExecuted(Action action, int prevPlayerIdx, int actPlayerIdx, bool actionResult)
	{
		base.HandleNativeWrapperOnAfterActionExecuted(action, prevPlayerIdx, actPlayerIdx, actionResult);
		// The prevPlayerIdx != 0 test skips turn changes coming from player index 0.
		if (action.ActionType == ActionTypes.EndTurn && actPlayerIdx == SystemPlayer.PlayerId && prevPlayerIdx != 0)
		{
			PlayerState playerState = WorldState.GetPlayerState(SystemPlayer.PlayerId);
			// With 40 credits before and 57 after, 57 - 40 - 10 = 7 is added. A zero difference
			// changes nothing and skips the progress text, and a negative one lowers the total.
			int num = playerState.NumCredits - this.creditsBefore - 10;
			this.creditsEarned += num;
			if (num != 0)
			{
				Manager.tutModule.setProgessAndPlayAnim(string.Format("Credits earned by harvester: {0}/50", this.creditsEarned));
			}
			// Reaching or passing 50 wins, and this check runs on every qualifying turn change.
			if (this.creditsEarned >= 50)
			{
				this.WonTutorial();
			}
		}
	}

	private IEnumerator NextTask()
	{
		yield return new WaitForSeconds(3f);
		TutorialScreen.LoadTutorial(TutorialIDs.Undermine);
	}

	protected override void Reload()
	{
		TutorialScreen.LoadTutorial(TutorialIDs.BuildHarvester);
	}

	protected override void WonTutorial()
	{
		base.WonTutorial();
		Titles.SetTutorialState(TutorialIDs.BuildHarvester);
		Manager.StartCoroutine(this.NextTask());
	}

	protected override void ShowInfo(bool start)
	{
		base.ShowInfo(start);
		this.CurrentPopup = BuildHarvesterTutorialDetector.PopupSequence.None;
		this.ShowNextInfo();
	}

	private void ShowNextInfo()
	{
		this.CurrentPopup++;
		// MoneyVersusLand (1) gives id 10 and picture 9.
		this.ShowInfoWindow(this.CurrentPopup.ToString(), 9 + (int)this.CurrentPopup, (eTutorialPics)(9 + (int)this.CurrentPopup - 1));
	}

	protected override void OnInfoWindowOnOk()
	{
		base.OnInfoWindowOnOk();
		// OK on MoneyVersusLand shows HarvestingTheLand, and OK on that popup sets up the task.
		if (this.CurrentPopup != BuildHarvesterTutorialDetector.PopupSequence.HarvestingTheLand)
		{
			this.ShowNextInfo();
		}
		else if (base.StartAfterInfoPopups)
		{
			Manager.tutModule.setUpperHeadline(Localizer.Localize("Label_Task"));
			Manager.tutModule.setUpperDesc(Localizer.Localize("Label_TaskActionUseHarvesters1Text"));
			Manager.tutModule.setLowerHeadline(Localizer.Localize("Label_TaskActionUseHarvestersHowToTitle"));
			string[] steps = Localizer.Localize("Label_TaskActionUseHarvestersHowToSteps").Split(new char[]
			{
				'\n'
			});
			foreach (string step in steps)
			{
				Manager.tutModule.addHowTo(step);
			}
			// Shows the current total so the counter is visible before any credits arrive.
			Manager.tutModule.setProgessAndPlayAnim(string.Format("Credits earned by harvester: {0}/50", this.creditsEarned));
		}
	}
}
