/*
 * Xunit tests drive a loaded scene through its director and level, then check tilemap cells,
 * object positions and counts. Most tests start from Play.Load and let a frame run with
 * Play.Frames before they check anything. The patrol test instead builds its objects by hand on
 * Play.Empty and raises the level shift itself through GameEvents. Tests of random draws repeat
 * the same call many times and assert only on ranges, shares or the distinct results.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

public class LevelTests
{
    static TileBase Tile(Scene s, int x, int y) => s.Ground.GetTile(new Vector3Int(x, y, 0));

    [Fact]
    public void EachExitStampsTheNextRoomBelowAndShiftsTheLevel()
    {
        Scene s = Play.Load();
        Play.Frames(1);
        // The starting room: columns -7 to 6, rows 0 to -9, its exit cell cleared under the exit trigger.
        Assert.Equal(new BoundsInt(new(-7, -9, 0), new(14, 10, 1)), s.Ground.cellBounds);
        Transform exit = s.Objects("Exit").Single();
        Assert.Equal(new Vector3(2, -9, 0), exit.position);
        Assert.Null(Tile(s, 2, -9));

        // The old exit at (2, -9), moved by (-2, 10), lands at (0, 1), the cleared cell checked
        // below. The start room then spans rows 1 to 10 and the new room rows 0 to -7, which gives
        // the height of 18.
        s.Director.ExitRoom();
        // The level moved so that the next room's entrance lies at (0, 0), under the old exit.
        Assert.Equal(Vector3.zero, s.Objects("Entrance").Single().position);
        Assert.Null(Tile(s, 0, 0));
        Assert.Null(Tile(s, 0, 1));
        Assert.Equal(Scene.Tiles['#'], Tile(s, -1, 1));
        // The exit trigger moved to the new room's bottom row, its cell cleared.
        Assert.Equal(-7f, exit.position.y);
        Assert.Null(s.Ground.GetTile(Vector3Int.RoundToInt(exit.position)));
        Assert.Equal(10 + 8, s.Ground.cellBounds.size.y);

        s.Director.ExitRoom();
        s.Director.ExitRoom();
        Play.Frames(1);
        // Only the rooms before and at the last exit stay, with their objects, above the new room.
        Assert.Equal(8 + 8 + 8, s.Ground.cellBounds.size.y);
        Assert.All(s.RoomObjects.Cast<Transform>(), t => Assert.True(s.Ground.cellBounds.Contains(Vector3Int.RoundToInt(t.position))));
    }

    [Fact]
    public void AMirroredRoomIsFlippedWithItsCoupleSwapped()
    {
        Scene s = Play.Load();
        // A mirror-set tile past the slope room's right wall, under camera bounds widened over it.
        TileBase marker = ScriptableObject.CreateInstance<TileBase>();
        s.Rooms[2].Ground.SetTile(new Vector3Int(8, -1, 0), marker);
        s.Rooms[2].CameraBounds = new(new(-7, -7, 0), new(16, 8, 1));
        TileBaseSet set = ScriptableObject.CreateInstance<TileBaseSet>();
        set.Set = new[] { marker };
        set.Couples = new[] { new TileBaseSet.TileBaseCouple { A = Scene.Tiles['/'], B = Scene.Tiles['\\'] } };
        // With DontRepeatCount 0, the single listed room can be drawn again on every exit.
        s.Level.Set("RandomRooms", new[] { s.Rooms[2] }).Set("DontRepeatCount", 0).Set("MirrorTileSet", set);
        Play.Frames(1);
        s.Director.EnterRoom();
        s.Director.EnterRoom();

        // The slope room's '/' at local (-6, -2) lands at (-3, -2); mirrored, as '\' at (3, -2).
        bool mirrored = false;
        // Mirroring is drawn at random, so up to ten exits are tried, and each must give either
        // the plain or the mirrored placement.
        for (int i = 0; i < 10 && !mirrored; i++)
        {
            s.Director.ExitRoom();
            mirrored = Tile(s, 3, -2) == Scene.Tiles['\\'];
            Assert.True(mirrored || Tile(s, -3, -2) == Scene.Tiles['/']);
        }
        Assert.True(mirrored);
        // Mirroring within columns -7 to 8 sends local x to 1 - x, and this room then shifts by -4
        // in x. The marker's 8 becomes -7 and then -11, the slope's -6 becomes 7 and then 3, and
        // the bounds' start -7 maps back to -7 and then -11.
        Assert.Equal(Scene.Tiles['/'], Tile(s, -5, -5));
        Assert.Equal(Scene.Tiles['#'], Tile(s, -9, -1));
        Assert.Equal(new Vector3(-7, -7, 0), s.Objects("Exit").Single().position);
        Transform blade = s.Objects("Blade").Single(b => b.position.y < 0);
        Assert.Equal(new Vector3(-4.5f, -2.5f, 0), blade.position);
        Assert.Equal(330f, blade.eulerAngles.z, 3);

        // The set tile, mirrored to the start of its row, stays in that row; the camera's and the
        // level's bounds are mirrored with the room, so the next shift keeps the tile.
        Assert.Equal(marker, Tile(s, -11, -1));
        Assert.Equal(-11, s.Objects("Camera bounds").Last().GetComponent<CameraBounds>().Bounds.position.x);
        s.Director.ExitRoom();
        // The next exit shifts by (7, 8), so -11 + 7 = -4 and -1 + 8 = 7.
        Assert.Equal(marker, Tile(s, -4, 7));
    }

    [Fact]
    public void HazardsStayWithinTheBudgetAndDepthAndHurt()
    {
        Scene s = Play.Load();
        Play.Frames(1);
        // The newest room's hazards are the room objects below row 0 that carry a
        // DifficultyObject.
        DifficultyObject[] NewHazards() => s.RoomObjects.Cast<Transform>().Where(t => t.position.y < 0)
            .Select(t => t.GetComponent<DifficultyObject>()).Where(d => d != null).ToArray();

        for (int i = 0; i < 12; i++)
        {
            s.Director.ExitRoom();
            DifficultyObject[] hazards = NewHazards();
            Assert.InRange(hazards.Sum(h => h.Cost), 1, s.Director.Difficulty);
            // The player entered no room, so nothing that needs depth shows.
            Assert.DoesNotContain(hazards, h => h.MinDepth > 0);
        }

        Vector3 hazard = NewHazards()[0].transform.position;
        // s.Place is called half a unit below the first hazard, and one frame later exactly two
        // hearts must still be enabled.
        s.Place(hazard.x, hazard.y - 0.5f);
        Play.Frames(1);
        Assert.Equal(2, s.Hearts.Count(h => h.enabled));

        // With a budget of 0, no hazard can be paid for, so the next room gets none.
        s.Director.Difficulty = 0;
        s.Director.ExitRoom();
        Assert.Empty(NewHazards());
    }

    [Fact]
    public void NoRoomRepeatsWithinTheRepeatLog()
    {
        Scene s = Play.Load();
        Play.Frames(1);
        Room[] picks = Enumerable.Range(0, 30).Select(_ => s.Level.RandomRoom).ToArray();
        // From the third pick on, each must differ from the two picks before it, which is a log of
        // two rooms.
        for (int i = 2; i < picks.Length; i++)
        {
            Assert.DoesNotContain(picks[i], new[] { picks[i - 1], picks[i - 2] });
        }

        // No more rooms than the log holds: the picks run out.
        s.Level.Set("RandomRooms", s.Rooms.Take(2).ToArray());
        // With two rooms and a log of two, the third draw finds every room logged and must throw.
        Assert.Throws<Exception>(() => { for (int i = 0; i < 3; i++) { _ = s.Level.RandomRoom; } });
    }

    [Fact]
    public void PatrolFollowsAShiftAndAMirrorAndRoomObjectsShift()
    {
        Play.Empty();
        GameObject parent = new("Room Objects");
        parent.AddComponent<RoomObjectManager>();
        GameObject saw = new("Saw"), rock = new("Rock");
        saw.transform.SetParent(parent.transform);
        rock.transform.SetParent(parent.transform);
        rock.transform.position = new Vector2(5, 5);
        PatrolLine patrol = saw.AddComponent<PatrolLine>();
        MirrorRotation blade = rock.AddComponent<MirrorRotation>();
        rock.transform.rotation = Quaternion.AngleAxis(30f, Vector3.forward);

        GameEvents.OnLevelShift(new Vector2Int(1, 2));
        Play.Frames(1);
        Assert.Equal(new Vector3(6, 7, 0), rock.transform.position);
        // Patrol from (-1, 0) to (1, 0) around its shifted origin (1, 2).
        Assert.Equal(0f, saw.transform.position.x, 2);
        Assert.Equal(2f, saw.transform.position.y, 3);

        patrol.Mirror();
        blade.Mirror();
        Play.Frames(1);
        // Mirroring swaps the patrol's ends, so after a frame the saw sits at the other end, 1 + 1
        // = 2. The rock's 30 degrees become 360 - 30.
        Assert.Equal(2f, saw.transform.position.x, 2);
        Assert.Equal(330f, rock.transform.eulerAngles.z, 3);
    }

    [Fact]
    public void SpawnLinePointsStepAlongTheTurnedLine()
    {
        Play.Load();
        GameObject line = new("Spawn Line");
        line.transform.position = new Vector2(1, 1);
        line.transform.rotation = Quaternion.AngleAxis(90f, Vector3.forward);
        SpawnLine spawn = line.AddComponent<SpawnLine>();
        spawn.Width = 4;

        // Turned 90 degrees, a step k along the line's own x lands at (1, 1 + k), and Width 4
        // gives k from -2 to 1, so y runs from -1 to 2. Points are scaled by 10 and rounded so
        // they compare exactly.
        var points = Enumerable.Range(0, 200).Select(_ => spawn.GetRandomPoint()).Select(p => (Mathf.RoundToInt(p.x * 10), Mathf.RoundToInt(p.y * 10)));
        Assert.Equal(new[] { (10, -10), (10, 0), (10, 10), (10, 20) }, points.Distinct().OrderBy(p => p.Item2));
    }

    [Fact]
    public void TemplateDrawsByWeightWithEachVariantsOffsetOrNothing()
    {
        Play.Load();
        TemplateObject template = new GameObject("Spot").AddComponent<TemplateObject>();
        GameObject light = new("Light"), heavy = new("Heavy");
        template.Variants = new[] { new ObjectVariant { Weight = 1, Prefab = light, Offset = new(1, 0) }, new ObjectVariant { Weight = 3, Prefab = heavy, Offset = new(0, 1) } };

        // Weights 1 and 3 give the heavy prefab 3 of every 4 draws, 0.75, and over 4000 draws its
        // share must land within 0.03 of that.
        var draws = Enumerable.Range(0, 4000).Select(_ => (prefab: template.GetRandomVariant(out Vector2 offset), offset)).ToList();
        Assert.InRange(draws.Count(d => d.prefab == heavy) / 4000f, 0.72f, 0.78f);
        Assert.All(draws, d => Assert.Equal(d.prefab == light ? new Vector2(1, 0) : new Vector2(0, 1), d.offset));

        // A stay-empty chance of 100 makes every draw give null.
        template.StayEmptyChance = 100;
        Assert.Null(template.GetRandomVariant(out _));
    }

    [Fact]
    public void TheFirstVariantIsPlacedWithItsOffset()
    {
        Scene s = Play.Load();
        TemplateObject spot = s.StartingRoom.Objects.GetComponentInChildren<TemplateObject>(true);
        spot.StayEmptyChance = 0;
        spot.MaxOffset = 0;
        // Weight 0 for the second variant leaves the first as the only draw, and MaxOffset 0 adds
        // no extra shift, so the coin sits exactly at the offset (0, 2).
        spot.Variants = new[] { spot.Variants[0] with { Weight = 1, Offset = new(0, 2) }, spot.Variants[1] with { Weight = 0 } };
        Play.Frames(1);
        Assert.Equal(spot.transform.position + new Vector3(0, 2, 0), s.Objects("Coin").Single().position);
    }
}
