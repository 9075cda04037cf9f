using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class Issue8Tests
{
    static GameObject Ghost => Play.Find("Ghost(Clone)");
    static GhostBody Body => Ghost.GetComponent<GhostBody>();
    static IGhostState State => Ghost.GetComponent<GhostBehaviour>().state;
    static BallBody BallBody => Ghost.GetComponent<GhostBehaviour>().ball;
    static Transform Ball => BallBody.transform;

    /// <summary>Level 0 from the spawn: drags the ball to the stone at (4,5), lifts it over and flies on
    /// into the hopper room's top row, frame by frame.</summary>
    static void ToHopperRoom(Action each = null)
    {
        foreach (var line in new[] { "60 run=1", "60 look=1", "80 run=1 look=0.2", "80 run=1 look=-0.2" })
        {
            var w = line.Split(' ', 2);
            for (int i = 0; i < int.Parse(w[0]); i++) { Play.Run("1 " + w[1]); each?.Invoke(); }
        }
    }

    [Fact]
    public void GhostFliesWithItsBallOnTheChain()
    {
        Play.StartAs("do");
        Play.Run("5 run=1");
        Assert.Equal(new Vector2(5, 0), Body.velocity);            // capped at maxSpeed
        Play.Run("15");
        Assert.Equal(Vector2.zero, Body.velocity);                 // drag stops it
        Play.Run("20 run=-1");
        Assert.True(Ghost.transform.position.x > 1.3f);            // the Default wall at x < 1
        float top = 0, vy = 0; bool bounced = false;
        ToHopperRoom(() =>
        {
            top = Mathf.Max(top, Ball.position.y);
            bounced |= vy < -2 && BallBody.velocity.y > 0;
            vy = BallBody.velocity.y;
        });
        Assert.True(top > 6.4f && Ball.position.x > 6);            // carried over the stone
        Assert.True(bounced);                                      // fell to the floor and bounced
        bool strained = false;
        for (int i = 0; i < 40; i++) { Play.Run("1 look=-1"); strained |= State.IsStrained; }
        var g = Ghost.transform.position; var b = Ball.position;
        Assert.True(g.y < 4 && b.y > 5.4f);                        // the ghost passed the sand, the ball did not
        Assert.InRange((b - g).magnitude, 2f, 3.1f);               // stretched past chainLength, held
        Assert.True(strained);
        foreach (Transform link in Ball)
        {
            Assert.InRange(link.position.x, Mathf.Min(g.x, b.x), Mathf.Max(g.x, b.x));
            Assert.InRange(link.position.y, g.y, b.y);
        }
    }

    [Fact]
    public void DashHoldsThenLaunchesAndPopsTheTutorialHopper()
    {
        Play.StartAs("do");
        ToHopperRoom();
        var hopper = Play.Find("TutorialHopper").GetComponent<HopperBehaviour>();
        Play.Run("1 jump run=1");
        var at = Ghost.transform.position;
        Play.Run("14 run=-1");                                     // held still for dashDuration
        Assert.True(State.IsDashing && !State.CanDash);
        Assert.Equal(at, Ghost.transform.position);
        Play.Run("2 run=1");                                       // then launched the input's way
        Assert.Equal(new Vector2(12, 0), Body.velocity);
        Play.Run("15 run=1");
        Assert.True(hopper.IsPopped);
        Play.Run("1", "1 jump", "1");                              // too soon: the press is dropped
        Assert.False(State.IsDashing);
        Play.Run("11");
        Assert.False(State.CanDash);
        Play.Run("10");                                            // cooldown passed: 1 s from the dash
        Assert.True(State.CanDash);
        Play.Run("5 run=-1", "1 jump");
        var old = Body.velocity;
        Play.Run("16");                                            // no input: the old direction
        Assert.Equal(12f, Body.velocity.magnitude, 3);
        Assert.Equal(old.normalized.x, Body.velocity.normalized.x, 3);
        Play.Run("15");                                            // over: back to the speed it had
        Assert.False(Body.IsDashing);
        Assert.Equal(old.magnitude, Body.velocity.magnitude, 3);
    }

    [Fact]
    public void DigKillsAPoppedHopperAndRevealsTheHiddenCheckpoint()
    {
        Play.ToSelector();
        Play.Run("1 do", "80");
        Assert.False(Play.Logged("Exception"));
        Play.Run("1 dig");                                         // the level is not built: no hopper
        Assert.True(Play.Logged("Exception: NullReferenceException"));
        Play.Run("180", "1 dig", "1");                             // the game went on; unpopped: nothing
        var tutorial = Play.Find("TutorialHopper");
        Assert.NotNull(tutorial);
        ToHopperRoom();
        Play.Run("1 jump run=1", "30 run=1");
        Assert.True(tutorial.GetComponent<HopperBehaviour>().IsPopped);
        Assert.False(Play.Logged("Added block"));
        Play.Run("1 dig", "1");
        Assert.True(tutorial == null);
        Assert.NotNull(Play.Find("EnemyDeathEffect(Clone)"));
        Assert.True(Play.Logged("Added block LevelCheckpoint at (6, 1, 0)"));
        Assert.Equal(new Vector3(6.5f, 1.5f, 0), Play.Find("LevelCheckpointBlock(Clone)").transform.position);
    }

    [Fact]
    public void ThrowAndDoPlaceBlocksBelowTheGhost()
    {
        Play.StartAs("do");
        var helper = Play.Find("GhostBlockHelper").GetComponent<SpriteRenderer>();
        Play.Run("12 look=1", "3 run=1", "10", "1 throw", "1");    // BlockCount 0: nothing
        Assert.False(helper.enabled || Play.Logged("Added block"));
        App.game.BlockCount = 2;                                   // as the digger's peer would
        Play.Run("1");
        var p = Ghost.transform.position;
        int x = (int)Math.Floor(p.x), y = (int)Math.Floor(p.y - 1);
        Assert.True(helper.enabled);
        Assert.Equal(new Vector3(x + 0.5f, y + 0.5f, 0), helper.transform.position);
        Play.Run("1 throw", "1");
        Assert.True(Play.Logged($"Added block GhostBlock at ({x}, {y}, 0)"));
        Assert.Equal(1, App.game.BlockCount);
        Play.Run("1 do", "1");                                     // occupied: nothing
        Assert.False(Play.Logged("Added block LevelCheckpoint"));
        Play.Run("4 run=1", "10", "1 do", "1");
        Assert.True(Play.Logged($"Added block LevelCheckpoint at ({x + 1}, {y}, 0)"));
        Play.Run("1");                                             // every new tile takes one: 0, no helper
        Assert.False(App.game.BlockCount > 0 || helper.enabled);
    }

    [Fact]
    public void ABlockRemovalBringsBatsThatFollowTheGhostAndGo()
    {
        Play.StartAs("do", seed: 4);
        App.game.RemoveBlock(Direction.S, new Vector3(2.5f, 5.5f));    // as the digger's peer sends it
        Play.Run("1");
        var bats = Engine.Roots.Where(r => r.name == "BatEnemy(Clone)").Select(r => r.GetComponent<BatBehaviour>()).ToList();
        Assert.Equal(2, bats.Count);
        Play.Run("100");
        foreach (var bat in bats)
            Assert.True((bat.transform.position - Ghost.transform.position - bat.offset).magnitude < 0.1f);
        Play.Run("200");
        Assert.All(bats, b => Assert.True(b == null));
    }
}
