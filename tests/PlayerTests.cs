/*
 * Drives a 2D platformer scene through held keys and elapsed time, then checks the player's
 * movement, health, kill zone, checkpoint and wall jump by position, grounding, parenting, enabled
 * state and logged audio. Each test first calls Level, which builds ground, a listener and a
 * player whose PlayerHealth is wired to it with death and crush clips. Level then lets a tenth of
 * a second pass before any assertion runs.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests : GameScene
{
    Simple2dPlatformController player;
    PlayerHealth health;
    GameObject ground;

    /// <summary>
    /// playerY defaults to 0.5, the height a landed player is expected to rest at; a larger value
    /// such as 3 starts the player in the air.
    /// </summary>
    void Level(float playerY = 0.5f)
    {
        EngineLoop.LoadScene(() =>
        {
            Controls();
            ground = Ground();
            Add<AudioListener>(Make("Listener"));
            player = Player(0, playerY);
            health = Add<PlayerHealth>(player.gameObject, h => { h.Player = player; h.DeathSound = Clip("death"); h.CrushSound = Clip("crush"); });
        });
        Run(0.1f);
    }

    /// <summary>
    /// Deaths are read back from the log, one for each line that starts with "[audio] death".
    /// </summary>
    int Deaths => Support.Logs.Count(l => l.StartsWith("[audio] death"));

    [Fact]
    public void PlayerRunsJumpsFallsAndLands()
    {
        Level(3);
        Assert.False(player.isGrounded);
        Run(1);
        Assert.True(player.isGrounded);
        Assert.Equal(0.5f, player.transform.position.y, 2);
        Assert.Same(ground.transform, player.transform.parent);
        Hold(KeyCode.RightArrow, 1);
        Assert.InRange(player.transform.position.x, 4, 5);
        Hold(KeyCode.Space, 0.1f);
        Assert.False(player.isGrounded);
        Assert.Null(player.transform.parent);
        Assert.Contains(Support.Logs, l => l.StartsWith("[audio] jump"));
        Run(1);
        Assert.True(player.isGrounded);
    }

    [Fact]
    public void KillZoneKillsAndThePlayerRespawnsAtTheCheckpoint()
    {
        Level();
        var lava = Make("Lava", 3, 0.5f, 10);
        Box(lava, 1, 1, true);
        var zone = lava.AddComponent<KillZone>();
        // Running right from x 0 for 0.6 seconds is expected to reach the lava at x 3; a death
        // disables the controller and hides GraphicsRoot.
        Hold(KeyCode.RightArrow, 0.6f);
        Assert.False(player.enabled);
        Assert.False(player.GraphicsRoot.gameObject.activeSelf);
        // Two seconds later the player is back at the checkpoint but still disabled, and only by
        // four seconds is it enabled and visible again.
        Run(2);
        Assert.Equal(new Vector3(0, 0.5f, 0), player.transform.position);
        Assert.False(player.enabled);
        Run(2);
        Assert.True(player.enabled && player.GraphicsRoot.gameObject.activeSelf);
        zone.Activate(false);
        Hold(KeyCode.RightArrow, 0.6f);
        Assert.True(player.enabled);
        Assert.Equal(1, Deaths);
    }

    [Fact]
    public void HitsWhileDyingAreIgnored()
    {
        Level();
        // Crushed followed at once by Kill, plus a second Crushed three seconds later while the
        // player is still dying, must give one death sound and one crush sound.
        health.Crushed();
        health.Kill();
        Run(3);
        health.Crushed();
        Assert.Equal(1, Deaths);
        Assert.Single(Support.Logs, l => l.StartsWith("[audio] crush"));
    }

    [Fact]
    public void CheckpointWaitsForGroundNotTaggedDontCheckpoint()
    {
        Level();
        Input.SetKey(KeyCode.RightArrow, true);
        Hold(KeyCode.Space, 0.1f);
        Run(0.1f);
        health.SetCheckpoint();
        Run(0.1f);
        // A checkpoint requested mid-air is not taken yet, so it stays at the start, x 0; once the
        // player lands a second later, x is past 1.
        Assert.Equal(0f, health.CheckpointPosition.x);
        Run(1);
        Assert.True(health.CheckpointPosition.x > 1);
        Input.SetKey(KeyCode.RightArrow, false);
        ground.tag = "DontCheckpoint";
        health.SetCheckpoint();
        float x = health.CheckpointPosition.x;
        Hold(KeyCode.RightArrow, 0.5f);
        Assert.Equal(x, health.CheckpointPosition.x);
    }

    [Fact]
    public void WallJumpPushesAwayFromTheWallOnASecondPress()
    {
        Level();
        var wall = Make("Wall", 0.25f, 3, Walls);
        Box(wall, 0.2f, 8);
        var wallJump = Add<WallJump>(player.gameObject, w => { w.WallJumpableSurfaces = 1 << Walls; w.WallJumpForce = new Vector2(6, 8); });
        Hold(KeyCode.Space, 0.06f);
        Run(0.1f);
        float upward = player.Velocity.y;
        // The second press, made against the wall, must push the player left faster than 3 and add
        // more than 6 to the upward speed measured after the first jump.
        Hold(KeyCode.Space, 0.06f);
        Assert.True(player.Velocity.x < -3);
        Assert.True(player.Velocity.y > upward + 6);
    }
}
