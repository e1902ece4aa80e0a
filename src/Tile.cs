/*
 * Holds the game state of one map cell on its GameObject: grid coordinates, owner faction, layer
 * count, building and unit flags, and references to named child transforms where props and units
 * sit. init copies the values from a TileProperty and recomputes the grid position on tutorial
 * maps. It then finds the anchor transforms by name with the recursive GetChild search. Counters
 * such as walkers and shells, and their active counterparts, are plain public fields with no logic
 * here.
 */
using UnityEngine;
 
/// <summary>
/// Class represents an element of the map. It is associated with gameobject so this class is the NGUI counterpart of the native Tile object.
/// </summary>
public class Tile : MonoBehaviour
{
    public int layers;
	public int TileIndex { get; private set; }
	public int MeshIndex { get; private set; }

	public int Column { get; private set; }
	public int Row { get; private set; }

	public int FactionIndex { get; set; }
	
	/// <summary>
	/// Maps FactionIndex 1–4 to the four factions; zero, negative or any other value falls back to
	/// Cartel, the same result as index 1.
	/// </summary>
	public Factions Faction {
		get {
			Factions faction = Factions.Cartel;
			if (FactionIndex > 0) {
				switch (FactionIndex)
				{
					case 1 : faction = Factions.Cartel; break;
					case 2 : faction = Factions.Empire; break;
					case 3 : faction = Factions.Freemen; break;
					case 4 : faction = Factions.Pirates; break;
				}
			}
			return faction;
		}
	}
	
	public bool IsCollapseTileSpotAvailable { get; set; }
	
	public int RotationCount { get; set; }

	public bool hasBarrack;
	public bool hasCannon;
	public bool hasHarvester;
	public int walkers;
	public int shells;
	
	public bool activeBarrack;
	public bool activeCannon;
	public bool activeHarvester;
	public int activeWalkers;
	public int builtWalkersInTurn;
	public int activeShells;

	public Quaternion rotation;
    public Vector3 position;
    public Vector3 lastPosition;
    
    public Transform harvesterTransform;
	public Transform cannonbarrackTransform;
	public Transform walkerTransform;
	public Transform[] flowerTransforms;
	public Transform[] plantTransforms;
	public Transform[] rockTransforms;
	public Transform[] treeTransforms;

    /// <summary>
    /// Initializes the tile with the input properties.
    /// </summary>
    public void init(TileProperty tileProperty, int meshIndex)
    {
        TileIndex = tileProperty.TileIndex;
		Column = tileProperty.Column;
		Row = tileProperty.Row;
		layers = tileProperty.Layers;
        FactionIndex = tileProperty.Faction;

        MeshIndex = meshIndex;

		// Tutorial maps derive the grid position from the tile index on a ten-column layout,
		// overriding the property's Row and Column: index 37 gives row 3, column 7.
		if (TileLoader.SelectedMapInfo is TutorialMapInfo) {
			Row = TileIndex/10;
			Column = TileIndex%10; 
		}

		harvesterTransform = GetChild(gameObject.transform, "harvester_TRANSFORM");
		cannonbarrackTransform = GetChild(gameObject.transform, "cannonbarrack_TRANSFORM");
		walkerTransform = GetChild(gameObject.transform, "walker_TRANSFORM");		
		// Each prop kind has ten numbered anchors named with a two-digit suffix from 01 to 10 and
		// stored at slots 0–9. An anchor absent from the hierarchy leaves a null slot.
		flowerTransforms = new Transform[10];
		for (int i=1; i<=10; i++)
			flowerTransforms[i-1] = GetChild(gameObject.transform, "flower_TRANSFORM" + i.ToString("D2"));
		plantTransforms = new Transform[10];
		for (int i=1; i<=10; i++)
			plantTransforms[i-1] = GetChild(gameObject.transform, "plant_TRANSFORM" + i.ToString("D2"));
		rockTransforms = new Transform[10];
		for (int i=1; i<=10; i++)
			rockTransforms[i-1] = GetChild(gameObject.transform, "rock_TRANSFORM" + i.ToString("D2"));
		treeTransforms = new Transform[10];
		for (int i=1; i<=10; i++)
			treeTransforms[i-1] = GetChild(gameObject.transform, "tree_TRANSFORM" + i.ToString("D2"));
		
		// Only a tile with no layers starts with a free collapse spot.
		IsCollapseTileSpotAvailable = (layers==0);
	}

    public void setMesh(int meshIndex, MeshCollider meshCollider)
    {
        MeshIndex = meshIndex;
    }
	
    /// <summary>
    /// Depth-first search below tile, visiting children from last to first and descending into each
    /// one before moving on. Returns the first transform whose name matches exactly, or null. The
    /// tile's own name is never compared.
    /// </summary>
    public static Transform GetChild(Transform tile, string name) 
	{
		for (int i = tile.GetChildCount() - 1; i >= 0; --i) {
			Transform child = tile.GetChild(i);
			if (child.name == name) {
				return child;
			}
			Transform found = GetChild(child, name);
			if (found != null) {
				return found;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Does nothing when either argument is null. Otherwise the copy is parented under `to` and
	/// reset to its local origin with unit scale, so the prefab's own position is discarded.
	/// </summary>
	private void AddChildTo(Transform to, Transform childPrefab) 
	{
		if (to != null && childPrefab != null) {
			Transform child = Object.Instantiate(childPrefab, Vector3.zero, Quaternion.identity) as Transform;
			child.parent = to;
			child.localPosition = Vector3.zero;
			child.localScale = new Vector3(1,1,1);
		}
	}
}
