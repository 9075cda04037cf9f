/*
 * Integration tests that boot the game in process through Play and step it frame by frame with
 * input lines. They check the hopper spawner, hopper movement, the tutorial hopper's death, the
 * rising lava with its camera shake, self-removing effects and the InputTest object. Each test
 * starts from a fresh boot via StartAs, ToSelector or StartUntil, then alternates Play.Run calls
 * with assertions on scene objects found by name or type. The asserted values therefore depend on
 * exact frame counts. The static helpers keep no state of their own and read whatever scene the
 * last boot built.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class Issue9Tests
{
    /// <summary>
    /// Matches objects in Engine.Roots by the clone name, so the counts cover spawned or
    /// hand-placed hoppers but not the tutorial one, whose name differs.
    /// </summary>
    static List<GameObject> Hoppers() => Engine.Roots.Where(r => r.name == "Hopper(Clone)").ToList();
    static CameraShaker Shaker => Object.FindObjectOfType<CameraShaker>();
    /// <summary>
    /// Reads the private instance field trauma by reflection; if that field is renamed, GetField
    /// returns null and this read throws.
    /// </summary>
    static float Trauma => (float)typeof(CameraShaker).GetField("trauma", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Shaker);

    // Runs frames: the camera's shake offset moves, always by whole pixels (1/16).
    static void ShakesOnPixels(int frames)
    {
        var offsets = new List<Vector3>();
        // Multiplying by 16 turns the offset into pixels. Every sample must be a whole number of
        // pixels, and at least one must be non-zero, so a run that never shakes fails as well.
        for (int f = 0; f < frames; f++) { Play.Run("1"); offsets.Add(Shaker.transform.localPosition * 16); }
        Assert.Contains(offsets, p => p != Vector3.zero);
        Assert.All(offsets, p => Assert.True(System.MathF.Round(p.x) == p.x && System.MathF.Round(p.y) == p.y));
    }

    // Single player as the ghost, run until the given object is up (level 0 or the lava).
    static T StartUntil<T>() where T : Object
    {
        Play.ToSelector();
        Play.Run("1 do");
        T found = null;
        // Steps one frame at a time with no limit until an object of type T exists, so the caller
        // resumes on the frame it appeared.
        while (found == null) { Play.Run("1"); found = Object.FindObjectOfType<T>(); }
        return found;
    }

    static HopperBehaviour PlaceHopper(float x, float y)
    {
        var e = BoltNetwork.Instantiate(App.prefabs.hopper, new Vector3(x, y), Quaternion.identity);
        e.TakeControl(); // as HopperSpawner does
        return e.GetComponent<HopperBehaviour>();
    }

    [Fact]
    public void SpawnerSpawnsOnItsFirstTickThenEveryIntervalWhileFewerThanMax()
    {
        var spawner = StartUntil<HopperSpawner>();
        Play.Run("2"); // backdated by exactly spawnInterval, the spawn comes a tick after ControlGained
        Assert.True(spawner.entity.IsAttached && spawner.entity.HasControl);
        Assert.True(spawner.GetComponentInChildren<Animator>().GetBool("Spawn"));
        // Counting from the frame the spawner was found: there is no hopper after 76 frames, one
        // after 78, and a second 301 frames later.
        Play.Run("74");
        Assert.Empty(Hoppers());
        Play.Run("2");
        var first = Assert.Single(Hoppers());
        Assert.True((first.transform.position - spawner.transform.position).magnitude < 0.05f && first.GetComponent<BoltEntity>().HasControl);
        Play.Run("301");
        Assert.Equal(2, Hoppers().Count);
        Play.Run("305"); // maxHoppers live: no third
        Assert.Equal(2, Hoppers().Count);
        BoltNetwork.Destroy(first);
        // Once the first hopper is destroyed, the count stays at one for 370 frames and is back to
        // two within 10 more, so the spawner refills only below maxHoppers.
        Play.Run("370");
        Assert.Single(Hoppers());
        Play.Run("10");
        Assert.Equal(2, Hoppers().Count);
    }

    [Fact]
    public void HopperWalksTurnsAtTheLedgeJumpsAtTheWallAndSwimsInLava()
    {
        Play.StartAs("do");
        // Hoppers()[0] is the one the level's spawner produced during StartAs; walker and popped
        // are placed by hand.
        var spawned = Hoppers()[0].transform;
        var walker = PlaceHopper(4.5f, 2.5f);
        var popped = PlaceHopper(5.5f, 5.5f);
        popped.Pop();
        float start = Time.time, maxX = 0, minX = 9, poppedJump = 0, lastX = 4.5f, lastQ = 0;
        bool turned = false, jumped = false, landed = false, back = false;
        for (int f = 0; f < 210; f++)
        {
            Play.Run("1");
            var p = walker.transform.position;
            // The sprite faces against its velocity: walking right gives a localScale.x of -1.
            Assert.Equal(-Mathf.Sign(walker.state.Velocity.x), walker.transform.Find("HopperSprite").localScale.x);
            Assert.True(Mathf.Abs(walker.state.Velocity.x) <= walker.maxSpeed);
            if (p.y > 2.9f) Assert.False(walker.state.Animator.GetBool("IsGrounded"));
            if (turned && !jumped) Assert.True(p.x <= lastX + 1e-4f);
            // The spawned one, back from its jump at the right wall, walks left along the floor to the stone.
            var q = spawned.position;
            back |= q.x > 14.5f;
            if (back && q.y < 2.45f && q.x > 9.6f) Assert.True(q.x <= lastQ + 1e-4f);
            lastQ = q.x;
            // turned is set once x falls 0.1 below its running maximum, and jumped once the walker
            // is above 2.7 while left of 1.6.
            turned |= p.x < maxX - 0.1f;
            jumped |= p.y > 2.7f && p.x < 1.6f;
            maxX = Mathf.Max(maxX, p.x); minX = Mathf.Min(minX, p.x); lastX = p.x;
            var y = popped.transform.position.y;
            landed |= y < 5.41f;
            // Records the seconds from the loop's start to the popped hopper's first rise above
            // 5.45 after it has dropped below 5.41; the test expects 3 to 3.1.
            if (landed && poppedJump == 0 && y > 5.45f) poppedJump = Time.time - start;
        }
        Assert.InRange(maxX, 5.4f, 5.95f);
        Assert.True(jumped && minX < 1.6f);
        Assert.InRange(poppedJump, 3f, 3.1f);
        var body = walker.GetComponent<Rigidbody2D>();
        // Steps until gravity turns non-positive, for at most 100 frames. The expected -0.3 lifts
        // the walker in the lava, which the 10-frame displacement check then confirms.
        for (int f = 0; f < 100 && body.gravityScale > 0; f++) Play.Run("1");
        Assert.Equal(-0.3f, body.gravityScale);
        var p0 = walker.transform.position;
        Assert.True(Object.FindObjectOfType<LavaPlane>().transform.position.y > p0.y - 0.55f);
        Play.Run("10");
        var d = walker.transform.position - p0;
        Assert.True(d.x > 0 && d.y > 0.01f && d.y < 0.25f);
    }

    [Fact]
    public void TutorialHopperPoppedAndKilledLeavesACheckpointBlockBelowItsCheckpoint()
    {
        Play.StartAs("do");
        var tutorial = Object.FindObjectOfType<TutorialHopperBehaviour>();
        Assert.True(tutorial.entity.IsAttached && !tutorial.entity.HasControl);
        Play.Find("Ghost(Clone)").GetComponent<IResettable>().Reset(new Vector3(12.5f, 5.5f, 0));
        Play.Run("1 dig", "2");
        Assert.True(tutorial); // not popped yet: Die does nothing
        Play.Run("1 jump", "30");
        Assert.True(tutorial.IsPopped);
        Play.Run("1 dig", "2");
        Assert.False(tutorial);
        // The effect sits one unit right of the ghost's reset x and slightly behind it, and the
        // block, a child of foreground, lies exactly one unit below checkpointPosition.
        Assert.Equal(new Vector3(13.5f, 5.4f, -0.1f), Play.Find("EnemyDeathEffect(Clone)").transform.position);
        var block = Play.Find("foreground").transform.Find("LevelCheckpointBlock(Clone)");
        Assert.Equal(tutorial.checkpointPosition + Vector3.down, block.position);
    }

    [Fact]
    public void LavaEasesToItsStartThenRisesInStepsShakingTheCamera()
    {
        var lava = StartUntil<LavaPlane>();
        Play.Run("1");
        Assert.Equal(-0.15f, lava.state.Height, 4);
        float before = 0;
        // Keeps the height from the frame before the collider is enabled; that height must lie
        // between -2.9 and -2.8, while the enabled frame is exactly -3.
        while (!lava.GetComponent<BoxCollider2D>().enabled) { before = lava.state.Height; Play.Run("1"); }
        Assert.InRange(before, -2.9f, -2.8f);
        Assert.Equal(-3f, lava.state.Height);
        ShakesOnPixels(50);
        // Over those 50 frames the height rises by 0.75, and the next 50 bring it to about -1.5,
        // another 0.75.
        Assert.Equal(-3f + 0.75f, lava.state.Height, 2);
        float Rate(string n) => lava.transform.Find("Lava").Find(n).GetComponent<ParticleSystem>().rate;
        Assert.Equal(lava.maxActivity, Rate("Bubbles"), 2); // intensity 1 mid-step
        Assert.Equal(lava.maxActivity / 4, Rate("EmbersFront"), 2);
        Assert.Equal(Camera.main.transform.position.x, lava.transform.position.x);
        Play.Run("50");
        Assert.InRange(lava.state.Height, -1.52f, -1.49f);
        Play.Run("25");
        Assert.True(lava.vibrateIntensity > 0);
        BoltNetwork.Destroy(lava.gameObject);
        // Destroy resets the vibration to zero at once, before any further frame runs.
        Assert.Equal(0f, lava.vibrateIntensity);
    }

    [Fact]
    public void EffectsShakeTheCameraOnceCappedAndRemoveThemselves()
    {
        StartUntil<LavaPlane>();
        App.sfx.SpawnDeathEffect(Vector3.zero);
        App.sfx.SpawnDeathEffect(Vector3.zero);
        var fx = new GameObject("BoltFx"); // an effect that is an entity
        fx.AddComponent<BoltEntity>();
        fx.AddComponent<AutoKill>().secondsBeforeDeath = 0.5f;
        var entity = BoltNetwork.Instantiate(fx);
        Play.Run("1");
        // Two effects of 0.4 each, capped at their max 0.6, less one frame's traumaLoss.
        Assert.Equal(0.6f - 0.7f * 0.02f, Trauma, 4);
        Assert.Null(Play.Find("EnemyDeathEffect(Clone)").GetComponent<AutoShaker>());
        // Neither call changes trauma: both a negative amount and an amount whose second argument,
        // 0.3, is below the current 0.586 leave the value as it was.
        CameraShaker.AddTrauma(-0.5f);
        CameraShaker.AddTrauma(0.1f, 0.3f);
        Assert.Equal(0.6f - 0.7f * 0.02f, Trauma, 4);
        ShakesOnPixels(23);
        // After 1 + 23 = 24 frames both effects still exist. The 25th frame reaches 0.5 s at 0.02
        // s a frame, which removes them, and by then trauma has lost 0.7 per second over 0.5 s.
        Assert.True(Play.Find("EnemyDeathEffect(Clone)") && entity.IsAttached);
        Play.Run("1");
        Assert.False(Play.Find("EnemyDeathEffect(Clone)") || entity.IsAttached || entity);
        Assert.Equal(0.6f - 0.7f * 0.5f, Trauma, 3);
        // When stepped by hand here, the vibration enumerator yields nothing.
        Assert.False(CameraShaker.GamePadVibrationInSeconds(1).MoveNext());
    }

    [Fact]
    public void InputTestTurnsAndColoursItsObjectByInput()
    {
        Play.StartAs("dig");
        var proto = new GameObject("InputTest");
        var material = proto.AddComponent<MeshRenderer>().sharedMaterial = new Material();
        proto.AddComponent<InputTest>();
        var cube = Object.Instantiate(proto).transform;
        Play.Run("10 run=1");
        // The rotations are compared as strings, so only the printed precision has to match; ten
        // frames of run=1 give a -10 degree yaw.
        Assert.Equal(Quaternion.Euler(0, -10, 0).ToString(), cube.rotation.ToString());
        Play.Run("10 look=1");
        Assert.Equal((Quaternion.Euler(0, -10, 0) * Quaternion.Euler(10, 0, 0)).ToString(), cube.rotation.ToString());
        // Each line runs after the previous one, so the colour carries over. An unknown token such
        // as jmp and an empty input both keep green, and with jump and dig held together, red
        // wins.
        foreach (var (line, colour) in new[] { ("3 jump", Color.blue), ("2 dig", Color.red), ("1 throw", Color.green), ("1 jmp", Color.green),
                                               ("1", Color.green), ("1 do", Color.magenta), ("1 jump dig", Color.red), ("1 menu", Color.white) })
        {
            Play.Run(line);
            Assert.Equal(colour.ToString(), material.GetColor("_Color").ToString());
        }
        // The menu input, which also turned the colour white, ends the player, as Engine.Quit
        // reports.
        Assert.True(Engine.Quit);
    }
}
