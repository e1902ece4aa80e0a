/*
 * Runs the reinforcements tutorial, in which the player gets the building, harvesting, soldier and
 * movement menus and must win the match. The scripted opponent builds a barrack and then five
 * soldiers at tile 74, repeats this at tile 73, and then switches to random moves within its
 * territory. A system-player win records the tutorial and loads the fire-cannon tutorial after
 * three seconds, while any other winner gets a lost-match error. There is a single info popup, and
 * its OK fills the task panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildWalkerTutorialDetector : TutorialDetectorBase
{
	private enum PopupSequence
	{
		None,
		Reinforcements
	}

	private BuildWalkerTutorialDetector.PopupSequence CurrentPopup;
	/// <summary>
	/// Opponent turn counter; the post-increment makes the first call take case 0.
	/// </summary>
	private int AITurn;

	protected override void HandleStartCameraAnimEnded(CameraAnimControl sender)
	{
		Map.UseableActionMenus = (UseableActionMenuItems.BuildBarrack | UseableActionMenuItems.BuildHarvester | UseableActionMenuItems.BuildSoldiers | UseableActionMenuItems.PowerHarvest | UseableActionMenuItems.MoveSoldiers | UseableActionMenuItems.EndTurn);
		base.HandleStartCameraAnimEnded(sender);
		this.ShowInfo(true);
	}

	public override List<Action> CreateActionSequence()
	{
		List<Action> list = null;
		switch (this.AITurn++)
		{
		case 0:
		{
			list = new List<Action>();
			Dictionary<int, TileNumSoldierInfo> soldiers = AI.CreateNumSoldierInfoPerTileContainer();
			// Barrack builds pass -1 as the second tile, while soldier builds repeat the same
			// tile.
			AIActionHelper.AddAIActionForCurrentPlayerIfValid(list, soldiers, ActionTypes.BuildBarrack, 1, 74, -1);
			break;
		}
		case 1:
		{
			list = new List<Action>();
			Dictionary<int, TileNumSoldierInfo> soldiers = AI.CreateNumSoldierInfoPerTileContainer();
			AIActionHelper.AddAIActionForCurrentPlayerIfValid(list, soldiers, ActionTypes.BuildSoldiers, 5, 74, 74);
			break;
		}
		case 2:
		{
			list = new List<Action>();
			Dictionary<int, TileNumSoldierInfo> soldiers = AI.CreateNumSoldierInfoPerTileContainer();
			AIActionHelper.AddAIActionForCurrentPlayerIfValid(list, soldiers, ActionTypes.BuildBarrack, 1, 73, -1);
			break;
		}
		case 3:
		{
			list = new List<Action>();
			Dictionary<int, TileNumSoldierInfo> soldiers = AI.CreateNumSoldierInfoPerTileContainer();
			AIActionHelper.AddAIActionForCurrentPlayerIfValid(list, soldiers, ActionTypes.BuildSoldiers, 5, 73, 73);
			break;
		}
		default:
			// From the fifth opponent turn on, moves come from the AI's random movement within its
			// territory.
			list = AI.CreateAIMoves(2, CreateAIMoveFlags.MoveRandomNumSoldiersWithinTerritory);
			break;
		}
		// list is never null here, because every branch assigns it before EndTurn is appended.
		list.Add(Action.CreateActionEndTurn());
		return list;
	}

	protected override void HandleOnPlayerWon(Action lastAction, int playerIdx)
	{
		base.HandleOnPlayerWon(lastAction, playerIdx);
		if (playerIdx == SystemPlayer.PlayerId)
		{
			// Only the system player's win counts; any other winner leads to the error popup
			// below.
			this.WonTutorial();
		}
		else
		{
			this.ShowErrorPopup(Localizer.Localize("Label_LostTheMatch"));
		}
	}

	private IEnumerator NextTask()
	{
		yield return new WaitForSeconds(3f);
		TutorialScreen.LoadTutorial(TutorialIDs.FireCannon);
	}

	protected override void Reload()
	{
		TutorialScreen.LoadTutorial(TutorialIDs.BuildWalker);
	}

	protected override void WonTutorial()
	{
		base.WonTutorial();
		Titles.SetTutorialState(TutorialIDs.BuildWalker);
		Manager.StartCoroutine(this.NextTask());
	}

	protected override void ShowInfo(bool start)
	{
		base.ShowInfo(start);
		this.CurrentPopup = BuildWalkerTutorialDetector.PopupSequence.None;
		this.ShowNextInfo();
	}

	private void ShowNextInfo()
	{
		this.CurrentPopup++;
		// Reinforcements (1) gives id 15 and picture 14.
		this.ShowInfoWindow(this.CurrentPopup.ToString(), 14 + (int)this.CurrentPopup, (eTutorialPics)(14 + (int)this.CurrentPopup - 1));
	}

	protected override void OnInfoWindowOnOk()
	{
		base.OnInfoWindowOnOk();
		// There is no popup sequencing, so any OK with StartAfterInfoPopups set fills the task
		// panel.
		if (base.StartAfterInfoPopups)
		{
			Manager.tutModule.setUpperHeadline(Localizer.Localize("Label_Task"));
			Manager.tutModule.setUpperDesc(Localizer.Localize("Label_TaskCaptureAllEnemyTilesText"));
			Manager.tutModule.setLowerHeadline(Localizer.Localize("Label_TaskCaptureAllEnemyTilesHowToTitle"));
			string[] steps = Localizer.Localize("Label_TaskCaptureAllEnemyTilesHowToSteps").Split(new char[]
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
