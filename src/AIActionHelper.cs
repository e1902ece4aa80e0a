using System;
using System.Collections.Generic;

/// <summary>
/// Checks one planned AI action against the rules and turns it into an Action, keeping the soldier
/// snapshot up to date.
/// </summary>
public class AIActionHelper
{
	public AIActionHelper(ActionTypes type, int number, int sourceTileIdx, int targetTileIdx)
	{
		Type = type;
		Number = number;
		SourceTileIdx = sourceTileIdx;
		TargetTileIdx = targetTileIdx;
	}

	public ActionTypes Type { get; private set; }
	public int Number { get; private set; }
	public int SourceTileIdx { get; private set; }
	public int TargetTileIdx { get; private set; }

	private bool CanCurrentPlayerSelectTile(TileState tile, ActionTypes type)
	{
		var player = WorldState.GetPlayerState(WorldState.GetActivePlayerIndex());

		switch (type)
		{
		case ActionTypes.BuildBarrack: 
			// Build costs are 10 credits for a barrack, 25 for a cannon and 5 for a harvester;
			// having exactly the cost is enough.
			return tile.NumLayers > 0 && tile.NumTotalBarracks == 0 && !(player.NumCredits < 10);
		case ActionTypes.BuildCannon: 
			return tile.NumLayers > 0 && tile.NumTotalCannons == 0 && !(player.NumCredits < 25);
		case ActionTypes.BuildHarvester: 
			return tile.NumLayers > 0 && tile.NumTotalHarvesters == 0 && !(player.NumCredits < 5);
		// Only build actions are handled; any other type throws.
		default: throw new NotImplementedException(string.Format("CanCurrentPlayerSelectTile({0}, {1})", tile.Index, type));
		}
	}

	private int MaxAllowedNumShellsToBuild(PlayerState player, TileState tile)
	{
		int maxAllowedNum = 0;
		if (tile.NumPlayerIndex != player.Id || tile.NumLayers == 0 || tile.NumActiveCannons == 0)
		{
			return maxAllowedNum;
		}
		// At most 9 shells per tile at 25 credits each, e.g. 3 shells already there and 60 credits
		// allow min(6, 2) = 2.
		int numAlowedByTile = (9 - tile.NumTotalShells);
		int numAlowedByPlayer = (player.NumCredits / 25);
		int missionMax = 9;
		maxAllowedNum = Math.Min(missionMax, Math.Min(numAlowedByTile, numAlowedByPlayer));
		return maxAllowedNum;
	}
	
	private int MaxAllowedNumSoldiersToBuild(Dictionary<int, TileNumSoldierInfo> soldiers, PlayerState player, TileState tile)
	{
		int maxAllowedNum = 0;
		if (tile.NumPlayerIndex != player.Id || tile.NumLayers == 0 || tile.NumActiveBarracks == 0)
		{
			return maxAllowedNum;
		}
		// Tiles hold at most 16 soldiers, each costs 2 credits, and at most 8 can be built per
		// tile per turn. Reads the snapshot, so the tile must be a key in it.
		int numAlowedByTile = (16 - soldiers[tile.Index].NumTotalSoldiers);
		int numAlowedByPlayer = (player.NumCredits / 2);
		int missionLimit = (8 - tile.NumBuiltSoldiersInTurn);
		maxAllowedNum = Math.Min((Math.Min(numAlowedByTile, numAlowedByPlayer)), missionLimit);
		return maxAllowedNum;
	}
	
	public int MaxAllowedNumSoldiersToMove(Dictionary<int, TileNumSoldierInfo> soldiers, PlayerState player, TileState sourceTile, TileState targetTile)
	{
		int maxAllowedNum = 0;
		// Returns 0 if the player does not own the source, if source and target are the same tile,
		// or if the target has no layers.
		if (sourceTile.NumPlayerIndex != player.Id || sourceTile.Index == targetTile.Index || targetTile.NumLayers == 0)
		{
			return maxAllowedNum;
		}
		if (targetTile.NumPlayerIndex == 0)
		{
			maxAllowedNum = soldiers[sourceTile.Index].NumActiveSoldiers;
		}
		else if (targetTile.NumPlayerIndex == player.Id)
		{
			// player can occupy with alias a player can teleport more soldiers to his own tile the it may hold, so it has to be limited to the max soldier number allowed on tile
			maxAllowedNum = Math.Min(soldiers[sourceTile.Index].NumActiveSoldiers, 16 - soldiers[targetTile.Index].NumTotalSoldiers);
		}
		else if (targetTile.NumPlayerIndex != player.Id)
		{
			// player can occupy other player's tiles without any restrictions. If these tiles are completely filled with another soldiers heavy weapons or 
			// other effects might delete walkers when occupying.
			maxAllowedNum = soldiers[sourceTile.Index].NumActiveSoldiers;
		}
		return maxAllowedNum;
	}

	/// <summary>
	/// Used for AI instances. If this function returns <c>true</c> for this instance than <see cref="CreateAIActionForCurrentPlayer"/> 
	/// returns an valid instance of <see cref="Action"/>. Otherwise it won't.
	/// </summary>
	public bool IsValidAIActionForCurrentPlayer(Dictionary<int, TileNumSoldierInfo> soldiers)
	{
		bool result = false;
		var playerId = WorldState.GetActivePlayerIndex();
		var currentPlayer = WorldState.GetPlayerState(playerId);
		// Returns false for any human-controlled active player, so scripted actions are never
		// added on the player's turn.
		if (currentPlayer.DifficultyLevel == DifficultyLevel.Human)
		{
			// don't create actions for human players
			return result;
		}
		var sourceTile = WorldState.GetTileState(SourceTileIdx);
		switch (Type)
		{
		case ActionTypes.BuildBarrack:
		case ActionTypes.BuildCannon:
		case ActionTypes.BuildHarvester:
			result = CanCurrentPlayerSelectTile(sourceTile, Type);
			break;
		case ActionTypes.BuildShells:
			// Zero-count actions are always invalid, and the count must not go above what is
			// allowed.
			result = (Number != 0) && (!(MaxAllowedNumShellsToBuild(currentPlayer, sourceTile) < Number));
			break;
		case ActionTypes.BuildSoldiers:
			result = (Number != 0) && (!(MaxAllowedNumSoldiersToBuild(soldiers, currentPlayer, sourceTile) < Number));
			break;
		case ActionTypes.MoveSoldiers:
			var targetTile = WorldState.GetTileState(TargetTileIdx);
			result = (Number != 0) && (!(MaxAllowedNumSoldiersToMove(soldiers, currentPlayer, sourceTile, targetTile) < Number));
			break;
		case ActionTypes.UseShells:
			var tileToAttack = WorldState.GetTileState(TargetTileIdx);
			result = (Number != 0) && (sourceTile.NumLayers > 0) && (sourceTile.NumActiveCannons > 0) && (sourceTile.NumActiveShells >= Number) && (tileToAttack.NumLayers > 0);
			break;
		}
		return result;
	}

	/// <summary>
	/// Used for AI instances. Dictionary <paramref name="soldiers"/> must be a result of a 
	/// previous valid call of <see cref="ScriptedAI.CreateNumSoldierInfoPerTileContainer"/> and may be manipulated by this function call.
	/// </summary>
	public Action CreateAIActionForCurrentPlayer(Dictionary<int, TileNumSoldierInfo> soldiers)
	{
		// Only moves change the snapshot, taking soldiers from the source and adding them to the
		// target key, which must exist.
		if (Type == ActionTypes.MoveSoldiers)
		{
			var sourceInfo = soldiers[SourceTileIdx];
			sourceInfo.NumActiveSoldiers -= this.Number;
			sourceInfo.NumTotalSoldiers -= this.Number;
			soldiers[TargetTileIdx].NumTotalSoldiers += Number;
		}
		return new Action(Type, Number, SourceTileIdx, TargetTileIdx);
	}
	
	/// <summary>
	/// Adds the action only when it is valid, so a scripted step that cannot be done is silently
	/// dropped; the return value tells whether it was added.
	/// </summary>
	public static bool AddAIActionForCurrentPlayerIfValid(List<Action> actionSequence, Dictionary<int, TileNumSoldierInfo> soldiers, ActionTypes actionType, int number, int sourceIdx, int targetIdx)
	{
		var actionHelper = new AIActionHelper(actionType, number, sourceIdx, targetIdx);
		bool isValid = actionHelper.IsValidAIActionForCurrentPlayer(soldiers);
		if (isValid)
		{
			actionSequence.Add(actionHelper.CreateAIActionForCurrentPlayer(soldiers));
		}
		return isValid;
	}
}
