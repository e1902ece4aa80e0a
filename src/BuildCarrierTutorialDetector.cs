/*
 * Runs the build-carrier tutorial. Once the opening camera animation ends, it unlocks every action
 * menu and shows an info popup. A scripted opponent builds barracks and soldiers for four turns,
 * then builds random soldier counts. If the system player wins, a follow-up popup appears, and its
 * OK ends the tutorial and loads the campaign screen after three seconds; if another player wins,
 * an error is shown. CurrentPopup links ShowNextInfo and OnInfoWindowOnOk, so the popup reached
 * decides whether OK sets up the task or ends the tutorial.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildCarrierTutorialDetector : TutorialDetectorBase
{
	private enum PopupSequence
	{
		None,
		BuildCarrier,
		Completed1
	}

	/// <summary>
	/// ShowNextInfo advances this, and OnInfoWindowOnOk reads it to choose between setting up the
	/// task and winning.
	/// </summary>
	private BuildCarrierTutorialDetector.PopupSequence CurrentPopup;
	/// <summary>
	/// Counts opponent turns; the post-increment in CreateActionSequence makes the first call take
	/// case 0.
	/// </summary>
	private int AITurn;

	protected override void HandleStartCameraAnimEnded(CameraAnimControl sender)
	{
		Map.UseableActionMenus = UseableActionMenuItems.All;
		base.HandleStartCameraAnimEnded(sender);
		this.ShowInfo(true);
	}

	public override List<Action> CreateActionSequence()
	{
		List<Action> list = new List<Action>();
		switch (this.AITurn++)
		{
		case 0:
		{
			// The indexer lookups below need tiles 25 and 23 to be keys in this dictionary, or
			// Dictionary throws KeyNotFoundException.
			Dictionary<int, TileNumSoldierInfo> soldiers = AI.CreateNumSoldierInfoPerTileContainer();
			AIActionHelper.AddAIActionForCurrentPlayerIfValid(list, soldiers, ActionTypes.BuildBarrack, 1, 87, 87);
			AIActionHelper.AddAIActionForCurrentPlayerIfValid(list, soldiers, ActionTypes.MoveSoldiers, soldiers[25].NumTotalSoldiers, 25, 35);
			AIActionHelper.AddAIActionForCurrentPlayerIfValid(list, soldiers, ActionTypes.MoveSoldiers, soldiers[23].NumTotalSoldiers, 23, 34);
			break;
		}
		case 1:
			AIActionHelper.AddAIActionForCurrentPlayerIfValid(list, AI.CreateNumSoldierInfoPerTileContainer(), ActionTypes.BuildSoldiers, 2, 87, 87);
			break;
		case 2:
			AIActionHelper.AddAIActionForCurrentPlayerIfValid(list, AI.CreateNumSoldierInfoPerTileContainer(), ActionTypes.BuildBarrack, 1, 81, 81);
			break;
		case 3:
			AIActionHelper.AddAIActionForCurrentPlayerIfValid(list, AI.CreateNumSoldierInfoPerTileContainer(), ActionTypes.BuildSoldiers, 2, 81, 81);
			break;
		default:
		{
			Dictionary<int, TileNumSoldierInfo> soldiers = AI.CreateNumSoldierInfoPerTileContainer();
			// The int overload of Random.Range excludes the upper bound, so with 6 soldiers on
			// tile 87 the count is 2 to 9. Both draws use tile 87's total from this one snapshot.
			int num = UnityEngine.Random.Range(2, 16 - soldiers[87].NumTotalSoldiers);
			AIActionHelper.AddAIActionForCurrentPlayerIfValid(list, soldiers, ActionTypes.BuildSoldiers, num, 87, 87);
			num = UnityEngine.Random.Range(2, 16 - soldiers[87].NumTotalSoldiers);
			AIActionHelper.AddAIActionForCurrentPlayerIfValid(list, soldiers, ActionTypes.BuildSoldiers, num, 81, 81);
			break;
		}
		}
		// Every sequence ends with EndTurn, even when no scripted action was valid.
		list.Add(Action.CreateActionEndTurn());
		return list;
	}

	protected override void HandleOnPlayerWon(Action lastAction, int playerIdx)
	{
		base.HandleOnPlayerWon(lastAction, playerIdx);
		// Only a system-player win moves on to the Completed1 popup, whose OK then reaches
		// WonTutorial.
		if (playerIdx == SystemPlayer.PlayerId)
		{
			this.ShowNextInfo();
		}
		else
		{
			this.ShowErrorPopup(Localizer.Localize("Label_LostTheMatch"));
		}
	}

	private IEnumerator NextTask()
	{
		yield return new WaitForSeconds(3f);
		LoadingScript.StartLoadScene("CampaignScreen");
	}

	protected override void Reload()
	{
		TutorialScreen.LoadTutorial(TutorialIDs.BuildCarrier);
	}

	protected override void WonTutorial()
	{
		base.WonTutorial();
		Titles.SetTutorialState(TutorialIDs.BuildCarrier);
		Manager.StartCoroutine(this.NextTask());
	}

	protected override void ShowInfo(bool start)
	{
		base.ShowInfo(start);
		this.CurrentPopup = BuildCarrierTutorialDetector.PopupSequence.None;
		this.ShowNextInfo();
	}

	private void ShowNextInfo()
	{
		this.CurrentPopup++;
		// The id and picture are offset from CurrentPopup: BuildCarrier (1) gives id 19 and
		// picture 18.
		this.ShowInfoWindow(this.CurrentPopup.ToString(), 18 + (int)this.CurrentPopup, (eTutorialPics)(18 + (int)this.CurrentPopup - 1));
	}

	protected override void OnInfoWindowOnOk()
	{
		base.OnInfoWindowOnOk();
		// Any other popup, which after a win is Completed1, ends the tutorial on OK.
		if (this.CurrentPopup == BuildCarrierTutorialDetector.PopupSequence.BuildCarrier)
		{
			if (base.StartAfterInfoPopups)
			{
				Manager.tutModule.setUpperHeadline(Localizer.Localize("Label_Task"));
				Manager.tutModule.setUpperDesc(Localizer.Localize("Label_TaskBuildCarrierText"));
				Manager.tutModule.setLowerHeadline(Localizer.Localize("Label_TaskBuildCarrierHowToTitle"));
				// Each newline-separated line of the localized text becomes one how-to entry.
				string[] steps = Localizer.Localize("Label_TaskBuildCarrierHowToSteps").Split(new char[]
				{
					'\n'
				});
				foreach (string step in steps)
				{
					Manager.tutModule.addHowTo(step);
				}
			}
		}
		else
		{
			this.WonTutorial();
		}
	}
}
