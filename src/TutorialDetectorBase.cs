using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Base for tutorial stages: hooks game events, shows warnings and error popups, and decides the
/// outcome of a stage.
/// </summary>
public abstract class TutorialDetectorBase
{
	public TutorialManager Manager;

	// private vars
	protected bool StartAfterInfoPopups;

	protected ScriptedAI AI = new ScriptedAI();
	protected CreateAIMoveFlags AIFlags = CreateAIMoveFlags.All;

	#region defaults
	public TutorialDetectorBase()
	{
		// Subscribes at construction; OnInited removes the handler again, so it fires at most
		// once.
		NativeWrapper.OnInited += OnInited;
	}
	/// <summary>
	/// In some cases this instance may "join" after the switch into tutorial mode. Unless you've written
	/// the tutorial on your own you should unregister all of your callbacks here and reset the Manager instance.
	/// </summary>
	protected virtual void OnInited()
	{
		NativeWrapper.OnInited -= OnInited;
	}

	/// <summary>
	/// Intent of this method is to return a sequence of actions that will be executed in given order.
	/// This method directly manipulates the native game. Views may not be updated so avoid 
	/// to update the views by yourself.
	/// 
	/// Please remember to add at least one action of type <see cref="ActionTypes.EndTurn"/> otherwise 
	/// the AI will not execute the sequece in game. Hence the turn can never be executed by the AI.
	/// 
	/// Keep in mind not to use "cheating" mechanisms, e.g. calling 
	/// WorldTopoQuery.GetQueryResult(QueryTypePerPlayer.ConnectedTilesNotOwnedBy, playerId) 
	/// directly may get you in troubles due to AI would be capable of suiciding. Apart from that you may 
	/// use this mechanism but once this game is done and this player (controlled by AI) would be real AI the 
	/// WorldTopoQuery will not work any more.
	/// </summary>
	public virtual List<Action> CreateActionSequence()
	{
		// Only ever called for the AI's turn; being called on the player's turn throws.
		int playerId = WorldState.GetActivePlayerIndex();
		if (SystemPlayer.PlayerId == playerId)
		{
			throw new ArgumentException(string.Format("CreateActionSequence called when Player is the current player. PlayerId: {0}, CurrentPlayerId: {1}", SystemPlayer.PlayerId, playerId));
		}
		var actions = AI.CreateAIMoves(playerId, AIFlags);
		actions.Add(Action.CreateActionEndTurn());
		return actions;
	}

	/// <summary>
	/// Notification that the tutorial (that this instance is about to control) has been loaded and active.
	/// </summary>
	public virtual void NotifyTutorialStart()
	{
		((CameraAnimControl)UnityEngine.Object.FindSceneObjectsOfType(typeof(CameraAnimControl))[0]).OnCameraAnimEnded += HandleStartCameraAnimEnded;

		NativeWrapper.OnBeforeActionExecuted += HandleNativeWrapperOnBeforeActionExecuted;
		NativeWrapper.OnAfterActionExecuted += HandleNativeWrapperOnAfterActionExecuted;
		NativeWrapper.OnPlayerWon += HandleOnPlayerWon;
		Map.OnTileHarvested += HandleMapOnTileHarvested;
		// Assigning rather than adding replaces any earlier OK handler on the panel.
		Manager.tutPanel.onOKTap = OnInfoWindowOnOk;
	}
	/// <summary>
	/// Notification that the tutorial has been quitted.
	/// </summary>
	public virtual void NotifyTutorialQuit()
	{
		CameraAnimControl.Instance.OnCameraAnimEnded -= HandleStartCameraAnimEnded;
		NativeWrapper.OnBeforeActionExecuted -= HandleNativeWrapperOnBeforeActionExecuted;
		NativeWrapper.OnAfterActionExecuted -= HandleNativeWrapperOnAfterActionExecuted;
		NativeWrapper.OnPlayerWon -= HandleOnPlayerWon;
		Map.OnTileHarvested -= HandleMapOnTileHarvested;
		// Clears the UI delegates so the panel no longer calls back into this instance; Manager is
		// null afterwards, so it must not be used after quitting.
		Manager.setResetMapDelegate(null);
		Manager.setRepeatInfoDelegate(null);
		Manager.tutPanel.onOKTap = null;
		Manager = null;
	}
	#endregion

	#region abstract
	/// <summary>
	/// Implementors are required to return the same tutorial screen.
	/// </summary>
	protected abstract void Reload();
	#endregion

	#region event handling
	/// <summary>
	/// Organize harvesting actions, e.g. notify player if harvested tiles will loose soldiers
	/// when harvested.
	/// </summary>
	protected virtual void HandleMapOnTileHarvested(int[] tileIdxs)
	{
		foreach (var tileIdx in tileIdxs)
		{
			var tileState = WorldState.GetTileState(tileIdx);
			// One warning per harvest is enough, so the loop stops at the first of the player's
			// own tiles that still has soldiers.
			if ((tileState.NumPlayerIndex == SystemPlayer.PlayerId) && (tileState.NumTotalSoldiers > 0))
			{
				ShowWarningPopup(WarningPopupTypes.LoseWalkerDueToHarvesting);
				return;
			}
		}
	}

	/// <summary>
	/// Notification that a tile has been selected. Distinguish between a tile click
	/// and a harvest action. You will not be notified on harvesting tiles! 
	/// The callbacks running before tiles are externally updated!
	/// </summary>
	public virtual void NotifyTileSelected(Tile tile)
	{

	}

	/// <summary>
	/// Hook to brieft player about uncommon actions
	/// </summary>
	protected virtual bool HandleNativeWrapperOnBeforeActionExecuted(Action action, int playerIdx)
	{
		switch (action.ActionType)
		{
		// enemy ai is moving soldiers
		case ActionTypes.MoveSoldiers:
			if (playerIdx != SystemPlayer.PlayerId)
			{
				var tileState = WorldState.GetTileState(action.TargetTileIndex);
				// Enemy moves into tiles the player does not own are not warned about.
				if (tileState.NumPlayerIndex != SystemPlayer.PlayerId)
				{
					// no action required
					return true;
				}
				// Warns when the incoming soldiers are at least as many as the defenders, e.g. 3
				// moving onto 3 triggers it.
				if (tileState.NumTotalSoldiers <= action.Number)
				{
					ShowWarningPopup(WarningPopupTypes.LoseTileToTheEnemy);
				}
			}
			break;
		// taxi-ing is only allowed to tiles with enough soldiers (>=8)
		case ActionTypes.UseTaxi:
			if (playerIdx == SystemPlayer.PlayerId)
			{
				var tileState = WorldState.GetTileState(action.TargetTileIndex);
				// A taxi move onto the player's own tile needs no warning.
				if (tileState.NumPlayerIndex == playerIdx)
				{
					// no action required if player moves own soldiers around
					return true;
				}
				if (tileState.NumTotalSoldiers > action.Number)
				{
					ShowWarningPopup(WarningPopupTypes.CarrierMoveWithInsufficientWalkers);
				}
			}
			break;
		}
		return true;
	}

	/// <summary>
	/// Hook to brieft player about uncommon actions
	/// </summary>
	protected virtual void HandleNativeWrapperOnAfterActionExecuted(Action action, int prevPlayerIdx, int actPlayerIdx, bool actionResult)
	{
		if (!actionResult)
		{
			// no action if it wasn't successful
			return;
		}
		switch (action.ActionType)
		{
		// enemies will kill your walkers by using cannons
		case ActionTypes.UseShells:
			if (actPlayerIdx != SystemPlayer.PlayerId)
			{
				var tileState = WorldState.GetTileState(action.TargetTileIndex);
				if (tileState.NumPlayerIndex == SystemPlayer.PlayerId && tileState.NumTotalSoldiers > 0)
				{
					ShowWarningPopup(WarningPopupTypes.LoseWalkersDueToEnemyCannon);
				}
			}
			break;
		// building something on collapsable tiles means immediate loss of armory/cannon
		case ActionTypes.BuildBarrack:
		case ActionTypes.BuildCannon:
			if (actPlayerIdx == SystemPlayer.PlayerId)
			{
				// Checks the source tile, since that is where the building gets placed.
				if (ScriptedAI.IsTileGonnaCollapseByAutoHarvest(WorldState.GetTileState(action.SourceTileIndex)))
				{
					ShowWarningPopup((action.ActionType == ActionTypes.BuildBarrack) ? WarningPopupTypes.BuildArmoryOnCollapsableTile : WarningPopupTypes.BuildCannonOnCollapsableTile);
				}
			}
			break;
		case ActionTypes.EndTurn:
			HandleOnEndTurn();
			break;
		}
	}
	
	protected virtual void HandleOnEndTurn()
	{
		
	}
	
	/// <summary>
	/// Hook to brieft player about uncommon actions
	/// </summary>
	protected virtual void HandleOnPlayerWon(Action lastAction, int playerIdx)
	{

	}
	
	/// <summary>
	/// Callback for start camera animation ended.
	/// </summary>
	protected virtual void HandleStartCameraAnimEnded(CameraAnimControl sender)
	{
		// Unsubscribes at once so later camera animations do not run the setup again.
		sender.OnCameraAnimEnded -= HandleStartCameraAnimEnded;

		Manager.setResetMapDelegate(OnReload);
		Manager.setRepeatInfoDelegate(OnInfo); 
	}
	#endregion

	#region ActionDisabler utilities
	/// <summary>
	/// Reload the tutorial by UI interaction
	/// </summary>
	private void OnReload()
	{
		SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
		Reload();
	}

	/// <summary>
	/// Show next info by UI interaction
	/// </summary>
	private void OnInfo()
	{
		ShowInfo(false);
	}

	/// <summary>
	/// Shows the info popups. <paramref name="start"/> tells whether the task is shown after the popups.
	/// </summary>
	protected virtual void ShowInfo(bool start)
	{
		// Remembered for OnInfoWindowOnOk, which fills the task panel only when this is true.
		StartAfterInfoPopups = start;
	}
	#endregion

	#region PopUpUtility
	/// <summary>
	/// Updates a warning popup by a given error specific type.
	/// You may override this function in order to show another error message or to trigger another error sound.
	/// </summary>
	protected virtual void ShowWarningPopup(WarningPopupTypes type)
	{
		// Types not listed in the switch leave this empty, and the popup is still shown with that
		// text.
		string localized = string.Empty;
		switch (type)
		{
		case WarningPopupTypes.LoseTileToTheEnemy:
			localized = "Label_WarningPopupLoseTileToTheEnemyText";
			break;
		case WarningPopupTypes.LoseWalkersDueToEnemyCannon:
			localized = "Label_WarningPopupLoseWalkersDueToEnemyCannonText";
			break;
		case WarningPopupTypes.LoseWalkerDueToHarvesting:
			localized = "Label_WarningPopupLoseWalkerDueToHarvestingText";
			break;
		case WarningPopupTypes.BuildArmoryOnCollapsableTile:
			localized = "Label_WarningPopupBuildArmoryOnCollapsableTileText";
			break;
		case WarningPopupTypes.BuildCannonOnCollapsableTile:
			localized = "Label_WarningPopupBuildCannonOnCollapsableTileText";
			break;
		case WarningPopupTypes.CarrierMoveWithInsufficientWalkers:
			localized = "Label_WarningPopupCarrierMoveWithInsufficientWalkersText";
			break;
		default:
			break;
		}

		// Warning popups only close; unlike error popups they do not reload the stage.
		Manager.ShowWeP(Localizer.Localize(localized), Localizer.Localize("Label_WarningPopupButtonText"), "!", new WErrorPopup.dOnOKTap(OnWarningPopupOk));
	}

	private void OnWarningPopupOk()
	{
		Manager.HideWeP();
		SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
	}

	/// <summary>
	/// Updates an error popup by a given localized text that you've to inject. It is mostly used
	/// in case of a failure that has to be acknowledged by player and tutorial may restart.
	/// You may override this function in order to show another error message or to trigger another error sound.
	/// </summary>
	protected virtual void ShowErrorPopup(string str)
	{
		SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
		Manager.ShowWeP(str, Localizer.Localize("Label_FailPopupButtonText"), "!!!", new WErrorPopup.dOnOKTap(OnErrorPopupOk));// WeP = w errorpopup
	}

	private void OnErrorPopupOk()
	{
		Manager.HideWeP();
		// Closing an error popup always reloads the current stage.
		OnReload();
	}
	#endregion

	#region debugging support
	/// <summary>
	/// May be used for debugging. Switches to the next tutorial. By default it session tutorial is considered as 'won'.
	/// </summary>
	public virtual void DebugNextTutorial()
	{
		WonTutorial();
	}
	#endregion
	
	#region reuseable
	/// <summary>
	/// Updates tutorial panel with a text in given format (see current implementations).
	/// </summary>
	protected void ShowInfoWindow(string str, int num, eTutorialPics pic)
	{
		// The title and text keys are built from the popup name, e.g. "Label_Popup{name}Title";
		// the counter is shown out of 20.
		Manager.showTutPanel(Localizer.Localize(string.Format("Label_Popup{0}Title", str)), string.Format("{0}/20", num), Localizer.Localize(string.Format("Label_Popup{0}Text", str)), pic);
	}

	/// <summary>
	/// Callback for pressing the 'Ok' button in a info window. 
	/// You should send a status update to player at least (default).
	/// </summary>
	protected virtual void OnInfoWindowOnOk()
	{
		SoundManager.Instance.PlayGUI(GeneralGUISounds.Menu_Select);
	}

	/// <summary>
	/// Plays the task completed animation and sound.
	/// </summary>
	protected virtual void TaskCompleted()
	{
		IngameSoundManager.Instance.PlayGUI(IngameGUISounds.Tutorial_Task_Complete);

		Manager.tutModule.playCompleted();
	}
	/// <summary>
	/// Updates the UI when the tutorial has been completed. You may override this function 
	/// or add some additional behaviour before going to the next screen. The default 
	/// implementation just updates tutorial user interface.
	/// </summary>
	protected virtual void WonTutorial()
	{
		IngameSoundManager.Instance.PlayGUI(IngameGUISounds.Tutorial_Task_Complete);

		Manager.tutModule.playCompleted();
	}

	/// <summary>
	/// Runs a recursive hypothetical BFS query in order to find out wether a player
	/// can reach a tile from one of his owned tiles without invasing any other player.
	/// Attackable enemy targets are still considered reachable. 
	/// </summary>
	/// <param name="tileIdxToReach">The tile idx (usually an enemy tile) to test.</param>
	/// <param name="playerId">The player id that intends to reach tileIdxToReach.</param>
	/// <param name="playerRequirement">
	/// Flag that indicates certain requirements that tile at tileIdxToReach has to have.
	/// If more than one property must be given use bit operator to define your filter, 
	/// e.g. PlayerTileRequirement.HasSoldiers | PlayerTileRequirement.<someOtherFlag>.
	/// </param>
	/// <param name="pathTileRequirement">
	/// Flags that incidcates certain requirements to find a path from an own tile to 
	/// tileIdxToReach. Use flags like NeedsSoldiers for searching someone who may attack and 
	/// occupy a tile for instance.
	/// </param>
	/// <returns>
	/// <c>true</c> in case any owned tile connects to given tile and player has a path to it,
	/// <c>false</c> otherwise.
	/// </returns>
	protected bool CanPlayerReachTile(int tileIdxToReach, int playerId)
	{
		return CanPlayerReachTile(
			tileIdxToReach,
			playerId,
			PlayerTileRequirement.None,
			PathTileRequirement.None
		);
	}
	
	/// <summary>
	/// Breadth-first search that starts from the target tile and goes outward until a tile is found
	/// that meets playerRequirement.
	/// </summary>
	protected bool CanPlayerReachTile(int tileIdxToReach, int playerId, PlayerTileRequirement playerRequirement, PathTileRequirement pathTileRequirement)
	{
		List<int> checkedTiles = new List<int>();
		Queue<int> hypotheticalQueryQueue = new Queue<int>();

		int steps = 0;
		int tileCount = 1;
		int tileCountNext = 0;

		bool done = false;
		// The target counts as visited from the start, so it is never enqueued a second time.
		checkedTiles.Add(tileIdxToReach);
		hypotheticalQueryQueue.Enqueue(tileIdxToReach);

		// Read once and used by NeedEnoughSoldiers to compare soldier counts against the target
		// tile.
		var targetTile = WorldState.GetTileState(tileIdxToReach);
		while ((hypotheticalQueryQueue.Count > 0) && !done)
		{
			int tileIdx = hypotheticalQueryQueue.Dequeue();
			var tile = WorldState.GetTileState(tileIdx);

			switch (playerRequirement)
			{
			case PlayerTileRequirement.None:
				// The target itself can satisfy this check when the player already owns it.
				done = (tile.NumLayers > 0 && tile.NumPlayerIndex == playerId);
				break;
			case PlayerTileRequirement.NeedsHarvesterForChainReaction:
				done = ScriptedAI.HasNeighbourTileThatWillCollapseByPlayerHarvester(playerId, tileIdx);
				break;
			case PlayerTileRequirement.NeedsSoldiers:
				done = (tile.NumLayers > 0 && tile.NumPlayerIndex == playerId && tile.NumTotalSoldiers > 0);
				break;
			case PlayerTileRequirement.NeedEnoughSoldiers:
				// Neutral and own targets need only one soldier; any other owner's target needs at
				// least as many soldiers as it holds, e.g. 5 against 5 passes and 4 against 5
				// fails.
				done = tile.NumLayers > 0 && tile.NumPlayerIndex == playerId && (targetTile.NumPlayerIndex == 0 && tile.NumTotalSoldiers > 0 || targetTile.NumPlayerIndex == playerId && tile.NumTotalSoldiers > 0 || (targetTile.NumPlayerIndex != playerId && !(tile.NumTotalSoldiers < targetTile.NumTotalSoldiers)));
				break;
			}

			// adding connected tiles
			if (!done)
			{
				var ownedTiles = WorldStateQuery.GetConnectedTiles(tileIdx);
				foreach (var otherTileIdx in ownedTiles.Results)
				{
					if (checkedTiles.Contains(otherTileIdx))
					{
						// no add tiles that have been there
						continue;
					}
					// add as checked
					checkedTiles.Add(otherTileIdx);
					var adjacentTile = WorldState.GetTileState(otherTileIdx);
					// Tiles without layers are marked visited but never crossed.
					if (adjacentTile.NumLayers == 0)
					{
						// or if tile is arbitrary 
						continue;
					}
					bool enqueue = true;
					switch (pathTileRequirement)
					{
					case PathTileRequirement.Critical:
						// Critical paths may only pass through tiles with exactly one layer; Owned
						// paths may only pass through tiles that have an owner.
						enqueue = (adjacentTile.NumLayers == 1);
						break;
					case PathTileRequirement.Owned:
						enqueue = (adjacentTile.NumPlayerIndex != 0);
						break;
					}
					if (enqueue)
					{
						hypotheticalQueryQueue.Enqueue(otherTileIdx);
						++tileCountNext;
					}
				}
			}

			// steps counts the BFS depth level by level; it has no effect on the result.
			if (--tileCount == 0)
			{
				++steps;
				tileCount = tileCountNext;
				tileCountNext = 0;
			}
		}
		return done;
	}
	
	public bool CanPlayerReachAllTilesWithEnemySoldierOrBuilding(int playerId, int enemyPlayerId, List<ReachTileRequirementRule> requirementRules)
	{
		// Asks the topology directly; the CreateActionSequence comment warns against using this
		// query for the AI itself.
		ResultSet results = WorldTopoQuery.GetQueryResult(QueryTypePerPlayer.TilesOwnedBy, enemyPlayerId);
		foreach (var tileOwned in results.Results)
		{
			// only tiles with soldier or building, empty tile's don't need to be reached
			var tile = WorldState.GetTileState(tileOwned);
			// Enemy tiles with no soldiers and no buildings do not need to be reached.
			if ((tile.NumTotalBarracks == 0) && (tile.NumTotalCannons == 0) && (tile.NumTotalHarvesters == 0) && (tile.NumTotalSoldiers == 0))
            {
                continue;
            }
			// for each rule
			foreach (var rule in requirementRules)
			{
				// must apply
				if (!CanPlayerReachTile(tileOwned, playerId, rule.PlayerTileRequirement, rule.PathTileRequirement))
				{
					// or do fail
					return false;
				}
			}
		}
		return true;
	}
	#endregion
}
