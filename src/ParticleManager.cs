/*
 * Spawns visual effect prefabs for game events such as building, tile takeover, tile drop and
 * collapse, victory and cannon fire. Most effects are parented under a "Particles" root created in
 * Start and recorded in particleObjects. The victory effect follows the camera instead, and the
 * walker move effect is a coroutine that animates and then destroys its own instance. Start must
 * run before any Play method, because the root is null until then.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ParticleManager : MonoBehaviour {

	public GameObject[] factionParticles;
	public GameObject tileDrop;
	public GameObject tileCollapse;
	public GameObject[] tileTakeovers;
	public GameObject victory;
	public GameObject buildWalker;
	public GameObject moveWalker;
	public GameObject cannonFire;
	public GameObject cannonFireDirection;
	public GameObject cannonHit;
	public GameObject cannonTrail;
	public GameObject harvesterSmoke;
	public GameObject taxiTrail;
	public GameObject taxiSmoke;
	
	GameObject particles;
	/// <summary>
	/// Collects each effect spawned by the non-coroutine Play methods; the walker move effect is
	/// not added because it destroys itself.
	/// </summary>
	public List<GameObject> particleObjects = new List<GameObject>();
	
	void Start ()
	{
		particles = new GameObject("Particles");
	}
	
	public void PlayBuildParticle (Tile tile)
	{
		GameObject particle = Instantiate(buildWalker, tile.position, Quaternion.identity) as GameObject;
		particleObjects.Add(particle);
		particle.transform.parent = particles.transform;

		// factionParticles needs an entry for every FactionIndex a tile can have, or this lookup
		// fails.
		particle = Instantiate(factionParticles[tile.FactionIndex], tile.position, Quaternion.identity) as GameObject;
		particleObjects.Add(particle);
		particle.transform.parent = particles.transform;
	}
	
	public void PlayTakeoverParticle (Tile tile)
	{
		GameObject particle = Instantiate(tileTakeovers[tile.FactionIndex], tile.position, Quaternion.identity) as GameObject;
		particleObjects.Add(particle);
		particle.transform.parent = particles.transform;
		// Faction index 4 also gets the build walker effect on top of its takeover effect.
		if (tile.FactionIndex == 4)
		{
			particle = Instantiate(buildWalker, tile.position, Quaternion.identity) as GameObject;
			particleObjects.Add(particle);
			particle.transform.parent = particles.transform;
		}
	}
	
	/// <summary>
	/// Must be started as a coroutine. It moves the effect along an arc 3 units above the walker
	/// positions over about 0.25 s: t * 4 drives the Lerp from 0 to 1, and the sine term adds a
	/// height of 12 * sin((2t + 0.25)π). That height is about 8.5 at t = 0, 12 at t = 0.125 and 8.5
	/// again at t = 0.25.
	/// </summary>
	public IEnumerator PlayWalkerMoveParticle (Tile sourceTile, Tile targetTile)
	{
		Vector3 source = sourceTile.walkerTransform.position + Vector3.up * 3;
		Vector3 target = targetTile.walkerTransform.position + Vector3.up * 3;
		GameObject particle = Instantiate(moveWalker, source, Quaternion.identity) as GameObject;
		particle.transform.parent = particles.transform;
		float startTime = Time.time;

		// The loop exits on the first step past 0.25 s, so the last position set can fall just
		// short of the target.
		while (Time.time - startTime <= 0.25f)
		{
			float t = Time.time - startTime;
			particle.transform.position = Vector3.Lerp(source, target, t * 4f) + Vector3.up * Mathf.Sin((t * 2f + 0.25F) * Mathf.PI) * 12F;
			yield return new WaitForSeconds(Map.meshUpdateTime);
		}
		
		// Emission stops first and destruction waits 2 s, so particles already emitted can fade
		// out.
		particle.particleEmitter.emit = false;

		yield return new WaitForSeconds(2F);
		Destroy(particle);
	}
	
	public void PlayTileDropParticle (Tile tile)
	{
		GameObject particle = Instantiate(tileDrop, tile.position, Quaternion.identity) as GameObject;
		particleObjects.Add(particle);
		particle.transform.parent = particles.transform;
	}

	public void PlayTileCollapseParticle (Tile tile)
	{
		GameObject particle = Instantiate(tileCollapse, tile.position, Quaternion.identity) as GameObject;
		particleObjects.Add(particle);
		particle.transform.parent = particles.transform;
	}
	
	public void PlayVictoryParticle ()
	{
		Transform cameraTransform = Camera.main.transform;
		// Placed 55 units ahead of and 5 units to the right of the camera, then parented to it so
		// it stays in view as the camera moves.
		Vector3 direction = cameraTransform.position + cameraTransform.forward * 55F + cameraTransform.right * 5;
		GameObject particle = Instantiate(victory, direction, Quaternion.identity) as GameObject;
		particleObjects.Add(particle);
		particle.transform.parent = cameraTransform;
	}
	
	public void PlayCannonFireParticle (Vector3 pos, Vector3 back)
	{
		GameObject particle = Instantiate(cannonFire, pos, Quaternion.identity) as GameObject;
		particleObjects.Add(particle);
		particle.transform.parent = particles.transform;
		// Looks at pos + (pos - back), which faces directly away from back; for example, pos
		// (0,0,0) with back (0,0,-1) faces toward (0,0,1).
		particle.transform.LookAt(pos + pos - back);
	
		particle = Instantiate(cannonFireDirection, pos, Quaternion.identity) as GameObject;
		particleObjects.Add(particle);
		particle.transform.parent = particles.transform;
		particle.transform.LookAt(pos + pos - back);
	}

	public void PlayCannonHitParticle (Vector3 pos)
	{
		GameObject particle = Instantiate(cannonHit, pos, Quaternion.identity) as GameObject;
		particleObjects.Add(particle);
		particle.transform.parent = particles.transform;
	}
}
