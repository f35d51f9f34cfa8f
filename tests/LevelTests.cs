/*
 * Checks the moving level pieces. Each one is built in an empty scene, time is advanced in fixed
 * steps, and positions, rotations, scales and velocities are compared with values worked out from
 * the piece's settings. The pieces are straight movers, a conveyor that carries its children,
 * rotating and aiming objects, a random-velocity spark, a Podoboo on a curve, a looping path
 * follower, player-pushed walls with bounds, a timed spawner and a ball that launches after a
 * delay.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LevelTests : GameScene
{
    [Fact]
    public void LevelPiecesMove()
    {
        Mover block = null, tilted = null;
        GameObject crate = null, saw = null, turret = null, spark = null, podoboo = null;
        Animator belt = null;
        EngineLoop.LoadScene(() =>
        {
            block = Add<Mover>(Make("Block", 0, 5), m => m.Speed = 2);
            tilted = Add<Mover>(Make("Tilted"), m => { m.Speed = 2; m.transform.rotation = Quaternion.Euler(0, 0, 90); });
            var conveyor = Make("Conveyor", 10, 0);
            belt = Add<Animator>(conveyor);
            Add<MoveChildren>(conveyor, m => m.Speed = new Vector3(-4, 0, 0));
            crate = Make("Crate", 10, 1);
            crate.transform.parent = conveyor.transform;
            saw = Make("Saw");
            Add<Rotator>(saw, r => r.AngularMomentum = -90);
            turret = Make("Turret", 0, 1);
            Add<LookAt>(turret, l => { l.Target = crate.transform; l.TrackingSpeed = 1000; });
            spark = Make("Spark");
            Add<Rigidbody2D>(spark);
            Add<RandomVelocity>(spark, r => { r.rStart = new Vector3(1, 0, 0); r.rEnd = new Vector3(1, 2, 0); });
            podoboo = Make("Podoboo");
            Add<Podoboo>(podoboo, p => { p.Offset = new Vector3(0, 4, 0); p.Curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0)); p.AnimationTime = 2; });
        });
        Run(0.5f);
        // Speed 2 for 0.5 s moves the block 1 unit down, from y 5 to 4.
        Assert.Equal(new Vector3(0, 4, 0), block.transform.position);
        // Rotated 90° about z, the same downward move points along +x and ends at (1, 0, 0).
        Near(new Vector3(1, 0, 0), tilted.transform.position);
        // Speed −4 along x for 0.5 s carries the child crate 2 units left, from 10 to 8, and the
        // belt's animator speed is expected to be 2.
        Assert.Equal(new Vector3(8, 1, 0), crate.transform.position);
        Assert.Equal(2, belt.speed);
        // −90° a second for 0.5 s gives −45°, which reads back as 315.
        Assert.Equal(360 - 45, saw.transform.rotation.eulerAngles.z, 1);
        // TrackingSpeed 1000 lets the turret at (0, 1) fully face the crate at (8, 1), expected as
        // z 270.
        Assert.Equal(270, turret.transform.rotation.eulerAngles.z, 1);
        // Both velocity ends have x = 1 and gravity acts only on y, so after 0.5 s the x position
        // is half the x velocity.
        Assert.Equal(spark.transform.position.x * 2, spark.GetComponent<Rigidbody2D>().velocity.x, 3);
        // At 0.5 s the Podoboo is still unflipped. At 1 s, halfway through AnimationTime 2, the
        // curve's peak key of 1 places it the full 4-unit offset away with y scale −1.
        Assert.Equal(Vector3.one, podoboo.transform.localScale);
        Run(0.5f);
        Assert.Equal(4, podoboo.transform.position.magnitude, 1);
        Assert.Equal(-1, podoboo.transform.localScale.y);
    }

    [Fact]
    public void PathFollowerFindsItsSegmentAndDelta()
    {
        PathFollower platform = null, atOrigin = null;
        void Path(PathFollower p)
        {
            // Segments of 3 and 4, plus the 5-unit way back to the start, make the 12-unit loop
            // asserted below.
            p.Offsets = new List<Vector3> { Vector3.zero, new Vector3(3, 0, 0), new Vector3(3, 4, 0) };
            p.reverseScaleX = new List<bool> { false, true };
            p.Speed = 6;
        }
        EngineLoop.LoadScene(() => { platform = Add<PathFollower>(Make("Platform", 1, 1), Path); atOrigin = Add<PathFollower>(Make("AtOrigin"), Path); });
        // Speed 6 for 1 s covers 6 units: 3 along the first segment and 3 of the 4 of the second,
        // giving index 1 and delta 0.75. Added to each start, that gives (4, 4) and (3, 3).
        Run(1);
        Assert.Equal(12, platform.pathLength, 3);
        Assert.Equal(1, platform.point.index);
        Assert.Equal(0.75f, platform.point.delta, 2);
        Near(new Vector3(4, 4, 0), platform.transform.position);
        Near(new Vector3(3, 3, 0), atOrigin.transform.position);
        // reverseScaleX[1] is true, so the second segment flips the x scale.
        Assert.Equal(-1, platform.transform.localScale.x);
        // At 2.5 s the 15 units travelled are 3 past one full loop, which puts each follower at
        // the first corner (3, 0) from its start, with x scale back to 1.
        Run(1.5f);
        Near(new Vector3(4, 1, 0), platform.transform.position);
        Near(new Vector3(3, 0, 0), atOrigin.transform.position);
        Assert.Equal(1, platform.transform.localScale.x);
    }

    [Theory]
    [InlineData(2, true, 1, 2)]
    [InlineData(2, true, -1, -2)]
    [InlineData(2, false, -1, 0)]
    [InlineData(-3, true, -1, -3)]
    [InlineData(-3, true, 1, 0)]
    public void MoveableWallStaysInItsBounds(float bound, bool fromCenter, float push, float expected)
    {
        PlayerMoveableWall wall = null;
        EngineLoop.LoadScene(() =>
        {
            Controls();
            wall = Add<PlayerMoveableWall>(Make("Wall", 5, 5), w => { w.MoveVert = true; w.Bounds = new Vector3(0, bound, 0); w.FromCenter = fromCenter; });
        });
        // Holding for 2 s reaches the limit in every case. Bound 2 from the centre allows ±2, and
        // without FromCenter the wall cannot go below its start. Bound −3 from the centre allows
        // down to −3 but nothing above the start.
        Hold(push > 0 ? KeyCode.UpArrow : KeyCode.DownArrow, 2);
        Assert.Equal(new Vector3(5, 5 + expected, 0), wall.transform.position);
    }

    [Fact]
    public void HorizontalWallFollowsTheHorizontalAxis()
    {
        PlayerMoveableWall wall = null;
        EngineLoop.LoadScene(() =>
        {
            Controls();
            wall = Add<PlayerMoveableWall>(Make("Wall", 5, 5), w => { w.MoveHoriz = true; w.Bounds = new Vector3(2, 0, 0); });
        });
        // Up arrow leaves a horizontal-only wall alone, and left arrow moves it to its 2-unit
        // bound at x 3.
        Hold(KeyCode.UpArrow, 1);
        Hold(KeyCode.LeftArrow, 2);
        Assert.Equal(new Vector3(3, 5, 0), wall.transform.position);
    }

    [Fact]
    public void SpawnerSpawnsOnItsCooldownAndCopiesLiveTheirTime()
    {
        Spawner spawner = null;
        EngineLoop.LoadScene(() =>
        {
            var drop = GameObject.Prefab("Drop");
            Add<DestroyAfter>(drop, d => d.Seconds = 1.5f).OnDeath.AddListener(() => Debug.Log("drop gone"));
            spawner = Add<Spawner>(Make("Spawner", 2, 3), s => { s.Prefab = drop; s.Cooldown = 1; s.InitialWait = 0.5f; });
        });
        // InitialWait is 0.5, so there is nothing at 0.4 s and one drop at 0.6 s, at the spawner's
        // position.
        Run(0.4f);
        Assert.Empty(Object.FindObjectsOfType<DestroyAfter>());
        Run(0.2f);
        var first = Object.FindObjectOfType<DestroyAfter>();
        Assert.Equal(new Vector3(2, 3, 0), first.transform.position);
        // At 1.7 s a second drop, spawned 1 s after the first, has joined it. At 2.1 s the first
        // has passed its 1.5 s life, logged its death and been destroyed, and Unity's equality
        // reports it as null.
        Run(1.1f);
        Assert.Equal(2, Object.FindObjectsOfType<DestroyAfter>().Length);
        Run(0.4f);
        Assert.Contains("drop gone", Support.Logs);
        Assert.True(first == null);
        // Disables and re-enables the spawner. 0.4 s later only the second drop remains, so no new
        // drop has appeared.
        spawner.enabled = false;
        spawner.enabled = true;
        Run(0.4f);
        Assert.Single(Object.FindObjectsOfType<DestroyAfter>());
    }

    [Fact]
    public void PongBallLaunchesAfterFiveSecondsAndWakesGremlins()
    {
        PongBall ball = null;
        EngineLoop.LoadScene(() =>
        {
            ball = Add<PongBall>(Make("Ball"));
            Add<Rigidbody2D>(ball.gameObject);
            Add<CircleCollider2D>(ball.gameObject);
            foreach (var x in new[] { -3f, 3f })
            {
                // Two tall Gremlin-tagged boxes at x ±3, each with a Spark spawner attached to it.
                var gremlin = Make("Gremlin", x, 0, 0, "Gremlin");
                Box(gremlin, 0.5f, 10);
                Add<Spawner>(gremlin, s => { s.Prefab = GameObject.Prefab("Spark"); s.AttachToParent = true; });
            }
            var mover = Make("Falling", 0, -3);
            Box(mover, 0.5f, 0.5f, true);
            Add<Mover>(mover, m => m.DestroyOnCollision = true);
        });
        // The ball has no velocity at 4.9 s, and by 5.1 s it moves at speed 6.
        Run(4.9f);
        Assert.Equal(Vector2.zero, ball.GetComponent<Rigidbody2D>().velocity);
        Run(0.2f);
        Assert.Equal(6, ball.GetComponent<Rigidbody2D>().velocity.magnitude, 3);
        // After one more second a spawner is still in place and there is exactly one spark clone.
        Run(1);
        Assert.NotNull(GameObject.FindObjectOfType<Spawner>());
        Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "Spark(Clone)");
    }
}
