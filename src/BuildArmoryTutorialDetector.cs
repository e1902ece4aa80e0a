/*
 * Scripts the tutorial stage where the player must build four armories, counted as barracks on
 * tiles that ScriptedAI does not expect to collapse by auto-harvest. After each executed action, a
 * qualifying barrack built by the system player advances the progress text. On soldier moves or
 * end turns, the code checks whether four armories are still possible and shows a failure popup
 * when they are not. The AI follows a fixed script for its first three turns and makes random
 * moves afterwards. Winning records the stage and loads the walker tutorial after three seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildArmoryTutorialDetector : TutorialDetectorBase
{
	private enum PopupSequence
	{
		None,
		MoreIsMore
	}

	private PopupSequence CurrentPopup;
	
	/// <summary>
	/// Number of qualifying barracks built so far; it is shown as [count] of 4 and compared with 4
	/// to win.
	/// </summary>
	private int ArmoryBuilt = 0;
	
	int AITurn = 0;
	
	#region Server Events
	
	protected override void HandleStartCameraAnimEnded(CameraAnimControl sender)
	{
		Map.UseableActionMenus = UseableActionMenuItems.BuildBarrack |  UseableActionMenuItems.BuildHarvester | UseableActionMenuItems.PowerHarvest | UseableActionMenuItems.MoveSoldiers | UseableActionMenuItems.EndTurn;
		base.HandleStartCameraAnimEnded(sender);
		
		ShowInfo(true);
	}

	public override List<Action> CreateActionSequence() {
		List<Action> actions = null;
		// Turn 0 moves all active soldiers from 104 to 95, turn 1 moves them on to 85 and builds a
		// harvester there, and turn 2 moves them back to 104 and builds a barrack on 114; later
		// turns make random moves. Every branch assigns actions, which the end-turn append below
		// relies on.
		switch(AITurn++) {
			case 0:
				actions = new List<Action>();
				
				Dictionary<int, TileNumSoldierInfo> infos = AI.CreateNumSoldierInfoPerTileContainer();
					// The indexer needs key 104 in the container; a missing key throws
					// KeyNotFoundException.
					AIActionHelper.AddAIActionForCurrentPlayerIfValid(actions, infos, ActionTypes.MoveSoldiers, infos[104].NumActiveSoldiers, 104, 95);
					break;
			
			case 1:
				actions = new List<Action>();
				
				Dictionary<int, TileNumSoldierInfo> moveSoldierInfos = AI.CreateNumSoldierInfoPerTileContainer();
				
				AIActionHelper moveSoldiersAIInfo = new AIActionHelper(ActionTypes.MoveSoldiers, moveSoldierInfos[95].NumActiveSoldiers, 95, 85);
				// The harvester build is queued only together with a move the helper accepts, so
				// either both actions are sent or neither is.
				if (moveSoldiersAIInfo.IsValidAIActionForCurrentPlayer (moveSoldierInfos)) {
					actions.Add (moveSoldiersAIInfo.CreateAIActionForCurrentPlayer (moveSoldierInfos));
					actions.Add (Action.CreateActionBuildHarvester (85));
				}
				break;
			
			case 2:
				actions = new List<Action>();
				
				Dictionary<int, TileNumSoldierInfo> infos2 = AI.CreateNumSoldierInfoPerTileContainer();
				
				AIActionHelper.AddAIActionForCurrentPlayerIfValid(actions, infos2, ActionTypes.MoveSoldiers, infos2[85].NumActiveSoldiers, 85, 104);
				AIActionHelper.AddAIActionForCurrentPlayerIfValid(actions, infos2, ActionTypes.BuildBarrack, 1, 114, -1);
				break;
			
			default:
				actions = AI.CreateAIMoves(2, CreateAIMoveFlags.MoveRandomNumSoldiersWithinTerritory | CreateAIMoveFlags.EvacuateFromCriticalTilesInHarvesterRange);
				break;
		}
		
		actions.Add(Action.CreateActionEndTurn());
		
		return actions;
	}

	protected override void HandleNativeWrapperOnAfterActionExecuted (Action action, int prevPlayerIdx, int actPlayerIdx, bool actionResult)
	{
		base.HandleNativeWrapperOnAfterActionExecuted (action, prevPlayerIdx, actPlayerIdx, actionResult);
		switch (action.ActionType)
		{
			case ActionTypes.BuildBarrack:
				// A barrack built by another player, or on a tile that will collapse by
				// auto-harvest, is not counted and does not advance progress.
				if (
					actPlayerIdx != SystemPlayer.PlayerId 
					|| ScriptedAI.IsTileGonnaCollapseByAutoHarvest(WorldState.GetTileState (action.SourceTileIndex)))
					return;
				
				// The prefix increment updates the counter before it is printed, so the first
				// counted barrack shows 1 of 4.
				Manager.tutModule.setProgessAndPlayAnim (Localizer.Localize ("Label_NumArmoriesBuiltOutsideHarvesterRange").Replace ("[count]", (++ArmoryBuilt).ToString()).Replace ("[max]", "4"));
				if (ArmoryBuilt >= 4)
					WonTutorial();
				
				break;
			
			case ActionTypes.MoveSoldiers:
			// The check runs after any player's move or end turn, since either can leave too few
			// tiles to reach.
			case ActionTypes.EndTurn:
				if (CanBuiltNumArmoriesRequired())
					return;

				ShowErrorPopup(Localizer.Localize("Label_UnableToCaptureEnoughTiles"));
				break;
		}
	}

	#endregion
	
	#region Server response events
	
	protected override void HandleOnPlayerWon(Action lastAction, int playerIdx)
	{
		base.HandleOnPlayerWon(lastAction, playerIdx);
		
		if(playerIdx == SystemPlayer.PlayerId)
			WonTutorial();
		else
			ShowErrorPopup(Localizer.Localize("Label_LostTheMatch"));
	}

	#endregion
	
	#region Behaviour

	private System.Collections.IEnumerator NextTask()
	{
		yield return new WaitForSeconds(3);
		TutorialScreen.LoadTutorial(TutorialIDs.BuildWalker);
	}

	protected override void Reload()
	{
		TutorialScreen.LoadTutorial(TutorialIDs.BuildArmory);
	}
	
	protected override void WonTutorial()
	{
		base.WonTutorial();
		
		Titles.SetTutorialState(TutorialIDs.BuildArmory);
		Manager.StartCoroutine(NextTask());
	}
	
	protected override void ShowInfo(bool start)
	{
		base.ShowInfo(start);
		this.CurrentPopup = PopupSequence.None;
		this.ShowNextInfo ();
	}
	
	private void ShowNextInfo(){
		CurrentPopup ++;
		
		// From None the first call shows MoreIsMore with window number 13 + 1 = 14 and picture
		// value 13.
		this.ShowInfoWindow(CurrentPopup.ToString(), 13 + (int) this.CurrentPopup, (eTutorialPics) (13+ (int) this.CurrentPopup - 1));
	}

	protected override void OnInfoWindowOnOk ()
	{
		base.OnInfoWindowOnOk ();
		if (StartAfterInfoPopups) {
			Manager.tutModule.setUpperHeadline(Localizer.Localize("Label_Task"));
			Manager.tutModule.setUpperDesc(Localizer.Localize("Label_TaskActionBuildArmoryText"));
			Manager.tutModule.setLowerHeadline(Localizer.Localize("Label_TaskActionBuildArmoryHowToTitle"));
			string[] lowerDescs = Localizer.Localize("Label_TaskActionBuildArmoryHowToSteps").Split(new char[]{'\n'});
			foreach(string lowerDesc in lowerDescs)
				Manager.tutModule.addHowTo(lowerDesc);
			// Shows the current count so the panel opens at the right progress, for example 0 of 4
			// on a fresh stage.
			Manager.tutModule.setProgessAndPlayAnim (Localizer.Localize ("Label_NumArmoriesBuiltOutsideHarvesterRange").Replace ("[count]", ArmoryBuilt.ToString()).Replace ("[max]", "4"));
		}
	}

	private bool CanBuiltNumArmoriesRequired()
	{
		bool enoughArmories = false;
		int myLockedArmoryLand = 0;
		int myLandWithoutArmory = 0;
		bool hasSoldiers = false;

		// Scans tile indexes 0 to 120 and counts the system player's tiles that have layers. The
		// owned total grows by one per tile, so the loop stops when it reaches 4, and four owned
		// tiles are enough to return true.
		for (int idx = 0; idx < 121 && !enoughArmories; idx++)
		{
			TileState tile = WorldState.GetTileState (idx);
			if (tile.NumLayers == 0 || tile.NumPlayerIndex != SystemPlayer.PlayerId)
				continue;
			
			if (tile.NumTotalBarracks > 0)
				myLockedArmoryLand++;
			else
				myLandWithoutArmory++;
			
			if (tile.NumTotalSoldiers > 0)
				hasSoldiers = true;
			
			enoughArmories = myLockedArmoryLand + myLandWithoutArmory == 4;
		}
		
		// With fewer than four owned tiles, reachable tiles are added to the tiles that already
		// hold a barrack. Example: one owned tile with a barrack, one without, and 3 reachable
		// tiles give 3 + 1 = 4, which returns true. If no owned tile has soldiers, the result
		// stays false.
		if (!enoughArmories && hasSoldiers)
			enoughArmories = GetNumTilesReachableToBuildArmory(SystemPlayer.PlayerId) + myLockedArmoryLand >= 4;
		
		return enoughArmories;
	}
	
	private int GetNumTilesReachableToBuildArmory(int playerId)
	{
		int reachable = 0;
		for (int idx = 0; idx < 121; idx ++)
		{
			TileState tile = WorldState.GetTileState (idx);
			if (tile.NumLayers <= 0)
				continue;

            // A tile qualifies when its owner index is 0 or another player, or when it belongs to
            // the system player and has no barrack, and CanPlayerReachTile lets playerId reach it
            // with enough soldiers. Ownership is tested against SystemPlayer.PlayerId, while
            // reachability uses the parameter.
            if((tile.NumPlayerIndex == 0 || tile.NumPlayerIndex != SystemPlayer.PlayerId || (tile.NumPlayerIndex == SystemPlayer.PlayerId && tile.NumTotalBarracks == 0))
               && CanPlayerReachTile(tile.Index, playerId, PlayerTileRequirement.NeedEnoughSoldiers, PathTileRequirement.None))
				reachable++;
		}
		
		return reachable;
	}

    #endregion
}
