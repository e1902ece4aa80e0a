/*
 * Plays queued game actions one at a time as timed animations, sounds and camera moves on the map.
 * The action at the head of the list is the one playing. PlayNextAction starts AnimateAction for
 * that head, and onActionEnd removes it, hands player actions to NativeWrapper, refreshes the HUD
 * and starts the next one. Most action types call onActionEnd themselves. For shell and taxi
 * actions, CannonAnim and TaxiAnim call it through Map.actionManager instead. The turn timer stays
 * paused while each animation plays.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

public class ActionManager : MonoBehaviour {
    /// <summary>
    /// Pending actions in play order; index 0 is the one currently animating and is removed only in
    /// onActionEnd.
    /// </summary>
    private List<Action> actionQueue = new List<Action>();
    public Map map;
    private ParticleManager particleManager;
    public TurnTimer timer;
    /// <summary>
    /// Seconds each action type's animation holds before the action ends; filled in Start. Shell
    /// use waits a fixed 1.5 s instead, and Wait uses the action's own number.
    /// </summary>
    public Dictionary<ActionTypes, float> actionTimes;
    /// <summary>
    /// Gates the automatic camera pan to the acting tile; it is reset to false when a turn is
    /// handed over.
    /// </summary>
    public bool cameraMovedInTurn = false;
    /// <summary>
    /// Mirror of the queue length, refreshed after every added and every finished action.
    /// </summary>
    public int actioncount = 0;

    /// <summary>
    /// True from the moment an action starts until the queue is found empty; AddAction checks it so
    /// a new action does not start a second coroutine beside one already playing.
    /// </summary>
    public bool IsRunning { get; private set; }
    public bool HasAction { get { return actionQueue.Count > 0; } }

    void Start()
    {
        map = GetComponent<Map>();
        particleManager = GetComponent<ParticleManager>();
        actionTimes = new Dictionary<ActionTypes, float>();
        actionTimes.Add(ActionTypes.BuildBarrack, 0.7f);
        actionTimes.Add(ActionTypes.BuildCannon, 0.7f);
        actionTimes.Add(ActionTypes.BuildHarvester, 0.7f);
        actionTimes.Add(ActionTypes.BuildShells, 0.7f);
        actionTimes.Add(ActionTypes.BuildSoldiers, 0.7f);
        actionTimes.Add(ActionTypes.BuildTaxies, 0.7f);        
        actionTimes.Add(ActionTypes.PowerHarvest, 1.5f);
        actionTimes.Add(ActionTypes.MoveSoldiers, 0.4f);
        actionTimes.Add(ActionTypes.UseShells, 2.5f);
        actionTimes.Add(ActionTypes.UseTaxi, 3.5f);
        actionTimes.Add(ActionTypes.EndTurn, 1.75f);
        actionTimes.Add(ActionTypes.Wait, 3f);

        // Expects at least one TurnTimer in the scene and takes the first one found.
        timer = FindSceneObjectsOfType(typeof(TurnTimer))[0] as TurnTimer;
    }

    public void AddAction(Action action)
    {
        actionQueue.Add(action);
        actioncount = actionQueue.Count;
        // Starts playback only when idle; otherwise the new action waits until onActionEnd reaches
        // it.
        if (!IsRunning) PlayNextAction();
    }

    /// <summary>
    /// Coroutine that plays one action: it resolves the tiles, pauses the turn timer, runs the
    /// animation for the action type and waits. Each early exit and most cases end with
    /// onActionEnd, which advances the queue.
    /// </summary>
    IEnumerator AnimateAction(Action action)
    {
        Tile sourceTile = null;
        Tile targetTile = null;
        // A tile index of 0 or less means the action has no source tile, so sourceTile stays null;
        // the cases that use it assume it was set.
        if (action.SourceTileIndex > 0)
        {
            sourceTile = map.GetTile(action.SourceTileIndex);
            if (sourceTile == null)
            {
                Debug.LogError("Missing source Tile: " + action.SourceTileIndex);
                // Calls onActionEnd even for a missing tile, so the queue moves on instead of
                // stalling on this action.
                onActionEnd();
                yield break;
            }
            // Pans to the acting tile only while the camera has not been moved this turn and the
            // active player is not the system player, then gives the pan 0.2 s.
            if (!cameraMovedInTurn && WorldState.GetActivePlayerIndex() != SystemPlayer.PlayerId)
            {
                Map.cameraControl.MoveToTile(sourceTile.position);
                yield return new WaitForSeconds(0.2f);
            }
        }

        if (action.TargetTileIndex > 0)
        {
            targetTile = map.GetTile(action.TargetTileIndex);
            if (targetTile == null)
            {
                Debug.LogError("Missing target Tile: " + action.TargetTileIndex);
                onActionEnd();
                yield break;
            }
        }
        // Paused here for every action type; onActionEnd unpauses it unless the finished action is
        // an end turn or a harvest.
        TurnTimer.IsPaused = true;
        switch (action.ActionType)
        {
            case ActionTypes.BuildBarrack:
                IngameSoundManager.Instance.PlayFactionSoundEffect(sourceTile.Faction, FactionSoundEffects.Structure_Build, sourceTile.cannonbarrackTransform.gameObject);
                particleManager.PlayBuildParticle(sourceTile);
                map.AddBarrack(sourceTile, false);                
                yield return new WaitForSeconds(actionTimes[action.ActionType]);
                onActionEnd();
                break;
            case ActionTypes.BuildCannon:
                IngameSoundManager.Instance.PlayFactionSoundEffect(sourceTile.Faction, FactionSoundEffects.Structure_Build, sourceTile.cannonbarrackTransform.gameObject);
                particleManager.PlayBuildParticle(sourceTile);
				map.AddCannon(sourceTile, false);				
				yield return new WaitForSeconds(actionTimes[action.ActionType]);
				onActionEnd();
                break;
            case ActionTypes.BuildHarvester:
                IngameSoundManager.Instance.PlayFactionSoundEffect(sourceTile.Faction, FactionSoundEffects.Structure_Build, sourceTile.cannonbarrackTransform.gameObject);
                particleManager.PlayBuildParticle(sourceTile);
                map.AddHarvester(sourceTile, false);
				yield return new WaitForSeconds(actionTimes[action.ActionType]);
				onActionEnd();
                break;
            case ActionTypes.BuildShells:
                IngameSoundManager.Instance.PlayGUI(IngameGUISounds.BuildMenu_Buy_Shell);
                // Adds the bought count to the tile before refreshing its shell display, so the
                // module shows the new total.
                sourceTile.shells += action.Number;
                map.UpdateShellModule(sourceTile);                
                yield return new WaitForSeconds(actionTimes[action.ActionType]);
				onActionEnd();
				break;
			case ActionTypes.BuildSoldiers:
			    // A single soldier gets the single-build sound; any other count gets the
			    // multi-build sound.
			    if (action.Number == 1)
			    {
				    IngameSoundManager.Instance.PlayFactionSoundEffect(sourceTile.Faction, FactionSoundEffects.Unit_Build, sourceTile.cannonbarrackTransform.gameObject);
			    }
            		else
			    {
				    IngameSoundManager.Instance.PlayFactionSoundEffect(sourceTile.Faction, FactionSoundEffects.Unit_Build_More, sourceTile.cannonbarrackTransform.gameObject);
			    }
                    particleManager.PlayBuildParticle(sourceTile);
                    map.AddWalkers(sourceTile, action.Number, false); 
                    // Counts the soldiers built on this tile during the current turn.
                    sourceTile.builtWalkersInTurn += action.Number;
           			yield return new WaitForSeconds(actionTimes[action.ActionType]);
           			onActionEnd();
           			break;
            case ActionTypes.BuildTaxies:
           			IngameSoundManager.Instance.PlayGUI(IngameGUISounds.BuildMenu_Buy_Taxy);
                    yield return new WaitForSeconds(actionTimes[action.ActionType]);
					onActionEnd();
           			break;
            case ActionTypes.PowerHarvest:
                List<Tile> connectedTiles = map.GetConnectedTiles(sourceTile.TileIndex);
				bool hasChainReaction = false;
				// Plays one power harvest step per layer, from the top down. With 3 layers, layers
				// 3 and 2 are plain harvests with a 1.5 s wait each, and layer 1 is the final
				// step. A tile with no layers goes straight to onActionEnd.
				for(int i = sourceTile.layers; i > 0; i--)
                {					                    					                     
					if (i > 1)
					{
						IngameSoundManager.Instance.PlayFactionSoundEffect(sourceTile.Faction, FactionSoundEffects.Harvest_Power, sourceTile.cannonbarrackTransform.gameObject);
						if(!hasChainReaction)CameraAnimControl.Instance.PlayAnimation((sourceTile.Faction.ToString()+"_camshake_powerharvest").ToLower());
						map.AnimatePowerharvest(sourceTile);   
						yield return new WaitForSeconds(actionTimes[action.ActionType]);		
					}
					else
					{
						IngameSoundManager.Instance.PlayFactionSoundEffect(sourceTile.Faction, FactionSoundEffects.Harvest_Power_Last, sourceTile.cannonbarrackTransform.gameObject);
						// On the last layer the chain is computed first. Each connected tile
						// outside it is dropped one by one, while tiles in the chain are animated
						// by AnimateChainReaction.
						List<Tile> chain = map.Chain(sourceTile);
						map.AnimatePowerharvest(sourceTile);   	
						CameraAnimControl.Instance.PlayAnimation((sourceTile.Faction.ToString()+"_camshake_powerharvest").ToLower());
                    		foreach (Tile t in connectedTiles)
                    		{
                        		if (!chain.Contains(t)) { map.drop(t, map.tileDrop, false); }
                    		}
						if(chain.Count > 0){
							hasChainReaction = true;
							map.AnimateChainReaction(sourceTile, chain);											
							// The collapse shake loops until it is stopped after 5 s, and the wait
							// below happens only when a chain reaction occurred.
							CameraAnimControl.Instance.PlayAnimation("camshake_sequenced_collapse",WrapMode.Loop);
							CameraAnimControl.Instance.StopAnimation(5f);					
							yield return new WaitForSeconds(actionTimes[action.ActionType]);					
						}
					}					
				}
				onActionEnd();
				break;
			case ActionTypes.MoveSoldiers:
			    IngameSoundManager.Instance.PlayIngameSound(IngameEffectSounds.Unit_Transition,
				    sourceTile.cannonbarrackTransform.gameObject);
                map.MoveSoldiers(sourceTile, targetTile, action.Number);
                // Started as a separate coroutine, so the move particles run alongside the wait
                // below instead of delaying it.
                StartCoroutine(particleManager.PlayWalkerMoveParticle(sourceTile, targetTile));                
                // Once a tile still holds soldiers but none of them are active, its walkers switch
                // to the inactive material.
                if (sourceTile.walkers > 0 && sourceTile.activeWalkers == 0)
                {
                    map.SetWalkerMaterial(sourceTile, false);
                }
                TileState targetTileState = WorldState.GetTileState (action.TargetTileIndex);
                TileState sourceTileState = WorldState.GetTileState (sourceTile.TileIndex);

                // Different owner indices on the two tiles mark the move as a takeover. It gets
                // the takeover shake now and the transition sound after the wait. A move between
                // tiles with the same owner gets the plain move sound.
                if(targetTileState.NumPlayerIndex!=sourceTileState.NumPlayerIndex)
                {
                    CameraAnimControl.Instance.PlayAnimation((sourceTile.Faction.ToString()+"_camshake_takeover").ToLower());
	                CameraAnimControl.Instance.UseVibrate = false;
                }
                yield return new WaitForSeconds(actionTimes[action.ActionType]);
                if(targetTileState.NumPlayerIndex!=sourceTileState.NumPlayerIndex)
                {
	                IngameSoundManager.Instance.PlayFactionSoundEffect(sourceTile.Faction, FactionSoundEffects.Transition,
		                sourceTile.cannonbarrackTransform.gameObject);
                }
                else
                {
                                IngameSoundManager.Instance.PlayIngameSound(IngameEffectSounds.Unit_Move, sourceTile.cannonbarrackTransform.gameObject);
                }
                onActionEnd();
                break;
            case ActionTypes.UseShells:
                    // No onActionEnd here: CannonAnim calls it after the shell lands, so the queue
                    // waits for the impact. The 1.5 s below only delays the camera pan to the
                    // target.
                    sourceTile.shells--;
                    sourceTile.activeShells--;
                    sourceTile.cannonbarrackTransform.GetChild(0).GetComponent<CannonAnim>().Init(sourceTile, targetTile);
				yield return new WaitForSeconds(1.5f);
                if (!cameraMovedInTurn && WorldState.GetActivePlayerIndex() != SystemPlayer.PlayerId)
                {
                        Map.cameraControl.MoveToTile(targetTile.position);
                }
                break;
            case ActionTypes.UseTaxi:
                // Like the shell case, this depends on TaxiAnim calling onActionEnd once the
                // soldiers are set down; the wait here does not end the action.
                CreateTaxi(sourceTile.FactionIndex, sourceTile, targetTile, action);
                yield return new WaitForSeconds(actionTimes[action.ActionType]);
                break;
            case ActionTypes.EndTurn:
                // Restarts the turn timer and pauses it again until the hand-over animation is
                // done.
                TurnTimer.StartTurn();
                TurnTimer.IsPaused = true;
                map.IngameHUD.PlayerPanels.nextTurn();
                int activePlayer = WorldState.GetActivePlayerIndex();
                int[] alives = WorldStateQuery.GetAlivePlayers();
                int next = 0;
                // Walks the alive table cyclically from the seat after the active player and takes
                // the first nonzero entry. With active player 1 and four entries it checks indices
                // 2, 3 and 0. If none of them is nonzero, next stays 0 and the hand-over block is
                // skipped.
                for (int i = activePlayer + 1; i < activePlayer + alives.Length; i++)
                {
                    if (alives[i % alives.Length] != 0) { next = i % alives.Length; break; }
                }
		if (next != 0)
		{
			Player nextPlayer = PlayerInfos.Players[next];
			Tile tile = map.GetPlayerTile(next);
			
			//Kamera fährt zum Stromgenerator der Fraktion
			if (tile != null) { Map.cameraControl.MoveToTile(tile.position); }
			cameraMovedInTurn = false;
			
			// If the next player owns harvesters, their harvest is animated over 3.5 s. For a
			// local human player, one flying +2 label then appears per returned tile, followed by
			// 3 s more.
			ResultSet harvesters = WorldTopoQuery.GetQueryResult (ConstructableType.TotalHarvesters, next);
			if (harvesters.Size > 0)
			{
                List<int> tiles = map.AnimateHarvest(next);
				yield return new WaitForSeconds(3.5f);
				if (nextPlayer.IsLocal && !nextPlayer.IsAi)
				{
					foreach (int t in tiles) { map.IngameHUD.labelModule.addFlyingMoney(t, 2); }
					IngameSoundManager.Instance.PlayGUI(IngameGUISounds.BuildMenu_Buy_Unit);
				}
				yield return new WaitForSeconds(3f);
			}
			else
			{
				if (nextPlayer.IsLocal && !nextPlayer.IsAi)
				{
					IngameSoundManager.Instance.PlayGUI(IngameGUISounds.BuildMenu_Buy_Unit);
				}
				// animation wait time to show the name change of active player
				yield return new WaitForSeconds(0.25f);
				// Debug builds in touch HUD mode hold the name change 1.35 s longer.
				if (Debug.isDebugBuild && GfxSettings.HudMode == eHudMode.touch)
				{
					yield return new WaitForSeconds(1.35f);
				}
			}
		}
		onActionEnd();
		break;
            case ActionTypes.Wait:
                // Number holds the wait in milliseconds, so 5000 waits 5 s.
                yield return new WaitForSeconds(action.Number / 1000f);
                onActionEnd();
                break;
            default:
                onActionEnd();
                break;
        }
        
    }

    /// <summary>
    /// Finishes the action at the head of the queue and starts the next. It is called from
    /// AnimateAction, CannonAnim and TaxiAnim. With an empty queue it still refreshes the HUD, may
    /// queue a wait, and otherwise clears IsRunning.
    /// </summary>
    public void onActionEnd() {
        if (actionQueue.Count > 0)
        {
            if (actionQueue[0].ActionType != ActionTypes.EndTurn && actionQueue[0].ActionType != ActionTypes.Harvest) TurnTimer.IsPaused = false;
            // Only player actions (those before EnumEnd) are sent to NativeWrapper; Wait, Cancel
            // and Harvest are only played back.
            if (actionQueue[0].ActionType < ActionTypes.EnumEnd)
            {
                // The action reaches NativeWrapper only after its animation has played, just
                // before it leaves the queue.
                NativeWrapper.ExecuteAction(actionQueue[0]);
            }
            actionQueue.RemoveAt(0);
        }
        
        // Taxi counts and action buttons are refreshed on every call, for whichever player is
        // active once the action is done.
        map.UpdateActivePlayersHUD();

        int activePlayerIndex = WorldState.GetActivePlayerIndex();
        PlayerState state = WorldState.GetPlayerState(activePlayerIndex);
        
        map.IngameHUD.PlayerPanels.setPlayerTaxies(PlayerInfos.Players[activePlayerIndex].Faction, state.NumTotalTaxies, state.NumActiveTaxies);
        if (PlayerInfos.IsCurrentPlayerLocal())
        {
            if (map.HudMode != eHudMode.touch)
            	map.SetupActionPcButtons();
            else
            	map.buyTaxiButton.setBuyTaxiButtonState(map.CanBuyTaxi());
        }

        // A positive result from UpdateAlives puts a Wait ahead of everything else. Its length is
        // delay times the sum of the campaign result and loot panel durations: with delay 1 and
        // durations 2 and 3, the wait is 5000 ms.
        int delay = map.UpdateAlives();
        if (delay > 0)
            actionQueue.Insert(0, new Action(ActionTypes.Wait, delay * (int)((CampaignResult.Duration+LootPanel.Duration)*1000f)));

        actioncount = actionQueue.Count;
        PlayNextAction();
    }

    public void PlayNextAction()
    {     
        // Starts the coroutine for the head without removing it; with an empty queue it only marks
        // playback as stopped.
        if (actionQueue.Count > 0)
        {
            IsRunning = true;
            StartCoroutine(AnimateAction(actionQueue[0]));
        }
        else
        {
            IsRunning = false;
        }
    }

    /// <summary>
    /// Spawns the taxi for an action and starts its flight. Taxi instances are indexed by faction
    /// minus one. Faction 2 gets the trail effect and any other faction the smoke effect, with one
    /// copy parented at each of the taxi's spawn points at zero local offset.
    /// </summary>
    Transform CreateTaxi(int faction, Tile sourceTile, Tile targetTile, Action action)
    {
        Transform taxi = map.GetTaxiInstance(faction - 1);
        GameObject particle = faction == 2 ? particleManager.taxiTrail : particleManager.taxiSmoke;
        TaxiAnim ta = taxi.GetComponent<TaxiAnim>();
        ta.Init(action, sourceTile, targetTile);
        foreach (Transform t in ta.particleSpawnPoints)
        {
            GameObject particleSpawned = Instantiate(particle) as GameObject;
            particleSpawned.transform.parent = t;
            particleSpawned.transform.localPosition = Vector3.zero;
        }
        return taxi;
    }

    IEnumerator Wait(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
    }
}
