/*
 * Checks the run's course through the Director and the HUD: its start, coins and room changes, the
 * loss of the last heart, and restart. Scene.Current is compared with the loaded scene to show
 * that restart replaced it. The last test checks the sprite animator on its own object in an empty
 * scene, reading the shown sprite after each frame.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class RunTests
{
    [Fact]
    public void StartResetsTheHudTurnsControlsOnAndShowsTheBests()
    {
        Scene s = Play.Load();
        // These are set after Load, which clears PlayerPrefs, and before the first frame, where
        // the start of the run reads them.
        PlayerPrefs.SetInt("BestCoins", 4);
        PlayerPrefs.SetInt("BestDepth", 2);
        // Before the first frame the health bar is hidden; the start makes it opaque.
        Assert.Equal(0f, s.Health.alpha);

        Play.Frames(1);

        Assert.Equal(("0", "0"), (s.Coins.text, s.Depth.text));
        Assert.All(s.Hearts, h => Assert.True(h.enabled));
        Assert.Equal(1f, s.Health.alpha);
        Assert.True(s.Player.Active && s.Weapon.Active);
        Assert.Equal(("4", "2"), (s.BestCoins.text, s.BestDepth.text));
    }

    [Fact]
    public void CoinAndRoomsRaiseTheLabelsAndTheExitAddsTheNextRoom()
    {
        // Seed 2 gives a start room with exactly one coin; Single fails otherwise.
        Scene s = Play.Load(2);
        Play.Frames(1);
        Transform coin = s.Objects("Coin").Single();
        s.Place(coin.position.x, coin.position.y - 0.5f);
        Play.Frames(1);
        Assert.Equal("1", s.Coins.text);

        // Over the start room's exit hole: the player falls through it into the next room.
        s.Place(2.5f, -8f);
        Play.Frames(60);

        // After 60 frames the player has dropped below y 0 into the next room, and depth reads 1.
        Assert.Equal("1", s.Depth.text);
        Assert.True(s.Player.transform.position.y < 0f);
        // In the new room's tiles, the cell at the origin is empty and its neighbour at x -1 is
        // ground.
        Assert.Null(s.Ground.GetTile(new Vector3Int(0, 0, 0)));
        Assert.NotNull(s.Ground.GetTile(new Vector3Int(-1, 0, 0)));
    }

    [Fact]
    public void TheLastHeartEndsTheRunAndKeepsTheBestsForTheNextRun()
    {
        Scene s = Play.Load();
        PlayerPrefs.SetInt("BestCoins", 5);
        Play.Frames(1);
        s.Director.CollectCoin();
        // One coin and one room: at the end the coin best stays 5 because 1 is lower, and the
        // depth best becomes 1.
        s.Director.EnterRoom();

        s.Director.DamagePlayer();
        // Each hit disables one heart, and the run goes on until the third.
        Assert.Equal(2, s.Hearts.Count(h => h.enabled));
        Assert.True(s.Player.Active);
        s.Director.DamagePlayer();
        s.Director.DamagePlayer();

        Assert.DoesNotContain(s.Hearts, h => h.enabled);
        Assert.False(s.Player.Active || s.Weapon.Active);
        Assert.Equal(0f, s.Health.alpha);
        Assert.Equal((5, 1), (PlayerPrefs.GetInt("BestCoins"), PlayerPrefs.GetInt("BestDepth")));

        // The debug restart loads the scene again, and the new run shows the bests.
        s.Actions["restart"].Set(1f);
        // Restart replaces Scene.Current during the Set call, before any frame runs.
        Assert.NotSame(s, Scene.Current);
        Play.Frames(1);
        Assert.Equal(("5", "1"), (Scene.Current.BestCoins.text, Scene.Current.BestDepth.text));
        Assert.True(Scene.Current.Player.Active);
    }

    [Fact]
    public void AnimatorStepsAtTheClipSpeedShowsIdleSpritesAndStopsAOneShotClip()
    {
        Play.Empty();
        GameObject owner = new("Animated");
        SpriteRenderer renderer = owner.AddComponent<SpriteRenderer>();
        SimpleSpriteAnimationData run = new() { Name = "Run", Speed = 25, Sprites = new[] { new Sprite("a"), new Sprite("b"), new Sprite("c") }, IdleSprites = new[] { new Sprite("idle") } };
        SimpleSpriteAnimationData shot = new() { Name = "Shot", Speed = 25, Sprites = new[] { new Sprite("x"), new Sprite("y") }, IdleSprites = new Sprite[0] };
        SimpleSpriteAnimator animator = owner.AddComponent<SimpleSpriteAnimator>().Set("Renderer", renderer).Set("Animations", new[] { run, shot });
        // Each call steps one frame and reports the sprite shown after it.
        string Frame() { Play.Frames(1); return renderer.sprite.name; }

        string Frames(int count) => string.Join(" ", Enumerable.Range(0, count).Select(_ => Frame()));

        animator.Play("Run");
        // At speed 25, four frames show a, then b twice, then c.
        Assert.Equal("a b b c", Frames(4));
        animator.Play("Run");
        // Playing the clip that is already running keeps its place, so it moves on to c.
        Assert.Equal("c", Frame());
        animator.Play("Run", true, 1, true);
        // This call restarts Run from a, and after c the clip loops back to a.
        Assert.Equal("a b b c c a", Frames(6));
        animator.Refresh(1, true);
        // Refresh with true shows the clip's idle sprite.
        Assert.Equal("idle", Frame());

        // A one-shot clip without idle sprites holds its frame while idle, and stops on its last one.
        animator.Play("Shot", false);
        animator.Refresh(1, false);
        Assert.Equal("x", Frame());
        animator.Refresh(1, true);
        // Shot has no idle sprites, so the frame x is held.
        Assert.Equal("x x", Frames(2));
        animator.Refresh(1, false);
        Assert.Equal("y y y", Frames(3));
    }
}
