/*
 * Runs the cannon tutorial. The player also gets the shells menu and wins once a successful shell
 * strike leaves no soldiers on any tile owned by player index 2. The opponent first fires shells
 * from tile 92 at tile 65, then builds a barrack and eight soldiers at tile 83, and then makes
 * random moves. The win check runs only after the system player's successful shell action, not
 * after moves or turn changes. Winning records the tutorial and loads the build-cannon tutorial
 * after three seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FireCannonTutorialDetector : TutorialDetectorBase
{
	private enum PopupSequence
	{
		None,
		FireCannon
	}

	private FireCannonTutorialDetector.PopupSequence CurrentPopup;
	/// <summary>
	/// Opponent turn counter; the post-increment makes the first call take case 0.
	/// </summary>
	private int AITurn;

	protected override void HandleStartCameraAnimEnded(CameraAnimControl sender)
	{
		Map.UseableActionMenus = (UseableActionMenuItems.BuildBarrack | UseableActionMenuItems.BuildHarvester | UseableActionMenuItems.BuildSoldiers | UseableActionMenuItems.PowerHarvest | UseableActionMenuItems.MoveSoldiers | UseableActionMenuItems.UseShells | UseableActionMenuItems.EndTurn);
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
			// Shells are fired from tile 92 at tile 65 only if the helper judges that action valid
			// for the current player.
			AIActionHelper.AddAIActionForCurrentPlayerIfValid(list, soldiers, ActionTypes.UseShells, 1, 92, 65);
			break;
		}
		case 1:
		{
			list = new List<Action>();
			Dictionary<int, TileNumSoldierInfo> soldiers = AI.CreateNumSoldierInfoPerTileContainer();
			AIActionHelper.AddAIActionForCurrentPlayerIfValid(list, soldiers, ActionTypes.BuildBarrack, 1, 83, -1);
			break;
		}
		case 2:
		{
			list = new List<Action>();
			Dictionary<int, TileNumSoldierInfo> soldiers = AI.CreateNumSoldierInfoPerTileContainer();
			// Eight soldiers are built at tile 83 on the turn after the barrack there.
			AIActionHelper.AddAIActionForCurrentPlayerIfValid(list, soldiers, ActionTypes.BuildSoldiers, 8, 83, 83);
			break;
		}
		default:
			list = AI.CreateAIMoves(2, CreateAIMoveFlags.MoveRandomNumSoldiersWithinTerritory);
			break;
		}
		list.Add(Action.CreateActionEndTurn());
		return list;
	}

	protected override void HandleNativeWrapperOnAfterActionExecuted(Action action, int prevPlayerIdx, int actPlayerIdx, bool actionResult)
	{
		base.HandleNativeWrapperOnAfterActionExecuted(action, prevPlayerIdx, actPlayerIdx, actionResult);
		// Failed shell actions and shells fired by other players are ignored.
		if (actionResult && action.ActionType == ActionTypes.UseShells && actPlayerIdx == SystemPlayer.PlayerId)
		{
			ResultSet queryResult = WorldTopoQuery.GetQueryResult(QueryTypePerPlayer.TilesOwnedBy, 2);
			// One occupied tile is enough to return without winning. If player 2 owns no tiles,
			// the loop is skipped and the tutorial is won.
			foreach (int current in queryResult.Results)
			{
				if (WorldState.GetTileState(current).NumTotalSoldiers > 0)
				{
					return;
				}
			}
			this.WonTutorial();
		}
	}

	private IEnumerator NextTask()
	{
		yield return new WaitForSeconds(3f);
		TutorialScreen.LoadTutorial(TutorialIDs.BuildCannon);
	}

	protected override void Reload()
	{
		TutorialScreen.LoadTutorial(TutorialIDs.FireCannon);
	}

	protected override void WonTutorial()
	{
		base.WonTutorial();
		Titles.SetTutorialState(TutorialIDs.FireCannon);
		Manager.StartCoroutine(this.NextTask());
	}

	protected override void ShowInfo(bool start)
	{
		base.ShowInfo(start);
		this.CurrentPopup = FireCannonTutorialDetector.PopupSequence.None;
		this.ShowNextInfo();
	}

	private void ShowNextInfo()
	{
		this.CurrentPopup++;
		// FireCannon (1) gives id 16 and picture 15.
		this.ShowInfoWindow(this.CurrentPopup.ToString(), 15 + (int)this.CurrentPopup, (eTutorialPics)(15 + (int)this.CurrentPopup - 1));
	}

	protected override void OnInfoWindowOnOk()
	{
		base.OnInfoWindowOnOk();
		// With a single popup, any OK with StartAfterInfoPopups set fills the task panel.
		if (base.StartAfterInfoPopups)
		{
			Manager.tutModule.setUpperHeadline(Localizer.Localize("Label_Task"));
			Manager.tutModule.setUpperDesc(Localizer.Localize("Label_TaskFireCannonText"));
			Manager.tutModule.setLowerHeadline(Localizer.Localize("Label_TaskFireCannonHowToTitle"));
			string[] steps = Localizer.Localize("Label_TaskFireCannonHowToSteps").Split(new char[]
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
