/*
 * Runs a tutorial whose opponent follows fixed moves for its first two turns and then falls back
 * to generic AI moves. When the intro camera animation ends, it limits the action menus and shows
 * the single info popup. After each end turn that hands control to the player, it checks that the
 * player's soldiers can still reach every enemy tile holding soldiers or buildings. If they can't,
 * it shows a failure popup whose OK reloads the tutorial. Winning records the tutorial and loads
 * BuildArmory three seconds later; losing also shows a failure popup that reloads.
 */
using System.Collections.Generic;
using UnityEngine;

public class SelfDestructTutorialDetector : TutorialDetectorBase
{
	/// <summary>
	/// ShowNextInfo steps one past the current value, so starting from None it always lands on
	/// TacticalSacrifice, whose name also builds the localization keys.
	/// </summary>
	private enum PopupSequence
	{
		None,
		TacticalSacrifice
	}

	private PopupSequence CurrentPopup;
	/// <summary>
	/// Counts calls to CreateActionSequence; the post-increment there picks scripted case 0, then
	/// case 1, then the default for every later turn.
	/// </summary>
	private int AITurn;

	#region setup
	protected override void HandleStartCameraAnimEnded(CameraAnimControl sender)
	{
		Map.UseableActionMenus = UseableActionMenuItems.BuildHarvester 
			| UseableActionMenuItems.PowerHarvest 
			| UseableActionMenuItems.MoveSoldiers 
			| UseableActionMenuItems.EndTurn;
		// The base call unsubscribes this handler and installs the reset and repeat delegates
		// before the popups are shown.
		base.HandleStartCameraAnimEnded(sender);
		ShowInfo(true);
	}
	#endregion

	#region callbacks
	protected override void HandleNativeWrapperOnAfterActionExecuted(Action action, int prevPlayerIdx, int actPlayerIdx, bool actionResult)
	{
		base.HandleNativeWrapperOnAfterActionExecuted(action, prevPlayerIdx, actPlayerIdx, actionResult);

		if ((action.ActionType == ActionTypes.EndTurn))
		{
			// actPlayerIdx is the player whose turn has just begun, so the check runs only when
			// the turn passes to the player.
			if (actPlayerIdx == SystemPlayer.PlayerId)
			{
				// required to win
				List<ReachTileRequirementRule> requirements = new List<ReachTileRequirementRule>();
				// The goal tile must be the player's own tile with soldiers on it; path tiles only
				// need at least one layer.
				requirements.Add(new ReachTileRequirementRule(PlayerTileRequirement.NeedsSoldiers, PathTileRequirement.None));

				if (!CanPlayerReachAllTilesWithEnemySoldierOrBuilding(actPlayerIdx, 2, requirements))
				{
					ShowErrorPopup(Localizer.Localize("Label_FailPopupEnemyWalkersUnreachableText"));
				}
			}
		}
	}
	#endregion

	#region actions
	public override List<Action> CreateActionSequence()
	{
		List<Action> actions = null;
		// Each scripted turn builds its own snapshot; AddAIActionForCurrentPlayerIfValid lowers
		// the snapshot's counts on moves, so later checks in the same turn see those reductions.
		switch (AITurn++)
		{
		case 0:
			actions = new List<Action>();
			var firstTurnSoldiers = AI.CreateNumSoldierInfoPerTileContainer();
			// Build actions ignore Number for validation, so passing 0 is accepted here.
			AIActionHelper.AddAIActionForCurrentPlayerIfValid(actions, firstTurnSoldiers, ActionTypes.BuildHarvester, 0, 41, -1);
			// The ContainsKey check stops the indexer from throwing KeyNotFoundException when the
			// tile is missing from the snapshot.
			if (firstTurnSoldiers.ContainsKey(41))
			{
				// This moves every active soldier; if the count is 0, validation rejects the move
				// because Number must be nonzero.
				AIActionHelper.AddAIActionForCurrentPlayerIfValid(actions, firstTurnSoldiers, ActionTypes.MoveSoldiers, firstTurnSoldiers[41].NumActiveSoldiers, 41, 61);
			}
			if (firstTurnSoldiers.ContainsKey(51))
			{
				AIActionHelper.AddAIActionForCurrentPlayerIfValid(actions, firstTurnSoldiers, ActionTypes.MoveSoldiers, firstTurnSoldiers[51].NumActiveSoldiers, 51, 71);
			}
			break;
		case 1:
			actions = new List<Action>();
			var secondTurnSoldiers = AI.CreateNumSoldierInfoPerTileContainer();
			AIActionHelper.AddAIActionForCurrentPlayerIfValid(actions, secondTurnSoldiers, ActionTypes.BuildHarvester, 0, 101, -1);
			if (secondTurnSoldiers.ContainsKey(101))
			{
				AIActionHelper.AddAIActionForCurrentPlayerIfValid(actions, secondTurnSoldiers, ActionTypes.MoveSoldiers, secondTurnSoldiers[101].NumActiveSoldiers, 101, 81);
			}
			if (secondTurnSoldiers.ContainsKey(91))
			{
				AIActionHelper.AddAIActionForCurrentPlayerIfValid(actions, secondTurnSoldiers, ActionTypes.MoveSoldiers, secondTurnSoldiers[91].NumActiveSoldiers, 91, 71);
			}
			break;
		default:
			// Uses player id 2 and its own flags, not the AIFlags field.
			actions = AI.CreateAIMoves(2, CreateAIMoveFlags.MoveRandomNumSoldiersWithinTerritory | CreateAIMoveFlags.EvacuateFromCriticalTilesInHarvesterRange);
			break;
		}
		// Every branch ends with EndTurn; without it the AI would not execute the sequence.
		actions.Add(Action.CreateActionEndTurn());
		return actions;
	}
	#endregion

	protected override void HandleOnPlayerWon(Action lastAction, int playerIdx)
	{
		base.HandleOnPlayerWon(lastAction, playerIdx);
		if (playerIdx == SystemPlayer.PlayerId)
		{
			WonTutorial();
		}
		else
		{
			// The OK button on this popup reloads the tutorial through OnErrorPopupOk.
			ShowErrorPopup(Localizer.Localize("Label_LostTheMatch"));
		}
	}

	/// <summary>
	/// Runs through Manager.StartCoroutine because this class is not a MonoBehaviour.
	/// </summary>
	private System.Collections.IEnumerator NextTask()
	{
		yield return new WaitForSeconds(3f);

		TutorialScreen.LoadTutorial(TutorialIDs.BuildArmory);
	}

	#region TutorialWindow interaction
	protected override void Reload()
	{
		TutorialScreen.LoadTutorial(TutorialIDs.SelfDestruct);
	}
	protected override void WonTutorial()
	{
		base.WonTutorial();

		Titles.SetTutorialState(TutorialIDs.SelfDestruct);

		Manager.StartCoroutine(NextTask());
	}

	protected override void ShowInfo(bool start)
	{
		base.ShowInfo(start);

		// Resetting to None makes the repeat-info button replay the popups from the first one.
		CurrentPopup = PopupSequence.None;
		ShowNextInfo();
	}

	private void ShowNextInfo()
	{
		CurrentPopup = (PopupSequence)(((int)CurrentPopup) + 1);
		// TacticalSacrifice is 1, so the panel shows "13/20" and the picture is the eTutorialPics
		// value 12.
		ShowInfoWindow(CurrentPopup.ToString(), 12 + (int)CurrentPopup, (eTutorialPics)((12 + (int)CurrentPopup) - 1));
	}

	protected override void OnInfoWindowOnOk()
	{
		base.OnInfoWindowOnOk();

		// This is true only when ShowInfo was called with true at start, so the repeat-info button
		// doesn't rebuild the task text.
		if (StartAfterInfoPopups)
		{
			Manager.tutModule.setUpperHeadline(Localizer.Localize("Label_Task"));
			Manager.tutModule.setUpperDesc(Localizer.Localize("Label_TaskActionSelfDestructText"));

			Manager.tutModule.setLowerHeadline(Localizer.Localize("Label_TaskActionSelfDestructHowToTitle"));
			// Each newline-separated line of the localized steps becomes its own how-to row.
			string[] lines = Localizer.Localize("Label_TaskActionSelfDestructHowToSteps").Split('\n');
			foreach (string line in lines)
			{
				Manager.tutModule.addHowTo(line);
			}
		}
	}
	#endregion
}
