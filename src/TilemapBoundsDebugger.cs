/*
 * Holds a bounds drawing toggle, color and tilemap field; no methods.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class TilemapBoundsDebugger : MonoBehaviour
{
    [SerializeField] private bool DrawBounds = true;
    [SerializeField] private Color Color;

    private Tilemap _tileMap;
}
