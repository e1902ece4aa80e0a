/*
 * Scripts the tutorial stage where the player must build a cannon that can reach the enemy tile
 * 95. After each action, a successful cannon build by the system player on a tile in cannon range
 * of 95 wins the stage, records it and loads the ammunition tutorial three seconds later. On its
 * turns, the AI fires shells from tile 95 at a tile in range whenever that tile holds shells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildCannonTutorialDetector : TutorialDetectorBase 
{
	private enum PopupSequence
	{
		None,
		BuildCannon
	}

	private PopupSequence CurrentPopup;
	private const int EnemyTileIdx = 95;

	/// <summary>
	/// Returns the tiles in cannon range of the source that still have layers and whose player
	/// index is below 2; all other tiles are dropped.
	/// </summary>
	private List<TileState> GetTilesInCannonRange(int sourceTileIdx)
	{
		List<TileState>  tiles = new List<TileState>();
		ResultSet results = WorldStateQuery.GetTilesInCannonRange (sourceTileIdx);
		foreach (int idx in results.Results) {
			TileState tile = WorldState.GetTileState (idx);
			if (tile.NumLayers > 0 && tile.NumPlayerIndex < 2)
				tiles.Add (tile);
		}
		
		return tiles;
	}
	#region Server Events
	
	protected override void HandleStartCameraAnimEnded(CameraAnimControl sender)
	{
		Map.UseableActionMenus = UseableActionMenuItems.BuildBarrack | UseableActionMenuItems.BuildCannon | UseableActionMenuItems.BuildHarvester | UseableActionMenuItems.BuildSoldiers | UseableActionMenuItems.PowerHarvest | UseableActionMenuItems.MoveSoldiers | UseableActionMenuItems.UseShells| UseableActionMenuItems.EndTurn;
		base.HandleStartCameraAnimEnded(sender);
		
		ShowInfo(true);
	}

	public override List<Action> CreateActionSequence() {
		List<Action> actions = new List<Action>();
		TileState enemyTile = WorldState.GetTileState (EnemyTileIdx);
		// Without shells on tile 95 the AI only ends its turn.
		if (enemyTile.NumTotalShells > 0)
		{
			List<TileState> tilesInRange = GetTilesInCannonRange (EnemyTileIdx);
			// With no target tile in range, the failure popup is shown and the turn ends without
			// firing.
			if (tilesInRange.Count == 0)
			{
				ShowErrorPopup (Localizer.Localize ("Label_FailPopupCannotBuildCannonInRangeOfEnemyTileText"));
				actions.Add(Action.CreateActionEndTurn());
				return actions;
			}
			
			// Prefers the first in-range tile owned by the system player and picks a random
			// in-range tile only when there is none. FindIndex returns a position in tilesInRange,
			// not a tile index.
			int rndTileIdx = tilesInRange.FindIndex (delegate(TileState tile) {
				return tile.NumPlayerIndex == SystemPlayer.PlayerId; 
			});
			
			if (rndTileIdx == -1)
				rndTileIdx = UnityEngine.Random.Range (0, tilesInRange.Count);
			
			AIActionHelper.AddAIActionForCurrentPlayerIfValid (actions, AI.CreateNumSoldierInfoPerTileContainer (), ActionTypes.UseShells, 1, EnemyTileIdx, tilesInRange[rndTileIdx].Index);
		}
		actions.Add(Action.CreateActionEndTurn());
		
		return actions;
	}

	protected override void HandleNativeWrapperOnAfterActionExecuted (Action action, int prevPlayerIdx, int actPlayerIdx, bool actionResult)
	{
		base.HandleNativeWrapperOnAfterActionExecuted (action, prevPlayerIdx, actPlayerIdx, actionResult);
		// Only successful cannon builds by the system player count, and only when the built tile
		// is in the range list of tile 95.
		if (actionResult && action.ActionType == ActionTypes.BuildCannon && actPlayerIdx == SystemPlayer.PlayerId) {
			List<TileState>  tiles = GetTilesInCannonRange (EnemyTileIdx);
			if (tiles.FindIndex (delegate(TileState tile) {
				return tile.Index == action.SourceTileIndex;
			}) != -1) {
				WonTutorial ();
			}
		}
	}

	#endregion
	
	private System.Collections.IEnumerator NextTask()
	{
		yield return new WaitForSeconds(3);
		TutorialScreen.LoadTutorial(TutorialIDs.BuildAmmo);
	}
	
	protected override void Reload()
	{
		TutorialScreen.LoadTutorial(TutorialIDs.BuildCannon);
	}
	
	protected override void WonTutorial()
	{
		base.WonTutorial ();
		
		Titles.SetTutorialState(TutorialIDs.BuildCannon);
		Manager.StartCoroutine(NextTask ());
	}
	
	protected override void ShowInfo(bool start)
	{
		base.ShowInfo(start);
		
		this.CurrentPopup = PopupSequence.None;
		this.ShowNextInfo ();
	}


	private void ShowNextInfo(){
		CurrentPopup ++;		
		// From None the first call shows BuildCannon with window number 16 + 1 = 17 and picture
		// value 16.
		this.ShowInfoWindow(CurrentPopup.ToString(), 16 + (int) this.CurrentPopup, (eTutorialPics) (16 + (int) this.CurrentPopup - 1));
	}	

	protected override void OnInfoWindowOnOk ()
	{
		base.OnInfoWindowOnOk ();
		if (StartAfterInfoPopups) {
		Manager.tutModule.setUpperHeadline(Localizer.Localize("Label_Task"));
		Manager.tutModule.setUpperDesc(Localizer.Localize("Label_TaskBuildCannonText"));
		Manager.tutModule.setLowerHeadline(Localizer.Localize("Label_TaskBuildCannonHowToTitle"));
		string[] lowerDescs = Localizer.Localize("Label_TaskBuildCannonHowToSteps").Split(new char[]{'\n'});
		foreach(string lowerDesc in lowerDescs)
			Manager.tutModule.addHowTo(lowerDesc);
		}
	}
}
