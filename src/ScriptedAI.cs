/*
 * Plans AI soldier moves on a board of tile indices 0 to 120, reading tile state from WorldState
 * and adjacency from WorldStateQuery. CreateAIMoves builds a snapshot of soldier counts per tile
 * and picks the player's tiles with active soldiers. For each of those tiles it tries, in order,
 * an attack on a neighbour, a grab of a neutral neighbour and a random move to an own tile in
 * reach, and stops at the first that succeeds. A reach search, a cap of 16 soldiers per tile and
 * the harvester collapse checks feed those choices. The same snapshot dictionary is passed to
 * every helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ScriptedAI
{
        public ScriptedAI()
        {
        }

        /// <summary>
        /// Breadth-first search from the source that returns the tiles a soldier can reach, all
        /// tagged Soldier. Own tiles chain outward for up to 3 steps, while tiles of other owners
        /// count only when they are directly next to the source. Example, an own chain S-A-B-C with
        /// an enemy E next to A: A and B are queued, C is added at depth 2 without being expanded,
        /// and E is marked visited at depth 1 but never targeted. The source itself is never
        /// included.
        /// </summary>
        public Dictionary<int, TileRangeTargetType> CalculateTilesInMoveRange(int sourceTileIdx)
        {
            Dictionary<int, TileRangeTargetType> targets = new Dictionary<int, TileRangeTargetType>();
            // Only the keys matter. A tile is marked once its first sighting is handled, which
            // also keeps the Add calls on targets from hitting a duplicate key.
            Dictionary<int, TileRangeTargetType> visited = new Dictionary<int, TileRangeTargetType>();
            TileState source = WorldState.GetTileState(sourceTileIdx);
            int sourcePlayerId = source.NumPlayerIndex;

            int currentDepth = 0;
            // Level counters: numTilesLeftAtCurrentDepth starts at 1 for the source, and when it
            // reaches 0 the tiles queued meanwhile become the next level.
            int numTilesLeftAtCurrentDepth = 1;
            int numTilesAtNextDepth = 0;

            int range = 3;

            Queue<TileState> queue = new Queue<TileState>();
            visited.Add(sourceTileIdx, TileRangeTargetType.Soldier);
            queue.Enqueue(source);
            while (queue.Count != 0)
            {
                TileState v = queue.Dequeue();

                // Every queued tile other than the source is an own tile, so it becomes a target
                // when it is dequeued.
                if (currentDepth > 0)
                {
                    targets.Add(v.Index, TileRangeTargetType.Soldier);
                }

                ResultSet neighbours = WorldStateQuery.GetConnectedTiles(v.Index);
                for (int i = 0; i < neighbours.Results.Length; i++)
                {
                    int neighbourIdx = neighbours.Results[i];
                    if (visited.ContainsKey(neighbourIdx))
                        continue;

                    TileState nTile = WorldState.GetTileState(neighbourIdx);
                    // Tiles without layers are skipped without being marked visited, so they are
                    // rechecked from each neighbour and never become targets.
                    if (nTile.NumLayers == 0)
                        continue;

                    if (nTile.NumPlayerIndex == sourcePlayerId)
                    {
                        // Own tiles at depths 1 and 2 are queued for expansion. An own tile first
                        // seen from depth 2 is the third step and is added directly, which ends
                        // the search there.
                        if (currentDepth < range - 1)
                        {
                            queue.Enqueue(nTile);
                            ++numTilesAtNextDepth;
                        }
                        else
                        {
                            targets.Add(nTile.Index, TileRangeTargetType.Soldier);
                        }
                    }
                    else if (currentDepth == 0)
                    {
                        // Enemy or neutral tiles are targets only as the source's direct
                        // neighbours. Deeper ones block the path because they are marked visited
                        // but not queued.
                        targets.Add(nTile.Index, TileRangeTargetType.Soldier);
                    }

                    visited.Add(nTile.Index, TileRangeTargetType.Soldier);
                }

                --numTilesLeftAtCurrentDepth;
                if (numTilesLeftAtCurrentDepth == 0)
                {
                    ++currentDepth;
                    numTilesLeftAtCurrentDepth = numTilesAtNextDepth;
                    numTilesAtNextDepth = 0;
                }
            }

            return targets;
        }

        /// <summary>
        /// Returns the move range and, with addTaxiTiles, also every other tile with layers, tagged
        /// Taxi. Tiles already reached keep their Soldier tag because existing keys are skipped.
        /// The source is left out either way.
        /// </summary>
        public Dictionary<int, TileRangeTargetType> CalculateTilesInRange(int sourceTileIdx, bool addTaxiTiles)
        {
            Dictionary<int, TileRangeTargetType> targets = CalculateTilesInMoveRange(sourceTileIdx);
            if (addTaxiTiles)
            {
                int maxNumTiles = 121;
                for (int i = 0; i < maxNumTiles; i++)
                {
                    if (targets.ContainsKey(i))
                        continue;

                    TileState tile = WorldState.GetTileState(i);
                    if (tile.NumLayers > 0 && tile.Index != sourceTileIdx)
                    {
                        targets.Add(i, TileRangeTargetType.Taxi);
                    }
                }
            }

            return targets;
        }
        /// <summary>
        /// True when the tile has harvesters itself, or when a neighbour with harvesters has at
        /// least as many layers as the tile. Example: a 2-layer tile next to a 3-layer tile with a
        /// harvester gives true; next to a 1-layer one it gives false. The loop stops at the first
        /// match.
        /// </summary>
        public static bool IsTileGonnaCollapseByAutoHarvest(TileState tile)
        {
            bool ret = (tile.NumTotalHarvesters > 0);
            if (!ret)
            {
                ResultSet neighbours = WorldStateQuery.GetConnectedTiles(tile.Index);
                for (int i = 0; i < neighbours.Results.Length && !ret; i++)
                {
                    TileState t = WorldState.GetTileState(neighbours.Results[i]);
                    ret = (t.NumTotalHarvesters > 0 && tile.NumLayers <= t.NumLayers);
                }
            }

            return ret;
        }

        /// <summary>
        /// Unlike the check above, only single-layer tiles qualify, and any neighbour with
        /// harvesters counts whatever its layer count.
        /// </summary>
        public bool IsTileCriticalAndWithinAutoHarvestRange(int tileIndex)
        {
            TileState tileState = WorldState.GetTileState(tileIndex);
            bool ret = false;
            if (tileState.NumLayers == 1)
            {
                if (tileState.NumTotalHarvesters > 0)
                {
                    ret = true;
                }
                else
                {
                    ResultSet neighbours = WorldStateQuery.GetConnectedTiles(tileIndex);
                    for (int i = 0; i < neighbours.Results.Length && !ret; i++)
                    {
                        ret = (WorldState.GetTileState(neighbours.Results[i]).NumTotalHarvesters > 0);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns 0 when the source is not owned by playerId or the target has no layers. For an
        /// own target the move is capped so the target holds at most 16 soldiers: 10 active at the
        /// source and 12 at the target give min(10, 4) = 4.
        /// </summary>
        public int MaxAllowedNumSoldiersToMove(Dictionary<int, TileNumSoldierInfo> soldiers, int playerId, int sourceTileIdx, int targetTileIdx)
        {
            int ret = 0;
            TileState sourceTile = WorldState.GetTileState(sourceTileIdx);
            TileState targetTile = WorldState.GetTileState(targetTileIdx);
            if (sourceTile.NumPlayerIndex != playerId || targetTile.NumLayers == 0)
            {
                return ret;
            }

            // Neutral or enemy targets take every active soldier at the source, with no cap from
            // the target's count.
            if (targetTile.NumPlayerIndex == 0 || targetTile.NumPlayerIndex != playerId)
            {
                ret = soldiers[sourceTileIdx].NumActiveSoldiers;
            }
            else if (targetTile.NumPlayerIndex == playerId)
            {
                ret = Math.Min(soldiers[sourceTileIdx].NumActiveSoldiers, 16 - soldiers[targetTileIdx].NumTotalSoldiers);
            }

            return ret;
        }

        /// <summary>
        /// Returns 0 for a source not owned by playerId, otherwise the smallest of three limits.
        /// Example: 10 soldiers on the tile in both the snapshot and tile state, 9 credits and 2
        /// active shells give min(6, 4, 8) = 4. Credits are halved with integer division.
        /// </summary>
        public int MaxAllowedNumSoldiersToBuild(Dictionary<int, TileNumSoldierInfo> soldiers, int playerId, int sourceTileIdx)
        {
            int ret = 0;
            TileState sourceTile = WorldState.GetTileState(sourceTileIdx);
            if (sourceTile.NumPlayerIndex != playerId)
                return ret;
                
            ret = 16 - soldiers[sourceTileIdx].NumTotalSoldiers;   // max allowed soldiers from the tile's perspective
            int maxByPlayersCredits = WorldState.GetPlayerState(playerId).NumCredits / 2;       // max allowed soldiers by player
            int maxByCollapsingProtection = 16 - (sourceTile.NumTotalSoldiers - sourceTile.NumActiveShells);   // make sure a shelled tile won't collapse because there is no space for normal soldiers when the shell expires
            return Math.Min(Math.Min(ret, maxByPlayersCredits), maxByCollapsingProtection);
        }

        /// <summary>
        /// Searches two rings out from the source. It returns true as soon as a neighbour with
        /// layers touches a tile owned by playerId that has harvesters and at least as many layers
        /// as that neighbour. Neighbours without layers are skipped together with their own
        /// neighbours.
        /// </summary>
        public static bool HasNeighbourTileThatWillCollapseByPlayerHarvester(int playerId, int sourceTileIdx)
        {
            ResultSet neighbours = WorldStateQuery.GetConnectedTiles(sourceTileIdx);
            foreach (int neighbourIdx in neighbours.Results)
            {
                TileState neighbour = WorldState.GetTileState(neighbourIdx);
                if (neighbour.NumLayers == 0)
                    continue;

                ResultSet neighboursNeighbours = WorldStateQuery.GetConnectedTiles(neighbourIdx);
                foreach (int idx in neighboursNeighbours.Results)
                {
                    TileState t = WorldState.GetTileState(idx);
                    if (t.NumLayers == 0 || t.NumPlayerIndex != playerId || t.NumTotalHarvesters == 0)
                        continue;

                    if (t.NumLayers >= neighbour.NumLayers)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scans tile indices 0 to 120 for tiles with layers owned by playerId.
        /// WithAvailableSoldier also requires an active soldier in the snapshot, which then must
        /// hold an entry for each such tile or the lookup throws.
        /// </summary>
        public List<int> GetPlayerTiles(int playerId, Dictionary<int, TileNumSoldierInfo> soldiers, TileRequirement requirement)
        {
            List<int> playerTiles = new List<int>();
            int maxNumTiles = 121;
            for (int i = 0; i < maxNumTiles; i++)
            {
                TileState tile = WorldState.GetTileState(i);
                if (tile.NumLayers > 0 && tile.NumPlayerIndex == playerId)
                {
                    bool okay = true;
                    switch (requirement)
                    {
                        case TileRequirement.WithAvailableSoldier:
                            okay = (soldiers[i].NumActiveSoldiers > 0);
                            break;
                        case TileRequirement.None:
                        default:
                            break;
                    }

                    if (okay)
                    {
                        playerTiles.Add(i);
                    }
                }
            }

            return playerTiles;
        }

        /// <summary>
        /// Snapshot of soldier counts keyed by tile index, with one entry per tile with layers. The
        /// move planners read counts from it rather than from tile state.
        /// </summary>
        public Dictionary<int, TileNumSoldierInfo> CreateNumSoldierInfoPerTileContainer()
        {
            Dictionary<int, TileNumSoldierInfo> ret = new Dictionary<int, TileNumSoldierInfo>();
            int maxNumTiles = 121;
            for (int i = 0; i < maxNumTiles; i++)
            {
                TileState tile = WorldState.GetTileState(i);
                if (tile.NumLayers == 0)
                    continue;

                ret.Add(i, new TileNumSoldierInfo(tile));
            }

            return ret;
        }

        /// <summary>
        /// Chooses a random own tile in move range that holds fewer than 16 soldiers and, when
        /// evacuating, is not at risk of collapse, then picks how many soldiers to send. Returns
        /// null when no target qualifies or when the move cap for the chosen target is 1 or less.
        /// The owner of the source tile sets the player.
        /// </summary>
        public AIActionHelper CreateAIMoveWithRandomNumSoldiersWithinTerritory(Dictionary<int, TileNumSoldierInfo> soldiers, int sourceTileIdx, MoveAISoldierRequirement requirement)
        {
            AIActionHelper ret = null;
            TileState tile = WorldState.GetTileState(sourceTileIdx);
            int playerId = tile.NumPlayerIndex;
            // Taxi tiles are left out, so targets are limited to what soldier steps can reach.
            Dictionary<int, TileRangeTargetType> tilesInRange = CalculateTilesInRange(sourceTileIdx, false);
            List<int> possibleTargetsInRange = new List<int>();
            foreach (int tileInRange in tilesInRange.Keys)
            {
                TileState foundTile = WorldState.GetTileState(tileInRange);
                if (foundTile.NumLayers == 0 || foundTile.NumPlayerIndex != playerId || soldiers[tileInRange].NumTotalSoldiers >= 16)
                    continue;

                bool okay = true;
                switch (requirement)
                {
                    case MoveAISoldierRequirement.EvacuateFromCriticalTilesInHarvesterRange:
                        okay = !IsTileGonnaCollapseByAutoHarvest(foundTile);
                        break;
                    case MoveAISoldierRequirement.None:
                    default:
                        break;
                }

                if (okay)
                    possibleTargetsInRange.Add(tileInRange);
            }

            if (possibleTargetsInRange.Count == 0)
                return ret;

            int targetIndex = UnityEngine.Random.Range(0, possibleTargetsInRange.Count);
            int targetTileIdx = possibleTargetsInRange[targetIndex];
            int maxNumSoldiers = MaxAllowedNumSoldiersToMove(soldiers, playerId, sourceTileIdx, targetTileIdx);
            if (maxNumSoldiers <= 1)
                return ret;

            int numSoldiers = 0;
            switch (requirement)
            {
                case MoveAISoldierRequirement.EvacuateFromCriticalTilesInHarvesterRange:
                    if (IsTileCriticalAndWithinAutoHarvestRange(sourceTileIdx))
                    {
                        numSoldiers = maxNumSoldiers;
                    }
                    else
                    {
                        // Unity's integer Random.Range excludes the upper bound, so a cap of 5
                        // gives 1 to 3 soldiers. A critical source instead sends the full cap to
                        // empty the tile.
                        numSoldiers = UnityEngine.Random.Range(1, maxNumSoldiers - 1);
                    }
                    break;
                case MoveAISoldierRequirement.None:
                default:
                    numSoldiers = UnityEngine.Random.Range(1, maxNumSoldiers - 1);
                    break;
            }

            ret = new AIActionHelper(ActionTypes.MoveSoldiers, numSoldiers, sourceTileIdx, targetTileIdx);
            return ret;
        }

        /// <summary>
        /// Builds a fresh snapshot from world state and plans from every own tile with an active
        /// soldier.
        /// </summary>
        public List<Action> CreateAIMoves(int playerId, CreateAIMoveFlags flags)
        {
            Dictionary<int, TileNumSoldierInfo> soldiers = CreateNumSoldierInfoPerTileContainer();
            List<int> tilesToMoveSoldiersFrom = GetPlayerTiles(playerId, soldiers, TileRequirement.WithAvailableSoldier);
            return CreateAIMoves(tilesToMoveSoldiersFrom, soldiers, playerId, flags);
        } 

        /// <summary>
        /// For each source tile the stages run in order: attack a neighbour, then take a neutral
        /// neighbour, then make a random move inside the territory. A later stage runs only when no
        /// earlier stage added an action, and each stage is switched on by its own flag.
        /// </summary>
        public List<Action> CreateAIMoves(List<int> tilesToMoveSoldiersFrom, Dictionary<int, TileNumSoldierInfo> soldiers, int playerId, CreateAIMoveFlags flags)
        {
            List<Action> ret = new List<Action>();

            foreach (int tileIdx in tilesToMoveSoldiersFrom)
            {
                TileState tile = WorldState.GetTileState(tileIdx);
                bool hasDoneActionForTile = false;

                if ((flags & CreateAIMoveFlags.CapturePlayerTile) != 0)
                {
                    ResultSet neighbours = WorldStateQuery.GetConnectedTiles(tileIdx);
                    foreach (int neighbourIdx in neighbours.Results)
                    {
                        TileState neighbour = WorldState.GetTileState(neighbourIdx);
                        if (neighbour.NumLayers == 0)
                            continue;

                        // Any neighbour with layers that playerId does not own qualifies, neutral
                        // ones included, when the source keeps one soldier and the rest outnumber
                        // the neighbour. Example: 6 active against 4 total gives 5 >= 5, so 5
                        // soldiers are sent, counted from the tile state's active soldiers.
                        hasDoneActionForTile = (neighbour.NumPlayerIndex != playerId && soldiers[tileIdx].NumActiveSoldiers > 1
                            && soldiers[tileIdx].NumActiveSoldiers - 1 >= soldiers[neighbourIdx].NumTotalSoldiers + 1);
                        // The first attack added ends the search, so a tile attacks once and later
                        // stages are skipped.
                        if (hasDoneActionForTile)
                        {
                            hasDoneActionForTile = AIActionHelper.AddAIActionForCurrentPlayerIfValid(ret, soldiers, ActionTypes.MoveSoldiers, tile.NumActiveSoldiers - 1, tileIdx, neighbourIdx);
                        }
                        // An action that fails validation is not added, and the search goes on to
                        // the next neighbour.
                        if (hasDoneActionForTile)
                            break;
                    }
                }

                if ((flags & CreateAIMoveFlags.CaptureNeutralTile) != 0
                    && hasDoneActionForTile == false)
                {
                    ResultSet neighbours = WorldStateQuery.GetConnectedTiles(tileIdx);
                    foreach (int neighbourIdx in neighbours.Results)
                    {
                        TileState neighbour = WorldState.GetTileState(neighbourIdx);
                        if (neighbour.NumLayers == 0)
                            continue;

                        // Only neutral neighbours are taken, and the first move added ends the
                        // search.
                        hasDoneActionForTile = (neighbour.NumPlayerIndex == 0 && soldiers[tileIdx].NumActiveSoldiers > 1);
                        if (hasDoneActionForTile)
                        {
                            hasDoneActionForTile = AIActionHelper.AddAIActionForCurrentPlayerIfValid(ret, soldiers, ActionTypes.MoveSoldiers, tile.NumActiveSoldiers - 1, tileIdx, neighbourIdx);
                        }
                        if (hasDoneActionForTile)
                            break;
                    }
                }

                if ((flags & CreateAIMoveFlags.MoveRandomNumSoldiersWithinTerritory) != 0
                    && hasDoneActionForTile == false)
                {
                    // The evacuation flag changes only the target filter and the soldier count of
                    // the random move.
                    bool evacuateFromCriticalTiles = (flags & CreateAIMoveFlags.EvacuateFromCriticalTilesInHarvesterRange) != 0;
                    AIActionHelper helper = CreateAIMoveWithRandomNumSoldiersWithinTerritory(soldiers, tileIdx, evacuateFromCriticalTiles ? MoveAISoldierRequirement.EvacuateFromCriticalTilesInHarvesterRange : MoveAISoldierRequirement.None);
                    // A null helper means no move was found. The helper is checked against the
                    // snapshot again before its action is added.
                    if (helper != null && helper.IsValidAIActionForCurrentPlayer(soldiers))
                    {
                        ret.Add(helper.CreateAIActionForCurrentPlayer(soldiers));
                    }
                }
            }

            return ret;
        }
}
