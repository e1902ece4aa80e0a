/*
 * Animates one cannon shot for a shell action: the turret turns toward the target tile, the barrel
 * rises, and a shell flies along an arc and hits the map. ActionManager calls Init on the cannon
 * under the source tile. Init computes the angles and starts AnimateShell, which reads them along
 * with the stored tiles. When the shell lands, the coroutine calls onActionEnd on the action
 * manager, so the next action starts while the turret and barrel are still swinging back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CannonAnim : MonoBehaviour {
    public enum eState { start, rotateTurret, liftUpBarrel, shot, impactBreak, back, end }

    private Transform turret;
    private Transform barrel;
    private Transform shellSpawn;
    private Transform shellSpawnBegin;
    private Vector3 target;

    private float turretAngle;
    private float barrelAngle;
    private Factions faction;
    private Tile sourceTile;
    private Tile targetTile;

    public eState state = eState.start;

    void Awake()
    {
        
        // Parts are looked up by name anywhere below this object; Init repeats the turret and
        // barrel lookups if these are null.
        turret = GetChild(gameObject.transform, "turret_code_anim_MESH_ROTATE");
        barrel = GetChild(gameObject.transform, "barrel_code_anim_MESH_ROTATE");
        shellSpawn = GetChild(gameObject.transform, "shell_SPAWN_end");
        shellSpawnBegin = GetChild(gameObject.transform, "shell_SPAWN_begin");
        if (turret == null)
        {
            Debug.LogError("turret = null");
        }
        if (barrel == null)
        {
            Debug.LogError("barrel = null");
        }
        if (shellSpawn == null)
        {
            Debug.LogError("shellSpawn = null");
        }
    }

    public void Init(Tile sourceTile, Tile targetTile)
    {
        faction = sourceTile.Faction;
        this.sourceTile=sourceTile;
        this.targetTile=targetTile;
        if (turret == null)
        {
            Debug.LogError("turret = null");
            turret = GetChild(gameObject.transform, "turret_code_anim_MESH_ROTATE");
        }
        if (barrel == null)
        {
            Debug.LogError("barrel = null");
            barrel = GetChild(gameObject.transform, "barrel_code_anim_MESH_ROTATE");
        }
        target = targetTile.position;
        // Both headings come from Atan2(x, z), so they are measured in the ground plane from +z
        // toward +x. DeltaAngle gives the signed shortest turn: with the turret's right axis along
        // +z (0°) and the target along +x (90°), turretAngle is 90.
        Vector3 cannonRight = turret.right;
        Vector3 cannonToTargetDir = target - sourceTile.position;
        float cannonAngle = Mathf.Atan2(cannonRight.x, cannonRight.z) * Mathf.Rad2Deg;
        float targetAngle = Mathf.Atan2(cannonToTargetDir.x, cannonToTargetDir.z) * Mathf.Rad2Deg;
        turretAngle = Mathf.DeltaAngle(cannonAngle, targetAngle);
        // Barrel lift in degrees is a third of the tile distance, so 60 units gives 20°.
        barrelAngle = Vector3.Distance(sourceTile.position, targetTile.position) / 3;
        state = eState.rotateTurret;
        StartCoroutine(AnimateShell(target));
    }

    /// <summary>
    /// Depth-first search that tries children from last to first and checks each child before its
    /// own subtree; returns null when no descendant has the name.
    /// </summary>
    public Transform GetChild(Transform tile, string name)
    {
        for (int i = tile.GetChildCount() - 1; i >= 0; i--)
        {
            Transform t = tile.GetChild(i);
            if (t.name == name)
            {
                return t;
            }
            Transform r = GetChild(t, name);
            if (r != null)
            {
                return r;
            }            
        }
        return null;
    }

    static string shotAnim = "fire_anim";//cartel_vulkan_tower_fire_barrel_short;rebel_cannon_tower_fire_barrel_short

    /// <summary>
    /// Plays the first clip whose name ends with the given suffix, so clips with different prefixes
    /// all match one suffix.
    /// </summary>
    void PlayAnimation(string type)
    {
        if(animation.GetClipCount()>0)
        foreach (AnimationState state in animation)
        {
            if (state.name.EndsWith(type)) { animation.Play(state.name); break; }
        }
    }

    public void AnimEnd()
    {
        animation.Stop();
    }

    public IEnumerator AnimateShell(Vector3 target)
    {
        if (turret == null) { yield break; }
        float tAngle = 0;
        float bAngle = 0;
        // Time for a full 180° turn, scaled by the real angle: a Cartel turn of 90° takes 2.664 ×
        // 90 / 180 = 1.332 s. Turns of 5° or less are skipped and keep the unscaled time.
        float moveTime = faction == Factions.Cartel ? 2.664f : 3.004f;
        float startTime = Time.time;
        bool animStarted = false;
        if (Mathf.Abs(turretAngle) > 5)
        {
            moveTime *= (Mathf.Abs(turretAngle)) / 180;
            IngameSoundManager.Instance.PlayFactionSoundEffect(faction, FactionSoundEffects.Cannon_Move, gameObject);
            while (Time.time <= startTime + moveTime)
            {
                tAngle = Mathf.Lerp(0, turretAngle, (Time.time - startTime) / moveTime);
                turret.localRotation = Quaternion.AngleAxis(tAngle, Vector3.up);
                yield return new WaitForSeconds(Map.meshUpdateTime);
            }
        }

        startTime = Time.time;
        IngameSoundManager.Instance.PlayFactionSoundEffect(faction, FactionSoundEffects.Cannon_Fire, gameObject);
        while (Time.time <= startTime + 1)
        {
            if (Time.time > startTime + 0.25f && !animStarted)
            {
                animStarted = true;
                PlayAnimation(shotAnim);
            }
            // The elapsed seconds serve directly as the lerp factor, so the barrel reaches its
            // angle after 1 s; the firing clip starts at 0.25 s.
            bAngle = Mathf.Lerp(0, barrelAngle, Time.time - startTime);
            barrel.localRotation = Quaternion.AngleAxis(bAngle, Vector3.forward);
            yield return new WaitForSeconds(Map.meshUpdateTime * 0.5f);
        }

        float impactTime = 0.7f;
		yield return new WaitForSeconds(impactTime);
        CameraAnimControl.Instance.PlayAnimation("camshake_canon_fire");
        Map.actualMap.UpdateShellModule(sourceTile);
        Map.particleManager.PlayCannonFireParticle(shellSpawn.position,shellSpawnBegin.position);
        Transform shell = Instantiate(Map.actualMap.shell, shellSpawn.position, Quaternion.identity) as Transform;
        shell.transform.parent = transform;
        Vector3 source = shellSpawn.position;
        // The shell flies for 1 s on a straight lerp plus a sine bump. The bump peaks at half time
        // at the distance divided by π above the line, so a 31.4 unit shot peaks about 10 units
        // up.
        float length = (Vector3.Distance(source, target) / Mathf.PI);
        startTime = Time.time;
        while (Time.time - startTime <= 1)
        {
            float t = Time.time - startTime;
            shell.position = Vector3.Lerp(source, target, t)+Mathf.Sin(t*Mathf.PI)*Vector3.up*length;
            yield return new WaitForSeconds(Map.meshUpdateTime);
        }

        if (targetTile != null)
            IngameSoundManager.Instance.PlayRandomTileImpact(targetTile.gameObject);
        Map.particleManager.PlayCannonHitParticle(target);
        CameraAnimControl.Instance.PlayAnimation("camshake_canon_impact");
        // Impact removes 5 soldiers from the target, runs a chain reaction when the tile is on its
        // last layer, then drops the tile.
        Map.actualMap.RemWalkers(targetTile, 5);        
        if (targetTile.layers == 1)
        {
            List<Tile> chain = Map.actualMap.Chain(targetTile);
            Map.actualMap.AnimateChainReaction(targetTile, chain);
        }
        Map.actualMap.drop(targetTile);

        // Waits one frame before removing the shell and releasing the action queue.
        yield return null;
        Destroy(shell.gameObject);
        Map.actionManager.onActionEnd();

        // The swing back takes as long as the turn did, but at least 0.5 s, and ends by snapping
        // both parts to their rest rotation.
        moveTime = Mathf.Max(moveTime,0.5f);
        startTime = Time.time;
        while (Time.time <= startTime + moveTime)
        {
            tAngle = Mathf.Lerp(turretAngle, 0, (Time.time - startTime) / moveTime);
            turret.localRotation = Quaternion.AngleAxis(tAngle, Vector3.up);
            bAngle = Mathf.Lerp(barrelAngle,0, ((Time.time - startTime)) / moveTime);
            barrel.localRotation = Quaternion.AngleAxis(bAngle, Vector3.forward);
            yield return new WaitForSeconds(Map.meshUpdateTime);
        }
        turret.localRotation = Quaternion.identity;
        barrel.localRotation = Quaternion.identity;
    }
}
