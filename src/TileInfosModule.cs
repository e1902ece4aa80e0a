/*
 * Keeps one TileInfo overlay per tile id, cloning pTileInfo under this object and forwarding text,
 * money and height updates to the clones. Setters ignore unknown ids, except setTileInfoPos, which
 * creates the overlay on first use. Each update re-projects that one overlay, and positionInfos
 * re-projects all of them, as after a camera move.
 */
using UnityEngine;
using System.Collections.Generic;

public class TileInfosModule : MonoBehaviour 
{
	public UnityEngine.GameObject pTileInfo;
	public UnityEngine.Camera rendererCam;
	
	public UnityEngine.GameObject pFlyingMoney;
	
	private Dictionary<int, TileInfo> dTileInfos;
	
	void Awake ()
	{
		dTileInfos = new Dictionary<int, TileInfo>();
		// Sets the camera that every TileInfo projects from, so this Awake must run before any
		// overlay is positioned.
		TileInfo.mainCam = UnityEngine.Camera.mainCamera;
	}
	
	public void addTileInfo(int tileId, Vector3 tilePosition, Vector3 walkerPosition, Vector3 shellPosition)
	{

		UnityEngine.GameObject infoClone = Instantiate(pTileInfo) as UnityEngine.GameObject;
		infoClone.transform.parent = gameObject.transform;
		
		TileInfo tileInfo = infoClone.GetComponent<TileInfo>();
		tileInfo.renderCam = rendererCam;
		tileInfo.setTilePositions(tilePosition, walkerPosition, shellPosition);
		tileInfo.positionInfos();

		// Dictionary.Add throws on a tile id that already has an overlay; setTileInfoPos checks
		// for the id first.
		dTileInfos.Add(tileId, tileInfo);
	}
	
	public void setTileInfoPos(int tileId, Vector3 tilePosition, Vector3 walkerPosition, Vector3 shellPosition)
	{
		if(!dTileInfos.ContainsKey(tileId))
			addTileInfo(tileId, tilePosition, walkerPosition, shellPosition);
		
		dTileInfos[tileId].setTilePositions(tilePosition, walkerPosition, shellPosition);
		dTileInfos[tileId].positionInfos();
	}
	
	public void setShellInfo(int tileId, string info)
	{
		setShellInfo(tileId, info, false);
	}
	
	public void setShellInfo(int tileId, string info, bool isPulse)
	{
		if(dTileInfos.ContainsKey(tileId))
		{
			dTileInfos[tileId].setShellInfo(info, isPulse);
			dTileInfos[tileId].positionInfos();
		}
	}
	
	public void setWalkerInfo(int tileId, string info, bool isMaxed, bool isRed)
	{
		setWalkerInfo(tileId, info, false, isMaxed, isRed);
	}
	
	public void setWalkerInfo(int tileId, string info, bool isPulse, bool isMaxed, bool isRed)
	{
		if(dTileInfos.ContainsKey(tileId))
		{

			dTileInfos[tileId].setWalkerInfo(info, isPulse, isMaxed, isRed);
			dTileInfos[tileId].positionInfos();
		}
	}
	
	public void removeInfo(int tileId)
	{
		if(dTileInfos.ContainsKey(tileId))
		{
			// Destroys the overlay object before dropping its entry.
			UnityEngine.Object.Destroy(dTileInfos[tileId].gameObject);
			dTileInfos.Remove(tileId);
		}
	}
	
	public void addFlyingMoney(int tileId, int amount)
	{
		if(dTileInfos.ContainsKey(tileId))
		{
			dTileInfos[tileId].addFlyingMoney(amount, pFlyingMoney);
			dTileInfos[tileId].positionInfos();
		}
	}

	public void setTileHeight(int tileId, int tileHeight)
	{
		if(dTileInfos.ContainsKey(tileId))
		{
			dTileInfos[tileId].setTileHeight(tileHeight);
		}
	}
	
	public void positionInfos()
	{
		foreach(TileInfo info in dTileInfos.Values)
		{
			info.LookAtCam();
		}
	}
	
	public void onCamNodeMoved()
	{
		positionInfos();
	}
}
