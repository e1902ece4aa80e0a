/*
 * Flies a transport across the map for a taxi action, picking up soldiers at the source tile and
 * putting them down at the target. Init lays a straight path 20 units above the higher tile,
 * starting 200 units before the source and ending 200 units past the target. Update then steps a
 * state machine through approach, pick-up, transport, put-down and exit. The pick-up and put-down
 * states advance only through AnimEnd, and put-down calls onActionEnd to complete the action
 * ActionManager left open.
 */
using UnityEngine;

public class TaxiAnim : MonoBehaviour {
    /// <summary>
    /// The order matters, since each step advances with state++.
    /// </summary>
    public enum eState { start, pickUp, transport, putDown, end }

    public eState state = eState.start;
    /// <summary>
    /// Units per second along each leg; each lerp divides elapsed time by the leg length, so a 200
    /// unit leg takes 4 s.
    /// </summary>
    private float speed = 50f;
    public Transform[] particleSpawnPoints; 

	private Transform taxi;
	private Vector3 sourcePos;
	private Vector3 targetPos;
	private Vector3 startPos;
    private Vector3 endPos;
    private Vector3 path;
    private Transform tr;
	private float startTime;
	private Action action;
	private Factions SourceFaction;
	private AudioSource Audio;
    private bool playPutDownAudio;
	
	static string flyAnim = "taxi_fly_anim";
	static string pickupAnim = "taxi_pickup_anim";

	void Start()
	{
		PlayAnimation(flyAnim);
	}

	void Update()
	{
		switch (state)
		{
			case eState.start:
			    tr.position = Vector3.Lerp(startPos, sourcePos, ((Time.time - startTime) / Vector3.Distance(startPos, sourcePos)) * speed);
                
				// Within 23 units of the source, the taxi blends in the pick-up clip and the
				// camera moves 46 units ahead along the path.
				if (Vector3.Distance(tr.position, sourcePos) < 23)
				{					
					state++;
					BlendAnimation(pickupAnim);
					startTime = Time.time;
                    Map.cameraControl.MoveToTile(tr.position + path * 46f, true);
				}
				break;
			case eState.pickUp:
				if (Time.time > startTime + 1)
				{
					Map map = Map.actionManager.map;
					Tile tile = map.GetTile(action.SourceTileIndex);
					map.PickUpSoldiers(tile, action.Number);
					Map.particleManager.PlayBuildParticle(map.GetTile(action.SourceTileIndex));
					if (tile.walkers > 0 && tile.activeWalkers == 0) { map.SetWalkerMaterial(tile, false); }
					// Pushing startTime to the maximum keeps this step from running again while
					// the state waits for AnimEnd.
					startTime = float.MaxValue;
				}
				break;
			case eState.transport:        
				tr.position = Vector3.Lerp(sourcePos, targetPos, ((Time.time - startTime) / Vector3.Distance(sourcePos, targetPos))*speed);
                Map.cameraControl.SetCameraPosition(tr.position);
				// This distance is measured from the child taxi model, not the root transform.
				if (Vector3.Distance(taxi.position, targetPos) < 23)
				{					
					state++;
					BlendAnimation(pickupAnim);
					startTime = Time.time;
				}
				break;
			case eState.putDown:
				if (Time.time > startTime + 0.5f)
				{
					Map map = Map.actionManager.map;
					// Soldiers move from source to target here, and the startTime reset below
					// keeps this step and onActionEnd to a single run.
					map.PutDownSoldiers(map.GetTile(action.SourceTileIndex), map.GetTile(action.TargetTileIndex), action.Number);
					Map.particleManager.PlayBuildParticle(map.GetTile(action.TargetTileIndex));
					startTime = float.MaxValue;
                    Map.actionManager.onActionEnd();
                    if (!playPutDownAudio)
                    {
                        IngameSoundManager.Instance.PlayFactionSoundEffect(SourceFaction, FactionSoundEffects.Transition, tr.GetChild(0).gameObject);
                        playPutDownAudio = true;
                    }
				}
				break;
			case eState.end:
                tr.position = Vector3.Lerp(targetPos, endPos, ((Time.time - startTime) / Vector3.Distance(targetPos, endPos)) * speed);
                
                // The exit leg ends within 1 unit of endPos, where the looping engine sound stops
                // and the object is destroyed.
                if (Vector3.Distance(tr.position, endPos) < 1)
				{
                    Audio.Stop();
					Destroy(gameObject);
				}
				break;
		}        
    }

    public void Init(Action action, Tile source, Tile target)
    {
        this.action = action;        
        sourcePos = source.position;
        targetPos = target.position;
        // Both leg ends share one height, the higher tile plus 20, so the transport leg is level.
        sourcePos.y = targetPos.y = Mathf.Max(sourcePos.y, targetPos.y) + 20;
        path = (targetPos - sourcePos).normalized;
        startPos = source.position - path * 200;
        endPos = targetPos + path * 200;
        tr = transform;
        tr.position = startPos;
        taxi = tr.GetChild(0);        
        tr.LookAt(sourcePos);
        tr.Rotate(new Vector3(0, -90, 0));
        startTime = Time.time;
        
        // The engine sound follows the active player's faction, loops and uses the effects volume.
        int spid = WorldState.GetActivePlayerIndex();
        SourceFaction = PlayerInfos.Players[spid].Faction;
        Audio = gameObject.AddComponent<AudioSource>();
        Audio.rolloffMode = AudioRolloffMode.Linear;
        Audio.clip = IngameSoundManager.Instance.GetFactionTaxySound(SourceFaction);
        Audio.volume = SoundManager.Instance.EffectsVolume;
        Audio.loop = true;
        Audio.Play();
    }

    /// <summary>
    /// Ends a pick-up or put-down: the taxi model is re-centred, the root jumps 46 units along the
    /// path, and the next leg starts from there. After a put-down, targetPos moves to the same
    /// point, so the exit leg starts where the taxi is.
    /// </summary>
    public void AnimEnd()
    {        
        StopAnimation(pickupAnim);
        taxi.localPosition = Vector3.zero;
        startTime = Time.time;
        tr.position += path*46;
        sourcePos = tr.position;
        if (state == eState.putDown) { targetPos = tr.position; }
        state++;        
    }

    void PlayAnimation(string type)
    {        
        if(tr.animation.GetClipCount()>0)
        foreach (AnimationState state in tr.animation)
        {
            if (state.name.EndsWith(type)) { tr.animation.Play(state.name); break; }            
        }   
    }

    void CrossFadeAnimation(string type)
    {
        if (tr.animation.GetClipCount() > 0)
            foreach (AnimationState state in tr.animation)
            {
                if (state.name.EndsWith(type)) { tr.animation.CrossFade(state.name, 0.5f); break; }
            }
    }

    void BlendAnimation(string type)
    {
        if (tr.animation.GetClipCount() > 0)
            foreach (AnimationState state in tr.animation)
            {
                if (state.name.EndsWith(type)) { tr.animation.Blend(state.name, 0.5f); break; }
            }
    }

    void StopAnimation(string type)
    {
        if (tr.animation.GetClipCount() > 0)
            foreach (AnimationState state in tr.animation)
            {
                if (state.name.EndsWith(type)) { tr.animation.Stop(state.name); break; }
            }
    }
}
