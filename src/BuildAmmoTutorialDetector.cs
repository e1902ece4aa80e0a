/*
 * Scripts the tutorial stage where the player builds ammunition. When the start camera animation
 * ends, it limits the action menus and opens one info popup; once StartAfterInfoPopups is set, the
 * popup's OK fills the task panel. On each AI turn, CreateActionSequence picks moves by a turn
 * counter and always ends with an end-turn action. If the system player wins, the stage is
 * recorded and the carrier tutorial loads three seconds later; any other winner gets a lost-match
 * popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildAmmoTutorialDetector : TutorialDetectorBase 
{
	private enum PopupSequence
	{
		None,
		BuildAmmo
	}

	/// <summary>
	/// Counts up from None through the enum; ShowNextInfo turns its value into the popup key and
	/// the window and picture numbers.
	/// </summary>
	private PopupSequence CurrentPopup;
	
	#region Server Events
	
	protected override void HandleStartCameraAnimEnded(CameraAnimControl sender)
	{
		Map.UseableActionMenus = UseableActionMenuItems.BuildBarrack | UseableActionMenuItems.BuildCannon | UseableActionMenuItems.BuildHarvester | UseableActionMenuItems.BuildShells | UseableActionMenuItems.BuildSoldiers | UseableActionMenuItems.PowerHarvest | UseableActionMenuItems.MoveSoldiers | UseableActionMenuItems.UseShells | UseableActionMenuItems.EndTurn;
		base.HandleStartCameraAnimEnded(sender);
		
		ShowInfo(true);
	}

	#endregion
	
	/// <summary>
	/// Counts this detector's AI turns; CreateActionSequence reads it and then increments it, so
	/// the first call takes case 0.
	/// </summary>
	int AITurn = 0;

	/// <summary>
	/// Picks a random target among the system player's tiles in cannon range of tile 95. A tile is
	/// kept when it has at least as many soldiers as the current maximum, and it then becomes the
	/// new maximum; otherwise it is kept only when it has one layer. Example: after a tile with 3
	/// soldiers becomes the maximum, a later tile with 1 soldier is kept only if it has one layer,
	/// while a tile with 5 is kept and becomes the maximum. Earlier picks stay in the list.
	/// </summary>
	private int ChooseCannonTargetTileIdx()
	{
		List<TileState> targetTiles = new List<TileState>();
		TileState maxTile = new TileState();
		
		ResultSet tilesInCannonRange = WorldStateQuery.GetTilesInCannonRange (95);
		foreach (int index in tilesInCannonRange.Results)
		{
			TileState tile = WorldState.GetTileState (index);
			if (tile.NumPlayerIndex == SystemPlayer.PlayerId)
			{
				if (tile.NumTotalSoldiers >= maxTile.NumTotalSoldiers)
					targetTiles.Add (maxTile = tile);
				else if (tile.NumLayers == 1)
					targetTiles.Add (tile);
			}
		}
		
		// With no player tile in range of tile 95 this gives -1, which no shell action accepts.
		return targetTiles.Count == 0 ? -1 : targetTiles[UnityEngine.Random.Range(0, targetTiles.Count)].Index;
	}

	public override List<Action> CreateActionSequence() {
		List<Action> actions = new List<Action>();
		
		// Turn 0 builds a harvester and gathers soldiers on tile 95, turn 1 makes random moves
		// with evacuation, turn 2 builds a cannon on 95, turn 4 builds shells and turn 5 fires
		// them; turn 3 and every turn from 6 on use the default.
		switch(AITurn++) {
			case 0:
				Dictionary<int, TileNumSoldierInfo> infos = AI.CreateNumSoldierInfoPerTileContainer();
					AIActionHelper.AddAIActionForCurrentPlayerIfValid(actions, infos, ActionTypes.BuildHarvester, 1, 97, 97);
					// These three moves are added directly rather than through AIActionHelper, so
					// they are queued as written.
					actions.Add(Action.CreateActionMoveSoldiers(2, 98, 95));
					actions.Add(Action.CreateActionMoveSoldiers(2, 97, 95));
					actions.Add(Action.CreateActionMoveSoldiers(2, 96, 95));
					break;
			
			case 1:
				actions.AddRange(AI.CreateAIMoves(2, CreateAIMoveFlags.MoveRandomNumSoldiersWithinTerritory | CreateAIMoveFlags.EvacuateFromCriticalTilesInHarvesterRange));
				break;
			
			case 2:
				AIActionHelper.AddAIActionForCurrentPlayerIfValid (actions, AI.CreateNumSoldierInfoPerTileContainer (), ActionTypes.BuildCannon, 1, 95, 95);
				break;
			
			case 4:
				AIActionHelper.AddAIActionForCurrentPlayerIfValid (actions, AI.CreateNumSoldierInfoPerTileContainer (), ActionTypes.BuildShells, 1, 95, 95);
				break;
				
			case 5:
				int idx = ChooseCannonTargetTileIdx();
				AIActionHelper.AddAIActionForCurrentPlayerIfValid (actions, AI.CreateNumSoldierInfoPerTileContainer (), ActionTypes.UseShells, 1, 95, idx);
				break;
			
			default:
				actions.AddRange(AI.CreateAIMoves(2, CreateAIMoveFlags.MoveRandomNumSoldiersWithinTerritory));
				break;
		}
		
		actions.Add(Action.CreateActionEndTurn());
		
		return actions;
	}
	
	protected override void HandleOnPlayerWon(Action lastAction, int playerIdx)
	{
		base.HandleOnPlayerWon(lastAction, playerIdx);
		
		if(playerIdx == SystemPlayer.PlayerId)
			WonTutorial();
		else
			ShowErrorPopup(Localizer.Localize("Label_LostTheMatch"));
		
	}

	private System.Collections.IEnumerator NextTask()
	{
		yield return new WaitForSeconds(3);
		TutorialScreen.LoadTutorial(TutorialIDs.BuildCarrier);
	}

	
	protected override void Reload()
	{
		TutorialScreen.LoadTutorial(TutorialIDs.BuildAmmo);
	}
	
	protected override void WonTutorial()
	{
		base.WonTutorial ();
		
		Titles.SetTutorialState(TutorialIDs.BuildAmmo);
		Manager.StartCoroutine(NextTask ());
	}
	
	protected override void ShowInfo(bool start)
	{
		base.ShowInfo(start);
		
		this.CurrentPopup = PopupSequence.None;
		this.ShowNextInfo ();
	}


	/// <summary>
	/// CurrentPopup is advanced before it is used, so from None the first call shows BuildAmmo with
	/// window number 17 + 1 = 18 and picture value 17.
	/// </summary>
	private void ShowNextInfo(){
		CurrentPopup ++;		
		this.ShowInfoWindow(CurrentPopup.ToString(), 17 + (int) this.CurrentPopup, (eTutorialPics) (17 + (int) this.CurrentPopup - 1));
	}

	protected override void OnInfoWindowOnOk ()
	{
		base.OnInfoWindowOnOk ();
		if (StartAfterInfoPopups) {
		Manager.tutModule.setUpperHeadline(Localizer.Localize("Label_Task"));
		Manager.tutModule.setUpperDesc(Localizer.Localize("Label_TaskBuildAmmoText"));
		Manager.tutModule.setLowerHeadline(Localizer.Localize("Label_TaskBuildAmmoHowToTitle"));
		// Each newline-separated line of the localized steps becomes one how-to entry; text with
		// no newline becomes a single entry.
		string[] lowerDescs = Localizer.Localize("Label_TaskBuildAmmoHowToSteps").Split(new char[]{'\n'});
		foreach(string lowerDesc in lowerDescs)
			Manager.tutModule.addHowTo(lowerDesc);
		}
	}
}
