/*
 * Moves every direct child by the level-shift offset, keeping room objects aligned with the tiles
 * when the generator shifts the level.
 */
using UnityEngine;

public class RoomObjectManager : MonoBehaviour
{
    private void OnEnable()
    {
        GameEvents.OnLevelShift += OnLevelShift;
    }


    private void OnDisable()
    {
        GameEvents.OnLevelShift -= OnLevelShift;
    }


    private void OnLevelShift(Vector2Int offset)
    {
        // pick up level shift event and adjust positions
        foreach (Transform child in transform)
        {
            child.position += (Vector3Int)offset;
        }
    }
}
