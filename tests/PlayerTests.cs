/*
 * Drives the player through scenes loaded by Play, stepping frames either directly or through
 * Host.Run commands, and setting input actions by value. Each test checks one movement, combat or
 * trigger rule by reading the player's body velocity, position, colliders or HUD afterwards. Fall
 * measures one frame's change of vertical speed, so -0.2 means gravity alone acted and any other
 * value means something else changed the speed that frame.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests
{
    // The change of vertical speed over one frame: gravity alone takes 0.2.
    static float Fall(Scene s)
    {
        float before = s.Body().velocity.y;
        Play.Frames(1);
        return s.Body().velocity.y - before;
    }

    [Fact]
    public void WalksUpToTopSpeedAndStopsAtAWall()
    {
        Scene s = Play.Load();
        Host.Run("frames 1");
        s.Place(1f, -8f);
        Assert.True(Host.Run("press move -1"));
        Host.Run("frames 10");
        // Speed grows by 0.12 per frame, so 10 frames give -1.2. Fifty more would give -7.2, so -6
        // shows the cap, which is reached at frame 50.
        Assert.Equal(-1.2f, s.Body().velocity.x, 3);
        Host.Run("frames 50");
        Assert.Equal(-6f, s.Body().velocity.x, 3);
        // Moving left flips the sprite.
        Assert.True(s.PlayerSprite.flipX);

        Host.Run("frames 100");
        // After 160 frames of holding left, the wall has stopped the body at x -5.6.
        Assert.Equal(0f, s.Body().velocity.x);
        Assert.Equal(-5.6f, s.Player.transform.position.x, 3);
        Assert.Contains("coins 0 depth 0 hearts 3 health bar alpha 1", Host.Show(s));
        // Run returns false for a frame count that is not a number and for an action name that
        // does not exist.
        Assert.False(Host.Run("frames many"));
        Assert.False(Host.Run("press fly"));
    }

    [Fact]
    public void JumpsOnlyFromTheGroundAndTheCeilingCutsTheBoost()
    {
        Scene s = Play.Load();
        Play.Frames(20);
        s.Actions["jump"].Set(1f);
        // The jump sets vertical speed at once to sqrt(2 × JumpHeight × Gravity), the speed that
        // rises exactly JumpHeight under Gravity.
        Assert.Equal(Mathf.Sqrt(2f * s.Player.JumpHeight * s.Player.Gravity), s.Body().velocity.y, 3);
        // While jump is held, the first frame after the jump changes speed by -0.18 rather than
        // gravity's -0.2.
        Assert.Equal(-0.18f, Fall(s), 3);

        Play.Frames(20);
        float rising = s.Body().velocity.y;
        s.Actions["jump"].Set(0f);
        s.Actions["jump"].Set(1f);
        // Releasing and pressing again in the air gives no second jump: the speed is unchanged,
        // and the next frame is gravity alone.
        Assert.Equal(rising, s.Body().velocity.y);
        Assert.Equal(-0.2f, Fall(s), 3);

        // Under the start room's platform the boost ends at the bump, though jump stays held.
        s.Actions["jump"].Set(0f);
        Play.Frames(150);
        s.Place(1.5f, -8f);
        Play.Frames(20);
        s.Actions["jump"].Set(1f);
        Play.Frames(15);
        Assert.True(s.Player.transform.position.y > -7f);
        Assert.Equal(-0.2f, Fall(s), 3);
    }

    [Fact]
    public void SwimsInLiquidAndLeavesItWithAPush()
    {
        Scene s = Play.Load();
        Play.Frames(1);
        // Fills a 6 by 4 block of liquid tiles, x -6 to -1 and y -8 to -5, around the point where
        // the player is placed.
        for (int x = -6; x < 0; x++)
        {
            for (int y = -8; y < -4; y++) { s.Liquid.SetTile(new Vector3Int(x, y, 0), Scene.Tiles['~']); }
        }
        Collider2D[] colliders = s.Player.gameObject.GetComponentsInChildren<Collider2D>();
        s.Place(-3f, -6.5f);
        Play.Frames(8);

        Assert.True(s.Player.IsSwimming);
        Assert.Equal(s.Player.SwimmingDrag, s.Body().drag);
        // While swimming, only the first collider found is enabled; leaving the liquid turns it
        // off and the other two back on.
        Assert.Equal(new[] { true, false, false }, colliders.Select(c => c.enabled));

        s.Actions["jump"].Set(1f);
        // Holds jump until the player leaves the liquid, giving up after 300 frames so a failing
        // test cannot loop forever.
        for (int i = 0; i < 300 && s.Player.IsSwimming; i++) { Play.Frames(1); }
        Play.Frames(1);
        Assert.False(s.Player.IsSwimming);
        // One frame after the exit, the push is left minus one frame of gravity, 0.2.
        Assert.Equal(s.Player.SwimmingJumpForce - 0.2f, s.Body().velocity.y, 3);
        Assert.Equal(0f, s.Body().drag);
        Assert.Equal(new[] { false, true, true }, colliders.Select(c => c.enabled));
    }

    [Fact]
    public void BulletColliderIsABoxUnderACircleOnTwoLayers()
    {
        Scene s = Play.Load();
        BoxCollider2D box = s.Player.GetComponentInChildren<BoxCollider2D>();
        // Index 1 takes the second CircleCollider2D in the hierarchy.
        CircleCollider2D circle = s.Player.gameObject.GetComponentsInChildren<CircleCollider2D>()[1];
        // Size (0.8, 1.6): a box 1.2 high from the feet, and a circle of radius 0.4 centred on its top edge.
        Assert.Equal(("PlayerPrimary", "PlayerSecondary"), (LayerMask.Names[box.gameObject.layer], LayerMask.Names[circle.gameObject.layer]));
        // Vector2 formats with two decimals, so the string compares sizes and offsets to 0.01.
        Assert.Equal("(0.80, 1.20) (0.00, 0.60) 0.40 (0.00, 1.20)", $"{box.size} {box.offset} {circle.radius:F2} {circle.offset}");
    }

    [Fact]
    public void LedgeClimbHoldsThePlayerWhereOnlyTheLowerBodyMeetsAWall()
    {
        Scene s = Play.Load();
        Play.Frames(1);
        s.Place(-5.6f, -4f);
        // With the whole wall at x -7 beside the player, it falls by gravity as usual.
        Play.Frames(2);
        Assert.Equal(-0.2f, Fall(s), 3);

        // Removing the wall tiles at y -3 to -1 leaves only the lower body against the wall, and
        // the ledge hold stops the fall, so the change is 0.
        for (int y = -3; y < 0; y++) { s.Ground.SetTile(new Vector3Int(-7, y, 0), null); }
        s.Place(-5.6f, -4f);
        Play.Frames(2);
        Assert.Equal(0f, Fall(s), 3);
    }

    [Fact]
    public void GroundStaysHitForTheCoyoteTime()
    {
        Scene s = Play.Load();
        Play.Frames(2);
        Assert.True(s.Player.Grounded);
        // Once the player is placed in the air, Grounded stays true for the next 3 frames and is
        // false by the 8th.
        s.Place(-3f, -5.5f);
        Play.Frames(3);
        Assert.True(s.Player.Grounded);
        Play.Frames(5);
        Assert.False(s.Player.Grounded);
    }

    [Fact]
    public void WeaponAimsKicksAwayCoolsDownAndRestsWhenInactive()
    {
        Scene s = Play.Load();
        Play.Frames(20);
        // The weapon is at (-3, -7.2); the mouse straight below it, at world (-3, -13).
        Host.Run("mouse 230 0");
        Play.Frames(1);
        // Aiming straight down gives a z angle of 270.
        Assert.Equal(270f, s.Weapon.transform.eulerAngles.z, 1);
        s.Actions["fire"].Set(1f);
        // Firing pushes the body opposite to the aim, here 10 upward, within the same Set call.
        Assert.Equal(10f, s.Body().velocity.y, 3);

        s.Actions["fire"].Set(0f);
        s.Body().velocity = Vector2.zero;
        s.Actions["fire"].Set(1f);
        // A second shot at once is refused by the cooldown; after 55 frames a shot kicks again.
        Assert.Equal(0f, s.Body().velocity.y);

        Play.Frames(55);
        s.Actions["fire"].Set(0f);
        s.Body().velocity = Vector2.zero;
        s.Actions["fire"].Set(1f);
        Assert.Equal(10f, s.Body().velocity.y, 3);

        // Three hits end the run, and the inactive weapon neither kicks nor follows the mouse,
        // keeping its 270 angle.
        for (int i = 0; i < 3; i++) { s.Director.DamagePlayer(); }
        Play.Frames(55);
        Host.Run("mouse 640 480");
        s.Actions["fire"].Set(0f);
        s.Body().velocity = Vector2.zero;
        s.Actions["fire"].Set(1f);
        Play.Frames(1);
        Assert.True(s.Body().velocity.y <= 0f);
        Assert.Equal(270f, s.Weapon.transform.eulerAngles.z, 1);
    }

    [Fact]
    public void TriggersHeedTheirMaskAndOnce()
    {
        Scene s = Play.Load(2);
        Play.Frames(1);
        Transform coin = s.Objects("Coin").Single();
        // A body on the Default layer is not in the coin's mask.
        GameObject probe = new("Probe");
        probe.AddComponent<Rigidbody2D>().gravityScale = 0f;
        probe.AddComponent<BoxCollider2D>();
        probe.transform.position = coin.position;
        Play.Frames(1);
        Assert.Equal("0", s.Coins.text);

        // Entering, leaving and re-entering the coin counts it once.
        s.Place(coin.position.x, coin.position.y - 0.5f);
        Play.Frames(1);
        s.Place(coin.position.x + 3f, -8f);
        Play.Frames(1);
        s.Place(coin.position.x, coin.position.y - 0.5f);
        Play.Frames(1);
        Assert.Equal("1", s.Coins.text);
    }

    [Fact]
    public void ParallaxLayerFollowsTheMouse()
    {
        Scene s = Play.Load();
        Host.Run("mouse 640 240");
        Play.Frames(300);
        Assert.Equal("(1.00, -5.00)", s.Parallax.transform.position.ToString());
    }
}
