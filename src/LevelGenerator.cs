using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Builds the level one room at a time below the previous one, starting from StartingRoom and
/// adding a random room each time the player leaves a room.
/// </summary>
public class LevelGenerator : MonoBehaviour
{
    [Header("Rooms")]
    [SerializeField] private Room StartingRoom;
    [SerializeField] private Room[] RandomRooms;

    [Space()]
    // tilemaps
    [SerializeField] private Tilemap Background;
    [SerializeField] private Tilemap Ground;
    [SerializeField] private Tilemap Liquid;
    [SerializeField] private Tilemap Foreground;
    [SerializeField] private TileBaseSet MirrorTileSet;
    // objects
    [SerializeField] private Transform RoomObjectsParent;
    // Triggers
    [SerializeField] private GameObject EntranceTrigger;
    [SerializeField] private GameObject ExitTrigger;

    [SerializeField] private int PixelsPerUnit = 16;

    [Space()]
    [SerializeField] private bool Shift = true;
    [Space()]
    [SerializeField] private bool DrawLine = true;
    [SerializeField] private bool DrawBounds = true;
    [SerializeField] private bool DrawOrigin = true;
    [Space()]
    [SerializeField, Min(0)] private int DontRepeatCount = 2;


    /// <summary>
    /// Caps the re-rolls in RandomRoom so a short room list cannot loop forever against the repeat
    /// log.
    /// </summary>
    public const int SELECT_ROOM_ATTEMPTS = 256;
    public const int PLACEMENT_ATTEMPTS = 256;


    /// <summary>
    /// Y of the next room's top row, which goes more negative as rooms stack downward and is reset
    /// to zero by ShiftLevel.
    /// </summary>
    private int _nextRoomYPos;
    /// <summary>
    /// X where the next room's entrance must land, taken from the previous room's exit column.
    /// </summary>
    private int _nextRoomXOffset;
    private List<int> _lastRoomIndices;
    private float _pixelWidth;


    private BoundsInt _previousRoomBounds;
    private BoundsInt _currentRoomBounds;
    private BoundsInt _currentAndPreviousRoomBounds;

    private Trigger _entrance;
    private Trigger _exit;


    /// <summary>
    /// Set to an empty bounds at startup, and nothing assigns it afterward.
    /// </summary>
    public static BoundsInt CurrentRoomBounds { get; private set; } = new();


    /// <summary>
    /// Re-rolls until the index is outside the last DontRepeatCount picks, so RandomRooms needs
    /// more entries than DontRepeatCount or every attempt will hit the log.
    /// </summary>
    public Room RandomRoom
    {
        get
        {
            int index;
            int attempts = SELECT_ROOM_ATTEMPTS;
            do
            {
                index = Director.Instance.Random.Next(0, RandomRooms.Length);
                attempts--;
            } while (DontRepeatCount > 0 && _lastRoomIndices.Contains(index) && attempts > 0);

            // throw an exception if ran out of attempts
            if (DontRepeatCount > 0 && _lastRoomIndices.Contains(index))
            {
                throw new Exception($"Level generator ran out of available rooms within {SELECT_ROOM_ATTEMPTS} attempts!");
            }

            // update repeat log
            if (DontRepeatCount > 0)
            {
                // The log has a fixed length of DontRepeatCount, so dropping the oldest entry
                // keeps it a sliding window.
                _lastRoomIndices.RemoveAt(0);
                _lastRoomIndices.Add(index);
            }

            return RandomRooms[index];
        }
    }


    private void OnEnable()
    {
        // new room logic
        GameEvents.OnRoomExited += SpawnNextRoom;
    }


    private void OnDisable()
    {
        // new room logic
        GameEvents.OnRoomExited -= SpawnNextRoom;
    }


    private void Start()
    {
        // cache pixel width
        _pixelWidth = 1.0f / PixelsPerUnit;

        // initialise "don't repeat last" buffer
        _lastRoomIndices = new List<int>();
        // Fills the log with -1, which never matches a real index, so the first picks are
        // unrestricted and RemoveAt(0) always has an entry to remove.
        for (int i = 0; i < DontRepeatCount; i++)
        {
            _lastRoomIndices.Add(-1);
        }

        // clear the tilemaps
        Background.ClearAllTiles();
        Ground.ClearAllTiles();
        Liquid.ClearAllTiles();
        Foreground.ClearAllTiles();
        // remove the extra bounds
        Background.CompressBounds();
        Ground.CompressBounds();
        Liquid.CompressBounds();
        Foreground.CompressBounds();

        // spawn starting room
        SpawnRoom(StartingRoom);
    }


    private void SpawnNextRoom()
    {
        SpawnRoom(RandomRoom);
    }


    /// <summary>
    /// Populates the level with the provided room, properly decorated.
    /// </summary>
    /// <param name="room">The room to spawn into the level.</param>
    private void SpawnRoom(Room room)
    {
        // cache previous room bounds
        _previousRoomBounds = _currentRoomBounds;

        // shift the entire level and take all the tilemap and object bounds into account
        if (Shift)
        {
            ShiftLevel();
        }

        // A room is mirrored only when it allows it, on a 50% roll.
        bool mirror = room.AllowMirror && Director.Instance.Random.Next(2) == 1;

        Vector2Int entranceOffset;
        if (room.HasEntrance)
        {
            entranceOffset = room.RandomEntrance;
        }
        else
        {
            // Without an entrance the room's origin column is aligned to the previous exit.
            entranceOffset = Vector2Int.zero;
        }

        Vector2Int exitOffset = room.RandomExit;
        if (mirror)
        {
            // Mirroring cell column x across the origin gives -x - 1, not -x. For example, column
            // 3 maps to -4, because cell 3 spans 3..4 and its reflection spans -4..-3.
            entranceOffset.x = -entranceOffset.x - 1;
            exitOffset.x = -exitOffset.x - 1;
        }

        // zero out the entrance, so the rooms align
        Vector2Int roomOffset = new(_nextRoomXOffset - entranceOffset.x, _nextRoomYPos);


        // copy background
        BoundsInt backGroundBounds = CopyTiles(room.BackGround, Background, mirror, roomOffset);
        // copy ground
        BoundsInt groundBounds = CopyTiles(room.Ground, Ground, mirror, roomOffset);
        // copy liquid
        BoundsInt liquidBounds = CopyTiles(room.Liquid, Liquid, mirror, roomOffset);
        // copy foreground
        BoundsInt foregroundBounds = CopyTiles(room.Foreground, Foreground, mirror, roomOffset);

        // copy predefined objects
        PopulateWithObjects(room.Objects, RoomObjectsParent, mirror, roomOffset);

        // populate with enemies and hazards
        PopulateWithDanger(room, RoomObjectsParent, mirror, roomOffset);

        // cleanup entrance tile
        if (room.HasEntrance)
        {
            // cleanup the tile
            Ground.SetTile((Vector3Int)(roomOffset + entranceOffset), null);

            // The entrance and exit triggers are created once and then moved to each new room, so
            // only one of each exists.
            if (_entrance == null)
            {
                // spawn trigger relative to roomOffset
                _entrance = Instantiate(EntranceTrigger, (Vector3Int)(roomOffset + entranceOffset), Quaternion.identity, RoomObjectsParent).GetComponent<Trigger>();
            }
            else
            {
                _entrance.transform.position = (Vector3Int)(roomOffset + entranceOffset);
            }
            _entrance.Active = true;
        }

        // cleanup exit tile
        Ground.SetTile((Vector3Int)(roomOffset + exitOffset), null);

        // The exit is never activated here, so its Active state comes from the prefab or from the
        // trigger's own events.
        if (_exit == null)
        {
            // spawn trigger relative to roomOffset
            _exit = Instantiate(ExitTrigger, (Vector3Int)(roomOffset + exitOffset), Quaternion.identity, RoomObjectsParent).GetComponent<Trigger>();
        }
        else
        {
            _exit.transform.position = (Vector3Int)(roomOffset + exitOffset);
        }

        // cache next room offset
        BoundsInt bounds = Helper.Encapsulate(backGroundBounds, groundBounds, liquidBounds, foregroundBounds);
        // Uses the height of the union of all four layers, so the next room starts directly below
        // the tallest layer.
        _nextRoomYPos -= bounds.size.y;
        _nextRoomXOffset = roomOffset.x + exitOffset.x;


        // create camera bounds
        AddCameraBounds(room, mirror, roomOffset);


        // cache current room bounds
        _currentRoomBounds = bounds;
        // Encapsulate returns room-local bounds, so they are mirrored as CopyTiles stamps them and
        // moved into level space here.
        _currentRoomBounds.position += (Vector3Int)roomOffset;
        if (mirror)
        {
            _currentRoomBounds.position -= new Vector3Int(Mathf.FloorToInt(2 * bounds.center.x), 0, 0);
        }
        // cache current and previous room bounds
        _currentAndPreviousRoomBounds = Helper.Encapsulate(_previousRoomBounds, _currentRoomBounds);
    }


    /// <summary>
    /// Shifts the entire level bottom left by an amount equal to the offset to the next room. Also shifts all objects onscreen.
    /// </summary>
    private void ShiftLevel()
    {
        // next offset is expected to be negative!!!
        Vector2Int shiftOffset = new(-_nextRoomXOffset, -_nextRoomYPos);

        // shift all relevant tiles
        ShiftTilemapSelection(Background, _currentAndPreviousRoomBounds, shiftOffset);
        // Each call clears the whole tilemap, so only tiles inside _currentAndPreviousRoomBounds
        // survive a shift.
        ShiftTilemapSelection(Ground, _currentAndPreviousRoomBounds, shiftOffset);
        ShiftTilemapSelection(Liquid, _currentAndPreviousRoomBounds, shiftOffset);
        ShiftTilemapSelection(Foreground, _currentAndPreviousRoomBounds, shiftOffset);

        // fix up bounds
        _nextRoomXOffset = 0;
        _nextRoomYPos = 0;

        // move bounds
        _previousRoomBounds.position += (Vector3Int)shiftOffset;
        _currentRoomBounds.position += (Vector3Int)shiftOffset;
        _currentAndPreviousRoomBounds.position += (Vector3Int)shiftOffset;

        // shift objects, despawn out of bounds
        GameEvents.OnLevelShift?.Invoke(shiftOffset);
        foreach (Transform child in RoomObjectsParent)
        {
            if (!_currentAndPreviousRoomBounds.Contains(Vector3Int.RoundToInt(child.position)))
            {
                Destroy(child.gameObject);
            }
        }
    }


    private void ShiftTilemapSelection(Tilemap tileMap, BoundsInt selection, Vector2Int offset)
    {
        // cache tiles
        TileBase[] tiles = tileMap.GetTilesBlock(selection);
        // clear cached tiles
        tileMap.ClearAllTiles();
        // remove extra bounds
        tileMap.CompressBounds();

        // shift selection
        BoundsInt newSelection = selection;
        newSelection.position += (Vector3Int)offset;

        // set tiles back at new location
        tileMap.SetTilesBlock(newSelection, tiles);
    }


    /// <summary>
    /// Returns the source bounds in room-local coordinates, unshifted, so callers still have to add
    /// roomOffset.
    /// </summary>
    private BoundsInt CopyTiles(Tilemap source, Tilemap target, bool mirror, Vector2Int roomOffset)
    {
        BoundsInt unshiftedBounds = source.cellBounds;
        TileBase[] tiles = source.GetTilesBlock(unshiftedBounds);

        if (mirror)
        {
            // mirror tiles
            // for each row
            int width = source.cellBounds.size.x;
            // GetTilesBlock returns tiles row-major with x varying fastest, so reversing each
            // width-long run flips the block horizontally.
            for (int i = 0, height = source.cellBounds.size.y; i < height; i++)
            {
                // from start to end, flip in position
                int start = i * width;
                System.Array.Reverse(tiles, start, width);
            }

            // find mirrored collider tiles that must be moved
            List<int> indices = new();
            for (int i = 0; i < tiles.Length; i++)
            {
                // Tiles in MirrorTileSet.Set shift one cell left after the flip to stay aligned.
                // The test uses the tile as it was before the swap to its paired tile.
                if (MirrorTileSet.Contains(tiles[i]))
                {
                    indices.Add(i);
                }

                TileBase otherTile = MirrorTileSet.GetOther(tiles[i]);
                if (otherTile != null)
                {
                    tiles[i] = otherTile;
                }
            }

            // clean old locations and move relocate new
            foreach (int index in indices)
            {
                // A tile at the start of a row has no cell to its left in the block, so it stays.
                if (index % width == 0)
                {
                    continue;
                }
                TileBase tile = tiles[index];
                tiles[index] = null;
                tiles[index - 1] = tile;
            }
        }

        // offset bounds
        BoundsInt shiftedBounds = unshiftedBounds;
        shiftedBounds.position += (Vector3Int)roomOffset;
        if (mirror)
        {
            // Reflects the block around x = 0. For example, with position.x 0 and size 4, the
            // center is 2 and the block moves to x = -4, covering -4..-1.
            shiftedBounds.position -= new Vector3Int(Mathf.FloorToInt(2 * unshiftedBounds.center.x), 0, 0);
        }

        // stamp tilemap
        target.SetTilesBlock(shiftedBounds, tiles);

        return unshiftedBounds;
    }


    private void PopulateWithObjects(Transform objects, Transform parent, bool mirror, Vector2Int roomOffset)
    {
        foreach (Transform child in objects)
        {
            // Inactive children in a room's Objects are treated as disabled placements and are
            // skipped.
            if (child.gameObject.activeSelf)
            {
                // handle the reference and template objects
                TemplateObject template = child.GetComponent<TemplateObject>();
                if (template != null)
                {
                    InstantiateTemplate(template, parent, mirror, roomOffset);
                }
                else
                {
                    // handle the regular prefabbed objects (broccoli spawns)
                    InstantiatePrefab(child.gameObject, parent, mirror, roomOffset);
                }
            }
        }
    }


    /// <summary>
    /// Only the hazard budget is spent here. Enemy and modifier budgets are computed but not used.
    /// </summary>
    private void PopulateWithDanger(Room room, Transform parent, bool mirror, Vector2Int roomOffset)
    {
        // skip this step entirely if difficulty is set to zero
        if (Director.Instance.Difficulty == 0)
        {
            return;
        }

        // compute difficulty budget
        CalculateBudgets(room, Director.Instance.Difficulty, out int hazardBudget, out int enemyBudget, out int modBudget);
        // place hazards
        hazardBudget = PlaceHazards(room, mirror, roomOffset, hazardBudget, out int hazardsPlaced);
    }


    private GameObject InstantiateTemplate(TemplateObject template, Transform parent, bool mirror, Vector2Int roomOffset)
    {
        // get variant
        GameObject instance = template.GetRandomVariant(out Vector2 offset);
        if (instance == null)
        {
            return null;
        }

        // get placement data
        // forget about rotation lol
        Vector2 position = template.transform.position;
        position += offset;

        if (mirror)
        {
            // Reflects across the room origin. Tile columns use -x - 1, but objects use plain -x
            // because positions are continuous.
            position.x = -position.x;
        }
        position += roomOffset;

        // randomness
        if (template.MaxOffset > 0)
        {
            // The integer roll is in pixels and is converted to world units, so the jitter lies in
            // [-MaxOffset, MaxOffset) pixels.
            position.x += Director.Instance.Random.Next(-template.MaxOffset, template.MaxOffset) * _pixelWidth;
        }

        // instantiate
        GameObject instanceObject = Instantiate(instance, position, instance.transform.rotation, parent);
        if (mirror)
        {
            MirrorInstance(instanceObject);
        }

        return instanceObject;
    }


    private GameObject InstantiatePrefab(GameObject prefab, Transform parent, bool mirror, Vector2Int roomOffset)
    {
        // get placement data
        Vector2 position = prefab.transform.position;
        if (mirror)
        {
            position.x = -position.x;
        }
        position += roomOffset;

        GameObject instance = Instantiate(prefab, position, prefab.transform.rotation, parent);
        if (mirror)
        {
            MirrorInstance(instance);
        }

        return instance;
    }


    private static void MirrorInstance(GameObject instance)
    {
        // mirror
        foreach (IMirrorable mirrorable in instance.GetComponentsInChildren<IMirrorable>())
        {
            mirrorable.Mirror();
        }
    }


    /// <summary>
    /// Splits the director's difficulty among hazards first, then enemies, then modifiers. With
    /// total 10, a hazard ratio of 0.3 and a modifier ratio of 0.2, the split is hazards 3, enemies
    /// 6, mods 1, remainder 0.
    /// </summary>
    private int CalculateBudgets(Room room, int totalBudget, out int hazardBudget, out int enemyBudget, out int modBudget)
    {
        // budget of 0 for the director signifies a peacefull playthrough
        // start with the hazards, due to environmental constraints
        hazardBudget = 0;
        if (!room.DisableHazards)
        {
            // compute hazard budget, which is everything that cannot be allocated to enemies
            hazardBudget = room.DisableEnemies ? totalBudget : Mathf.RoundToInt(totalBudget * Director.Instance.HazardToEnemyRatio);
            totalBudget -= hazardBudget;
        }

        // allocate excess to enemies
        enemyBudget = modBudget = 0;
        if (!room.DisableEnemies)
        {
            // total rest is enemy budget
            enemyBudget = totalBudget;
            totalBudget -= enemyBudget;

            // determine mod budget
            modBudget = room.DisableModifiers ? 0 : Mathf.RoundToInt(enemyBudget * Director.Instance.ModifierToEnemyRatio);

            // remainder is enemy budget
            enemyBudget -= modBudget;
        }

        // returns the remainder, should ideally be 0
        return totalBudget;
    }


    /// <summary>
    /// Populates the room with hazards according to its hazard transform and provided budet budget.
    /// </summary>
    /// <param name="room">Room base to use.</param>
    /// <param name="roomOffset">Position offset for elements in this room.</param>
    /// <param name="hazardBudget">Budget to populate the field with.</param>
    /// <returns>Remainder of budget, should be 0 if done correctly.</returns>
    private int PlaceHazards(Room room, bool mirror, Vector2Int roomOffset, int hazardBudget, out int hazardsPlaced)
    {
        // zero or negative budget
        hazardsPlaced = 0;

        // placed elements indices
        List<int> indices = new();

        // emergency brake
        int brakeLock = PLACEMENT_ATTEMPTS;

        // try placing til budget is out
        int nextCheapest = 0;
        // Stops once no unplaced hazard is cheap enough. Each hazard is placed at most once per
        // room because of the indices list.
        while (hazardBudget > 0 && nextCheapest <= hazardBudget && brakeLock > 0)
        {
            // flag to check if an element was placed in this particular iteration
            bool placed = false;

            // get an element of provided budget, excluding already placed elements
            DifficultyObject target = GetRandomHazard(room.Hazards, hazardBudget, indices, out int index, out nextCheapest);
            if (target != null)
            {
                // reduce budget by cost
                hazardBudget -= target.Cost;

                // confirm placement
                indices.Add(index);

                // spawn action
                // spawn template
                TemplateObject template = target.GetComponent<TemplateObject>();
                if (template != null)
                {
                    InstantiateTemplate(template, RoomObjectsParent, mirror, roomOffset);
                }
                else
                {
                    // spawn prefab
                    InstantiatePrefab(target.gameObject, RoomObjectsParent, mirror, roomOffset);
                }

                // add to placements
                hazardsPlaced++;

                // iteration succesful
                placed = true;
            }

            // prevent infinite loops
            if (!placed)
            {
                // Only failed iterations use up the brake, and success always reduces the budget,
                // so the loop terminates.
                brakeLock--;
            }

        }

        // notify when the placement failed
        if (brakeLock <= 0)
        {
            Debug.LogWarning($"Failed to populate room '{room.name}' with hazards within {PLACEMENT_ATTEMPTS} attempts!");
        }

        return hazardBudget;
    }


    /// <summary>
    /// Finds a random hazard configuration of the provided cost for obvious placement purposes.
    /// </summary>
    /// <param name="budgetLeft">Budget to check the cost against.</param>
    /// <param name="placedIndices">List of already placed indices.</param>
    /// <param name="index">Index of the underlying hazard, for purposes such as placed indices list.</param>
    /// <param name="nextCheapest">Next hazard element with the lowest cost that is not placed.</param>
    /// <returns>A random hazard element in this object group whose cost does not exceed the target budget.
    /// Null if no such element can be found.</returns>
    private DifficultyObject GetRandomHazard(Transform hazards, int budgetLeft, List<int> placedIndices, out int index, out int nextCheapest)
    {
        // no hazard
        index = -1;
        // Stays int.MaxValue when every child is already placed, which ends the placement loop.
        nextCheapest = int.MaxValue;

        // list of all available, non overindulgent indices
        List<int> indices = new();
        for (int i = 0; i < hazards.childCount; i++)
        {
            // exclude already placed elements
            if (placedIndices.Contains(i))
            {
                continue;
            }

            // assuming about 50 children/units max per var, this realistically shouldn't be an issue...
            DifficultyObject dif = hazards.GetChild(i).GetComponent<DifficultyObject>();
            // determine next cheapest index (which cannot be placed due to depth constraints)
            nextCheapest = Mathf.Min(nextCheapest, dif.Cost);

            // elements cannot be used when they are overly expensive or if they are not unlocked
            if (dif.MinDepth > Director.Instance.Depth || dif.Cost > budgetLeft)
            {
                continue;
            }

            // some elements may be disabled
            if (!dif.gameObject.activeSelf)
            {
                continue;
            }

            // add element
            indices.Add(i);
        }

        // no hazard could be afforded
        if (indices.Count == 0)
        {
            return null;
        }

        // get random index
        int number = Director.Instance.Random.Next(0, indices.Count);
        index = indices[number];

        // get element data from hazard transform
        return hazards.GetChild(index).GetComponent<DifficultyObject>();
    }


    /// <summary>
    /// Creates a collider used to show the camera bounds of a room. It also allows the camera director to recongize the room enter and exit.
    /// </summary>
    /// <param name="room">Room to map out the confiner for.</param>
    /// <param name="roomOffset">Offset from 0, 0, which can happen when negative x offset is used.</param>
    private void AddCameraBounds(Room room, bool mirror, Vector2Int roomOffset)
    {
        // create new object
        GameObject bounds = new("Camera bounds");
        bounds.transform.SetParent(RoomObjectsParent);
        bounds.layer = LayerMask.NameToLayer("CameraBounds");

        // add camera bounds component
        CameraBounds boundsObject = bounds.AddComponent<CameraBounds>();
        // Copies the room's camera rect into level space, mirrored as the room's tiles are.
        boundsObject.Bounds = new(room.CameraBounds.position + (Vector3Int)roomOffset, room.CameraBounds.size);
        if (mirror)
        {
            boundsObject.Bounds.position -= new Vector3Int(Mathf.FloorToInt(2 * room.CameraBounds.center.x), 0, 0);
        }
        // The component is added only as a data holder for the bounds; the collider is what lets
        // room entry and exit be detected.
        boundsObject.enabled = false;
        boundsObject.DrawBounds = false;

        // add collider
        BoxCollider2D collider = bounds.AddComponent<BoxCollider2D>();
        collider.isTrigger = true;
        // BoxCollider2D offsets from the center, so half the size is added to the bounds' corner.
        collider.offset = new(boundsObject.Bounds.size.x * 0.5f + boundsObject.Bounds.position.x, boundsObject.Bounds.size.y * 0.5f + boundsObject.Bounds.position.y);
        collider.size = (Vector3)room.CameraBounds.size;
    }
}
