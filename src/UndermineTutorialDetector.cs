/*
 * Runs a tutorial where only harvester and move menus are enabled and the base AI moves soldiers
 * randomly within its territory. After each successful end turn, it checks that the player's
 * soldiers can still reach every enemy tile holding soldiers or buildings, and shows a failure
 * popup that reloads if they can't. Winning records the tutorial and loads SelfDestruct three
 * seconds later.
 */
using System.Collections.Generic;
using UnityEngine;

public class UndermineTutorialDetector : TutorialDetectorBase
{
	private enum PopupSequence
	{
		None,
		UndermineTheEnemy
	}

	private PopupSequence CurrentPopup;

	public UndermineTutorialDetector()
	{
	}

	#region setup
	protected override void HandleStartCameraAnimEnded(CameraAnimControl sender)
	{
		Map.UseableActionMenus = UseableActionMenuItems.BuildHarvester | UseableActionMenuItems.MoveSoldiers;
		// The base CreateActionSequence reads this field, since this class doesn't override that
		// method.
		AIFlags = CreateAIMoveFlags.MoveRandomNumSoldiersWithinTerritory;
		base.HandleStartCameraAnimEnded(sender);
		ShowInfo(true);
	}
	#endregion

	#region callbacks

	/// <summary>
	/// The base calls this after any successful EndTurn, whichever player ended, so the check runs
	/// on every turn change.
	/// </summary>
	protected override void HandleOnEndTurn()
	{
		base.HandleOnEndTurn();

		// required to win
		List<ReachTileRequirementRule> requirements = new List<ReachTileRequirementRule>(2);
		requirements.Add(new ReachTileRequirementRule(PlayerTileRequirement.NeedsSoldiers, PathTileRequirement.None));
		
		// The enemy is passed as player id 2.
		if (!CanPlayerReachAllTilesWithEnemySoldierOrBuilding(SystemPlayer.PlayerId, (2), requirements))
		{
			ShowErrorPopup(Localizer.Localize("Label_FailPopupEnemyWalkersUnreachableText"));

			return;
		}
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
			ShowErrorPopup(Localizer.Localize("Label_LostTheMatch"));
		}
	}

	private System.Collections.IEnumerator NextTask()
	{
		yield return new WaitForSeconds(3f);

		TutorialScreen.LoadTutorial(TutorialIDs.SelfDestruct);
	}

	#region TutorialWindow interaction
	protected override void Reload()
	{
		TutorialScreen.LoadTutorial(TutorialIDs.Undermine);
	}

	protected override void WonTutorial()
	{
		base.WonTutorial();

		Titles.SetTutorialState(TutorialIDs.Undermine);

		Manager.StartCoroutine(NextTask());
	}

	protected override void ShowInfo(bool start)
	{
		base.ShowInfo(start);

		CurrentPopup = PopupSequence.None;
		ShowNextInfo();
	}

	private void ShowNextInfo()
	{
		CurrentPopup = (PopupSequence)(((int)CurrentPopup) + 1);
		// UndermineTheEnemy is 1, so the panel shows "12/20" with the eTutorialPics value 11.
		ShowInfoWindow(CurrentPopup.ToString(), 11 + (int)CurrentPopup, (eTutorialPics)((11 + (int)CurrentPopup) - 1));
	}

	protected override void OnInfoWindowOnOk()
	{
		base.OnInfoWindowOnOk();

		// Filled only after a start-time ShowInfo(true), not when the popups are repeated.
		if (StartAfterInfoPopups)
		{
			Manager.tutModule.setUpperHeadline(Localizer.Localize("Label_Task"));
			Manager.tutModule.setUpperDesc(Localizer.Localize("Label_TaskActionUseHarvesters2Text"));

			Manager.tutModule.setLowerHeadline(Localizer.Localize("Label_TaskActionUseHarvestersHowToTitle"));
			string[] lines = Localizer.Localize("Label_TaskActionUseHarvestersHowToSteps").Split('\n');
			foreach (string line in lines)
			{
				Manager.tutModule.addHowTo(line);
			}
		}
	}
	#endregion
}
