/*
 * Builds the game world in code as Unity would load it from a scene: it names layers 8 to 11,
 * fills in every component under an inactive scene root and an inactive prefab root, then
 * activates the scene root so Awake and OnEnable run on finished objects. MakeRoom turns each text
 * grid into a Room prefab, and these prefabs, the trigger prefabs and the scene tilemaps reach the
 * LevelGenerator through Set. The player's controller and weapon hold the same input actions that
 * Host sets. Load registers Build for build index 0, so each load makes a new Scene as Current,
 * while the static Tiles outlive reloads.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

/// <summary>
/// The game's scene, prefabs and project settings, as Unity's scene and asset files would hold them.
/// Rooms are drawn as text: rows from y = 0 downwards, columns centred on x = 0. '#' ground, '~' liquid,
/// '/' and '\' a mirror couple, 'E' entrance, 'X' exit, 'o' a coin spot, hazards '^' spikes, 'p' a
/// patrolling saw and 'r' a turned blade.
/// </summary>
public class Scene
{
    /// <summary>
    /// Replaced by every load, which also destroys the objects of the earlier Scene, so only
    /// Current should be used.
    /// </summary>
    public static Scene Current;

    // Tiles are assets, shared by every load of the scene; each is named by its character.
    public static readonly Dictionary<char, TileBase> Tiles = "#~/\\".ToDictionary(c => c, c =>
    {
        // The keys are exactly '#', '~', '/' and '\\'. MakeRoom maps 'E' and 'X' to '#' before its
        // lookup, so every character it paints is present.
        TileBase tile = ScriptableObject.CreateInstance<TileBase>();
        tile.name = c.ToString();
        return tile;
    });

    static readonly string[] StartRoom =
    {
        "##############",
        "#............#",
        "#............#",
        "#............#",
        "#............#",
        "#.......##...#",
        "#............#",
        "#............#",
        "#.o..........#",
        "#########X####",
    };
    static readonly string[] CaveRoom =
    {
        "######E#######",
        "#............#",
        "#..o......o..#",
        "#...####.....#",
        "#............#",
        "#.^.......p..#",
        "####......####",
        "#####X########",
    };
    static readonly string[] PoolRoom =
    {
        "#######E######",
        "#............#",
        "#............#",
        "#~~~~~~#.....#",
        "#~~~~~~#..o..#",
        "#~~~~~~#.....#",
        "#~~~~~~#..^..#",
        "##########X###",
    };
    static readonly string[] SlopeRoom =
    {
        "####E#########",
        "#............#",
        "#/...........#",
        "##/......r...#",
        "###/.........#",
        "#.....o..\\...#",
        "#...^...##\\..#",
        "###########X##",
    };

    public Camera Camera;
    public Director Director;
    public LevelGenerator Level;
    public Tilemap Ground, Liquid;
    public Transform RoomObjects;
    public Room StartingRoom;
    public Room[] Rooms;
    public PlayerController Player;
    public PlayerWeapon Weapon;
    public SpriteRenderer PlayerSprite, WeaponSprite;
    public TMP_Text Coins, Depth, BestCoins, BestDepth;
    public CanvasGroup Health;
    public Image[] Hearts;
    public ParallaxLayer Parallax;
    public Dictionary<string, InputAction> Actions;

    GameObject _coin;

    /// <summary>
    /// Registers the scene as build index 0 and loads it; a load builds a new Current.
    /// </summary>
    public static Scene Load()
    {
        SceneManager.Register(0, () => Current = new Scene().Build());
        SceneManager.LoadScene(0);
        return Current;
    }

    Scene Build()
    {
        // The names are written before any NameToLayer call below; the Ground tilemap, the
        // player's masks and Marker's PlayerPrimary mask all look them up.
        string[] layers = LayerMask.Names;
        (layers[8], layers[9], layers[10], layers[11]) = ("Ground", "PlayerPrimary", "PlayerSecondary", "CameraBounds");

        // Inspector values are set while the scene is inactive, then it wakes as a loaded scene does.
        GameObject scene = new("Scene"), prefabs = new("Prefabs");
        // The prefabs root is never activated, so the room and trigger prefabs under it never get
        // Awake; only their clones placed elsewhere do.
        scene.SetActive(false);
        prefabs.SetActive(false);

        Camera = Add<Camera>(scene, "Main Camera", new(0, -5));
        Camera.orthographicSize = 8;
        // The Director must exist before the markers below, because their events hold delegates
        // bound to this instance.
        Director = Add<Director>(scene, "Director");
        Director.Difficulty = 2;
        Director.HazardToEnemyRatio = 1f;
        Director.ModifierToEnemyRatio = 0f;
        Director.MaxHealth = 3;

        // _coin must be set before MakeRoom, which copies it into each coin spot's variants. Coins
        // and the entrance are once-only; the exit is not.
        _coin = Marker(prefabs, "Coin", default, 0.5f, Director.CollectCoin, true);
        GameObject entrance = Marker(prefabs, "Entrance", default, 1f, Director.EnterRoom, true);
        GameObject exit = Marker(prefabs, "Exit", default, 1f, Director.ExitRoom, false);
        // These are one-unit boxes shifted by half a unit, so with the marker at a cell's
        // lower-left corner the box covers exactly that cell.
        entrance.GetComponent<BoxCollider2D>().offset = exit.GetComponent<BoxCollider2D>().offset = new(0.5f, 0.5f);
        StartingRoom = MakeRoom(prefabs, "Start", StartRoom, false);
        Rooms = new[] { MakeRoom(prefabs, "Cave", CaveRoom, false), MakeRoom(prefabs, "Pool", PoolRoom, false), MakeRoom(prefabs, "Slope", SlopeRoom, true) };

        GameObject level = Child(scene, "Level", default);
        Tilemap background = Add<Tilemap>(level, "Background"), foreground = Add<Tilemap>(level, "Foreground");
        Ground = Add<Tilemap>(level, "Ground");
        Ground.gameObject.layer = LayerMask.NameToLayer("Ground");
        Ground.gameObject.AddComponent<TilemapCollider2D>();
        Liquid = Add<Tilemap>(level, "Liquid");
        Liquid.gameObject.layer = LayerMask.NameToLayer("Water");
        Liquid.gameObject.AddComponent<TilemapCollider2D>().isTrigger = true;
        RoomObjects = Add<RoomObjectManager>(level, "Room Objects").transform;
        TileBaseSet mirrorSet = ScriptableObject.CreateInstance<TileBaseSet>();
        mirrorSet.Set = new TileBase[0];
        mirrorSet.Couples = new[] { new TileBaseSet.TileBaseCouple { A = Tiles['/'], B = Tiles['\\'] } };
        // Set writes fields by name through reflection and throws MissingFieldException for an
        // unknown name, so these strings must match LevelGenerator's fields.
        Level = level.AddComponent<LevelGenerator>().Set("StartingRoom", StartingRoom).Set("RandomRooms", Rooms)
            .Set("Background", background).Set("Ground", Ground).Set("Liquid", Liquid).Set("Foreground", foreground)
            .Set("MirrorTileSet", mirrorSet).Set("RoomObjectsParent", RoomObjects)
            .Set("EntranceTrigger", entrance).Set("ExitTrigger", exit);

        BuildPlayer(scene);

        GameObject hud = Child(scene, "HUD", default);
        Coins = Add<TMP_Text>(hud, "Coins");
        hud.AddComponent<CoinCounter>().Set("Label", Coins);
        Depth = Add<TMP_Text>(hud, "Depth");
        hud.AddComponent<DepthCounter>().Set("Label", Depth);
        Health = Add<CanvasGroup>(hud, "Health");
        Hearts = Enumerable.Range(1, 3).Select(i => Add<Image>(Health.gameObject, "Heart " + i)).ToArray();
        Health.gameObject.AddComponent<Healthbar>().Set("Group", Health).Set("Icons", Hearts);
        GameObject hub = Child(scene, "Hub", new(0, 3));
        BestCoins = Add<TMP_Text>(hub, "Best Coins");
        BestDepth = Add<TMP_Text>(hub, "Best Depth");
        hub.AddComponent<PlayerHub>().Set("CoinLabel", BestCoins).Set("DepthLabel", BestDepth);
        Parallax = Add<ParallaxLayer>(scene, "Parallax", new(0, -5));

        // Waking walks the tree in child order, and each behaviour gets Awake then OnEnable. The
        // Director, the second child, therefore sets Director.Instance before the level, player
        // and HUD wake; Start waits for the first Engine.Frame.
        scene.SetActive(true);
        return this;
    }

    void BuildPlayer(GameObject scene)
    {
        GameObject player = Child(scene, "Player", new(-3, -8));
        player.AddComponent<Rigidbody2D>().gravityScale = 0f;
        CircleCollider2D swim = player.AddComponent<CircleCollider2D>();
        swim.radius = 0.4f;
        swim.offset = new(0, 0.4f);
        swim.enabled = false;
        player.AddComponent<BulletCollider2D>().Size = new(0.8f, 1.6f);
        PlayerSprite = player.AddComponent<SpriteRenderer>();
        // The keys are the lowercase words Host accepts, and the values are actions named in
        // capitals. An action ignores Host's values until it is enabled.
        Actions = new[] { "Move", "Jump", "Fire", "Restart" }.ToDictionary(n => n.ToLower(), n => new InputAction(n));

        Player = player.AddComponent<PlayerController>().Set("Restart", Actions["restart"]);
        Player.Move = Actions["move"];
        Player.Jump = Actions["jump"];
        Player.Sprite = PlayerSprite;
        // Frames advance by deltaTime times clip speed: at 0.02 a frame, Run at speed 10 moves 0.2
        // of a sprite per frame, so each of its 4 sprites shows for 5 frames. Of these three
        // clips, only Run has an idle sprite.
        Player.Animator = Animator(player, PlayerSprite, Clip("Run", 10, 4, "Idle"), Clip("Jump", 1, 1), Clip("Swim", 6, 2));
        // This is a bit mask, not an index: Ground at layer 8 gives 1 << 8 = 256.
        int ground = 1 << LayerMask.NameToLayer("Ground");
        // Offsets are from the player's origin. The ground check sits at the feet with coyote time
        // 0.1, the only nonzero one; the top check is at 1.6, the side checks at ±0.45 across the
        // body and the ledge checks high on each side.
        Player.Ground = Check(player, "Ground Check", new(0, 0), new(0.6f, 0.1f), ground, 0.1f);
        Player.Top = Check(player, "Top Check", new(0, 1.6f), new(0.6f, 0.1f), ground, 0f);
        Player.Left = Check(player, "Left Check", new(-0.45f, 0.6f), new(0.2f, 0.8f), ground, 0f);
        Player.Right = Check(player, "Right Check", new(0.45f, 0.6f), new(0.2f, 0.8f), ground, 0f);
        Player.LeftLedge = Check(player, "Left Ledge Check", new(-0.45f, 1.4f), new(0.2f, 0.3f), ground, 0f);
        Player.RightLedge = Check(player, "Right Ledge Check", new(0.45f, 1.4f), new(0.2f, 0.3f), ground, 0f);
        // No box size is given, because the check becomes a circle of radius 0.3 right after.
        Player.Water = Check(player, "Water Check", new(0, 0.8f), default, 1 << LayerMask.NameToLayer("Water"), 0f);
        Player.Water.Type = ObstacleCheck.CheckType.Circle;
        Player.Water.CircleRadius = 0.3f;

        GameObject weapon = Child(player, "Weapon", new(0, 0.8f));
        WeaponSprite = weapon.AddComponent<SpriteRenderer>();
        WeaponSprite.sprite = new Sprite("Gun");
        // The Gun sprite is set beforehand because the animator draws nothing before its first
        // Play; the fire clip is 3 sprites at 12 per second.
        Weapon = weapon.AddComponent<PlayerWeapon>().Set("Animator", Animator(weapon, WeaponSprite, Clip("Fire", 12, 3)))
            .Set("Sprite", WeaponSprite).Set("Fire", Actions["fire"]);
    }

    /// <summary>
    /// Row y and column x become cell (x - width/2, -y). A 14-wide room spans x = -7 to 6, and the
    /// start room's 'X' in row 9, column 9 lands at (2, -9).
    /// </summary>
    Room MakeRoom(GameObject prefabs, string name, string[] rows, bool allowMirror)
    {
        Room room = Add<Room>(prefabs, name);
        room.BackGround = Add<Tilemap>(room.gameObject, "Background");
        room.Ground = Add<Tilemap>(room.gameObject, "Ground");
        room.Liquid = Add<Tilemap>(room.gameObject, "Liquid");
        room.Foreground = Add<Tilemap>(room.gameObject, "Foreground");
        room.Objects = Child(room.gameObject, "Objects", default).transform;
        room.Hazards = Child(room.gameObject, "Hazards", default).transform;
        room.Zones = Child(room.gameObject, "Zones", default).transform;
        room.AllowMirror = allowMirror;

        List<Vector2Int> entrances = new(), exits = new();
        int width = rows[0].Length;
        for (int y = 0; y < rows.Length; y++)
        {
            for (int x = 0; x < width; x++)
            {
                char c = rows[y][x];
                Vector2Int cell = new(x - width / 2, -y);
                Vector2 centre = cell + new Vector2(0.5f, 0.5f);
                (c == 'E' ? entrances : c == 'X' ? exits : null)?.Add(cell);
                if ("#/\\EX".Contains(c))
                {
                    room.Ground.SetTile((Vector3Int)cell, Tiles[c is 'E' or 'X' ? '#' : c]);
                }
                else if (c == '~')
                {
                    room.Liquid.SetTile((Vector3Int)cell, Tiles[c]);
                }
                else if (c == 'o')
                {
                    TemplateObject spot = Add<TemplateObject>(room.Objects.gameObject, "Coin Spot", centre);
                    spot.StayEmptyChance = 20;
                    spot.MaxOffset = 4;
                    spot.Variants = new[] { new ObjectVariant { Weight = 3, Prefab = _coin }, new ObjectVariant { Weight = 1, Prefab = _coin, Offset = new(0, 1) } };
                }
                else if ("^pr".Contains(c))
                {
                    // Hazards are triggers that are not once-only and call DamagePlayer, 0.8 wide
                    // to fit inside their cell. The name is only a label, since Show finds hazards
                    // by their DifficultyObject.
                    GameObject hazard = Marker(room.Hazards.gameObject, c == '^' ? "Spikes" : c == 'p' ? "Saw" : "Blade", centre, 0.8f, Director.DamagePlayer, false);
                    DifficultyObject difficulty = hazard.AddComponent<DifficultyObject>();
                    if (c == 'p')
                    {
                        // Saws cost 2; spikes and blades keep the default Cost 1.
                        difficulty.Cost = 2;
                        hazard.AddComponent<PatrolLine>();
                    }
                    if (c == 'r')
                    {
                        difficulty.MinDepth = 2;
                        hazard.AddComponent<MirrorRotation>();
                        hazard.transform.rotation = Quaternion.AngleAxis(30f, Vector3.forward);
                    }
                }
            }
        }
        room.Entrances = entrances.ToArray();
        room.Exits = exits.ToArray();
        // The bounds have min (-width/2, 1 - rows) and size width by rows, so the 10-row start
        // room gives min (-7, -9) and size (14, 10), covering rows 0 to -9.
        room.CameraBounds = new(new(-width / 2, 1 - rows.Length, 0), new(width, rows.Length, 1));
        return room;
    }

    // A trigger that the player's primary collider sets off.
    static GameObject Marker(GameObject parent, string name, Vector2 position, float size, UnityAction onEnter, bool once)
    {
        GameObject marker = Child(parent, name, position);
        BoxCollider2D box = marker.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new(size, size);
        // Each marker gets its own event with one listener. A copy made by Instantiate keeps the
        // same event object, so every coin still calls this Director.
        UnityEvent enter = new();
        enter.AddListener(onEnter);
        Trigger trigger = marker.AddComponent<Trigger>().Set("Mask", (LayerMask)(1 << LayerMask.NameToLayer("PlayerPrimary"))).Set("OnTriggerEnter", enter);
        trigger.Once = once;
        trigger.Active = true;
        return marker;
    }

    static ObstacleCheck Check(GameObject player, string name, Vector2 position, Vector2 size, int mask, float coyoteTime)
    {
        ObstacleCheck check = Add<ObstacleCheck>(player, name, position);
        check.Type = ObstacleCheck.CheckType.Box;
        check.BoxSize = size;
        check.Mask = mask;
        check.CoyoteTime = coyoteTime;
        return check;
    }

    // A clip of blank placeholder sprites named after it, with idle sprites where idle is given.
    static SimpleSpriteAnimationData Clip(string name, float speed, int frames, string idle = null) => new()
    {
        Name = name,
        Speed = speed,
        Sprites = Enumerable.Range(0, frames).Select(i => new Sprite(name + i)).ToArray(),
        IdleSprites = idle == null ? new Sprite[0] : new[] { new Sprite(idle) },
    };

    /// <summary>
    /// The clip names given here are what Play looks up. An unknown name gives index -1, and the
    /// animator then stops changing the sprite.
    /// </summary>
    static SimpleSpriteAnimator Animator(GameObject owner, SpriteRenderer renderer, params SimpleSpriteAnimationData[] clips) =>
        owner.AddComponent<SimpleSpriteAnimator>().Set("Renderer", renderer).Set("Animations", clips);

    /// <summary>
    /// The child is parented before any component is added. As a root it would be active, and a
    /// behaviour added there would Awake at once with its fields unset.
    /// </summary>
    static GameObject Child(GameObject parent, string name, Vector2 position)
    {
        GameObject child = new(name);
        child.transform.SetParent(parent.transform);
        child.transform.localPosition = position;
        return child;
    }

    static T Add<T>(GameObject parent, string name, Vector2 position = default) where T : Component => Child(parent, name, position).AddComponent<T>();
}
