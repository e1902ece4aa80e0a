/*
 * Runs the introduction in two phases held in State. In CheckTiles the player sees two popups and
 * then must select seven different tiles they own while the end-turn button is disabled. The
 * seventh tile triggers TaskCompleted, which hides the action module and, three seconds later,
 * switches to ClickOnEndTurn and shows three more popups. After those, only the end-turn menu is
 * usable, and the player's EndTurn is intercepted to win and to load the move-walker tutorial
 * after three seconds. ShowInfo and OnInfoWindowOnOk both branch on State to decide where each
 * popup run starts and stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IntroductionTutorialDetector : TutorialDetectorBase
{
	private enum TutorialStates
	{
		CheckTiles,
		ClickOnEndTurn
	}

	private enum PopupSequence
	{
		None,
		WelcomeToGreedCorp,
		HigherGrounds,
		WalkInThePark,
		TheUltimateGoal,
		HighPacedTurnBased
	}

	private IntroductionTutorialDetector.PopupSequence CurrentPopup;
	private IntroductionTutorialDetector.TutorialStates State;
	/// <summary>
	/// Distinct tile indices selected during CheckTiles; the list is cleared on reaching seven.
	/// </summary>
	private List<int> CheckedTileIds = new List<int>();

	public override void NotifyTutorialStart()
	{
		base.NotifyTutorialStart();
		Map.UseableActionMenus = UseableActionMenuItems.None;
	}

	protected override void HandleStartCameraAnimEnded(CameraAnimControl sender)
	{
		base.HandleStartCameraAnimEnded(sender);
		this.ShowInfo(true);
	}

	public override void NotifyTileSelected(Tile tile)
	{
		base.NotifyTileSelected(tile);
		TileState tileState = WorldState.GetTileState(tile.TileIndex);
        // Repeat selections, tiles not owned by the system player and selections in other states
        // do not count.
        if (State == TutorialStates.CheckTiles && !CheckedTileIds.Contains(tile.TileIndex) && tileState.NumPlayerIndex == SystemPlayer.PlayerId)
		{
			this.CheckedTileIds.Add(tile.TileIndex);
			Manager.tutModule.setProgessAndPlayAnim(string.Format("Tile checked: {0}/7", this.CheckedTileIds.Count));
			// Equality is enough here because each index is added at most once, so the count rises
			// by one at a time.
			if (this.CheckedTileIds.Count == 7)
			{
				this.CheckedTileIds.Clear();
				this.TaskCompleted();
			}
		}
	}

	protected override bool HandleNativeWrapperOnBeforeActionExecuted(Action action, int playerIdx)
	{
		// The base's return value is discarded; this override returns its own result.
		base.HandleNativeWrapperOnBeforeActionExecuted(action, playerIdx);
        if (State == TutorialStates.ClickOnEndTurn && action.ActionType == ActionTypes.EndTurn)
		{
			this.WonTutorial();
			// The intercepted EndTurn returns false, and every other action returns true.
			return false;
		}
		return true;
	}

	protected override void TaskCompleted()
	{
		base.TaskCompleted();
		ActionModule actionModule = (ActionModule)UnityEngine.Object.FindObjectOfType(typeof(ActionModule));
		// The module is hidden only if the scene contains one.
		if (actionModule != null)
		{
			actionModule.Hide();
		}
		Manager.StartCoroutine(this.EndTurnTask());
	}

	protected override void WonTutorial()
	{
		base.WonTutorial();
		Titles.SetTutorialState(TutorialIDs.Introduction);
		Manager.StartCoroutine(this.LoadNextTutorial());
	}

	private IEnumerator EndTurnTask()
	{
		yield return new WaitForSeconds(3f);
		// The next phase's popups start only after this three-second delay.
		this.State = TutorialStates.ClickOnEndTurn;
		this.ShowInfo(true);
	}

	private IEnumerator LoadNextTutorial()
	{
		yield return new WaitForSeconds(3f);
		TutorialScreen.LoadTutorial(TutorialIDs.MoveWalker);
	}

	private void SetupTask()
	{
		switch (this.State)
		{
		case IntroductionTutorialDetector.TutorialStates.CheckTiles:
			Manager.tutModule.setUpperHeadline(Localizer.Localize("Label_Task"));
			Manager.tutModule.setUpperDesc(Localizer.Localize("Label_TaskCheckTileHeightText"));
            ((EndTurn)UnityEngine.Object.FindObjectOfType(typeof(EndTurn))).setEndTurnButtonState(false);
			break;
		case IntroductionTutorialDetector.TutorialStates.ClickOnEndTurn:
			Manager.tutModule.setUpperHeadline(Localizer.Localize("Label_Task"));
			Manager.tutModule.setUpperDesc(Localizer.Localize("Label_TaskEndYourTurnText"));
			// From here only the end-turn menu is usable.
			Map.UseableActionMenus = UseableActionMenuItems.EndTurn;
            ((EndTurn)UnityEngine.Object.FindObjectOfType(typeof(EndTurn))).setEndTurnButtonState(true);
			// An empty string clears the tile counter from the panel.
			Manager.tutModule.setProgessAndPlayAnim(string.Empty);
			break;
		}
	}

	protected override void Reload()
	{
		TutorialScreen.LoadTutorial(TutorialIDs.Introduction);
	}

	protected override void ShowInfo(bool start)
	{
		base.ShowInfo(start);
		switch (this.State)
		{
		case IntroductionTutorialDetector.TutorialStates.CheckTiles:
			this.CurrentPopup = IntroductionTutorialDetector.PopupSequence.None;
			this.ShowNextInfo();
			break;
		case IntroductionTutorialDetector.TutorialStates.ClickOnEndTurn:
			// Starting at HigherGrounds makes ShowNextInfo open WalkInThePark, so this phase shows
			// popups 3 to 5.
			this.CurrentPopup = IntroductionTutorialDetector.PopupSequence.HigherGrounds;
			this.ShowNextInfo();
			break;
		}
	}

	private void ShowNextInfo()
	{
		this.CurrentPopup++;
        // The id equals CurrentPopup and the picture is one less: WelcomeToGreedCorp (1) gives id
        // 1 and picture 0.
        this.ShowInfoWindow(this.CurrentPopup.ToString(), (int) this.CurrentPopup, (eTutorialPics) (0 + (int) this.CurrentPopup - 1));
	}

	protected override void OnInfoWindowOnOk()
	{
		base.OnInfoWindowOnOk();
		switch (this.State)
		{
		case IntroductionTutorialDetector.TutorialStates.CheckTiles:
			// The CheckTiles run stops after HigherGrounds, the second popup.
			if (this.CurrentPopup != IntroductionTutorialDetector.PopupSequence.HigherGrounds)
			{
				this.ShowNextInfo();
			}
			else if (base.StartAfterInfoPopups)
			{
				this.SetupTask();
			}
			break;
		case IntroductionTutorialDetector.TutorialStates.ClickOnEndTurn:
			// The ClickOnEndTurn run stops after HighPacedTurnBased, the fifth popup.
			if (this.CurrentPopup != IntroductionTutorialDetector.PopupSequence.HighPacedTurnBased)
			{
				this.ShowNextInfo();
			}
			else if (base.StartAfterInfoPopups)
			{
				this.SetupTask();
			}
			break;
		}
	}
}
