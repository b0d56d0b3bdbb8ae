/*
 * Describes one room template: tile layers, object and hazard groups, camera rect and entrance and
 * exit cells, which the level generator stamps into the level, mirrored when AllowMirror permits.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class Room : MonoBehaviour
{
    [Header("Camera")]
    public BoundsInt CameraBounds;

    [Header("Visual")]
    public Tilemap BackGround;
    public Tilemap Ground;
    public Tilemap Liquid;
    public Tilemap Foreground;
    public Transform Objects;
    public Transform Hazards;
    public Transform Zones;

    [Space]
    public Vector2Int[] Entrances;
    public Vector2Int[] Exits;
    public bool AllowMirror;
    public bool DisableEnemies;
    public bool DisableModifiers;
    public bool DisableHazards;


    [Header("Difficulty")]
    public int EnemyLimit = 12;


    [Space]
    public bool DrawCameraBounds = true;
    public bool DrawEntrancesAndExits = true;
    public bool DrawTilemapBounds;
    private static Color FirstBoundsColor = Color.magenta;
    private static Color SecondBoundsColor = Color.yellow;


    /// <summary>
    /// Without entrances the generator uses entrance offset zero and places no entrance trigger.
    /// </summary>
    public bool HasEntrance { get => Entrances != null && Entrances.Length > 0; }


    public Vector2Int RandomEntrance { get => Entrances[Director.Instance.Random.Next(0, Entrances.Length)]; }


    public Vector2Int RandomExit { get => Exits[Director.Instance.Random.Next(0, Exits.Length)]; }


    private void OnValidate()
    {
        // visual aid: camera bounds dimensions must be at least 1x1
        if (CameraBounds.size.x < 1)
        {
            // E.g. size (0, 5, 1) becomes (1, 5, 1); z is kept.
            CameraBounds.size = new(1, CameraBounds.size.y, CameraBounds.size.z);
        }
        if (CameraBounds.size.y < 1)
        {
            CameraBounds.size = new(CameraBounds.size.x, 1, CameraBounds.size.z);
        }
    }
}
