/*
 * Removes its tile from the current map, if one exists, and then destroys its own GameObject.
 */
using UnityEngine;

public class SelfDestruction : MonoBehaviour
{
  public int tileIndex;

  public void SelfDestruct()
  {
    if (Map.actualMap != null)
      Map.actualMap.RemoveTile(tileIndex, transform);
    Destroy(gameObject);
  }
}
