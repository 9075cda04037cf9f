using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The digger's jobs on level 0: spawn (1.5,5.5) under stone, stone at (4,5), sand around.</summary>
public class Issue7Tests
{
    static DiggerBehaviour D => Object.FindObjectOfType<DiggerBehaviour>();
    static Vector3 Pos => D.transform.position;
    static GameObject Shovel => D.transform.Find("Shovel").gameObject;
    static GameObject[] Bats => Engine.Roots.Where(r => r.name == "BatEnemy(Clone)").ToArray();

    /// <summary>Whether the block object of cell (x, y) is there.</summary>
    static bool Block(int x, int y)
    {
        foreach (Transform t in Play.Find("foreground").transform)
            if (t.position == new Vector3(x + 0.5f, y + 0.5f, 0)) return true;
        return false;
    }

    [Fact]
    public void DiggerWalksToWallsFlipsAndJumpsFromFloorsOnly()
    {
        Play.StartAs("dig");
        Play.Run("1 jump", "10");
        Assert.Equal(new Vector3(1.5f, 5.5f, 0), Pos); // stone overhead cancels the jump
        Play.Run("40 run=1");
        Assert.InRange(Pos.x, 3.6f, 3.7f); // stopped by the stone at (4,5)
        Assert.False(D.state.IsFlipped);
        Play.Run("1 jump", "8");
        Assert.True(Pos.y > 6.2f);
        Play.Run("1 jump", "2"); // midair: no second jump
        Assert.True(D.state.Velocity.y <= 0);
        Play.Run("40");
        Assert.Equal(5.5f, Pos.y); // landed, snapped to the floor
        Play.Run("40 run=-1");
        Assert.True(D.state.IsFlipped);
        Assert.InRange(Pos.x, 1.25f, 1.4f); // left wall
    }

    [Fact]
    public void DiggerLandingWithAWallBehindIsSnappedToTheFloor()
    {
        Play.StartAs("dig");
        Play.Run("40 run=1", "1 jump run=1", "54 run=1", "20", "1 dig look=-1", "33"); // down beside the stone at (8,2)
        Assert.InRange(Pos.x, 7.65f, 7.7f); // eased off the stone behind
        Assert.Equal(2.5f, Pos.y);
    }

    [Fact]
    public void DigRemovesSandUpDownAndBesideTiltsAtStoneAndHidesTheShovelDuringTheSlash()
    {
        Play.StartAs("dig");
        int blocks = Play.Find("foreground").transform.childCount;
        Play.Run("1 dig", "2"); // nothing at (2,5)
        Assert.Equal(blocks, Play.Find("foreground").transform.childCount);
        Assert.NotNull(Play.Find("SlashEffect(Clone)"));
        Assert.False(Shovel.activeSelf);
        Play.Run("30");
        Assert.True(Shovel.activeSelf);

        Play.Run("40 run=1", "1 dig", "2"); // stone at (4,5)
        Assert.True(Block(4, 5));
        Assert.NotNull(Play.Find("TiltEffect(Clone)"));
        Assert.True(D.state.Velocity.x < 0);
        Play.Run("30", "6 run=-1", "10");
        Play.Run("1 dig look=1", "2");
        Assert.False(Block(2, 6));
        Play.Run("30", "1 dig look=-1", "40");
        Assert.False(Block(2, 4));
        Assert.Equal(4.5f, Pos.y); // fell onto the sand at (2,3)
        Play.Run("1 dig", "2"); // facing left
        Assert.False(Block(1, 4));
        Assert.True(Block(2, 3) && Block(3, 4));
    }

    [Fact]
    public void RemovedBlocksAreCarriedUpToThreeWithIconsDigEffectsAndPassingBats()
    {
        Play.StartAs("dig", 4); // with seed 4 the first removal brings two bats
        Assert.Null(Play.Find("block1"));
        Play.Run("8 run=1", "10", "1 dig look=1", "2");
        Assert.Equal(1, App.game.BlockCount);
        Assert.True(Play.Find("block1") && !Play.Find("block2"));
        Assert.Equal(new Vector3(2.5f, 6.5f, 0), Play.Find("DigEffect(Clone)").transform.position);
        var bats = Bats;
        Assert.Equal(2, bats.Length);
        var target = new Vector3(12, 10, 0);
        var far = bats.Select(b => (target - b.transform.position).magnitude).ToArray();
        Assert.All(bats, b => Assert.InRange((b.transform.position - new Vector3(2.5f, 6.5f, 0)).magnitude, 0, 1.5f));
        Play.Run("40");
        for (int i = 0; i < 2; i++) Assert.True((target - bats[i].transform.position).magnitude < far[i] - 0.1f);
        Play.Run("1 dig look=-1", "40", "1 dig", "2");
        Assert.Equal(3, App.game.BlockCount);
        Assert.True(Play.Find("block3"));
        Play.Run("40", "1 dig run=-1", "2"); // a fourth block
        Assert.False(Block(1, 4));
        Assert.Equal(3, App.game.BlockCount);
        Play.Run("300");
        Assert.Empty(Bats);
    }

    [Fact]
    public void ThrownShovelFliesForwardAndUpSticksOnABlockAndIsPickedUpByWalkingOntoIt()
    {
        Play.StartAs("dig");
        Play.Run("8 run=1", "10", "1 dig look=1", "30", "40 run=1", "6 run=-1", "10"); // at x 3.1 facing left
        Play.Run("1 throw", "2");
        var p = Play.Find("ShovelProjectile(Clone)");
        var rb = p.GetComponent<Rigidbody2D>();
        Assert.True(rb.velocity.x < 0 && rb.velocity.y > 0); // the code throws in his facing, not back
        Assert.Equal(Direction.Nw, (Direction)p.GetComponent<ShovelProjectile>().state.Rotation);
        Assert.Equal(Quaternion.Euler(0, 0, -45).ToString(), p.transform.Find("collider").localRotation.ToString()); // along the diagonal
        Assert.False(D.state.HasShovel);
        Assert.False(Shovel.GetComponent<SpriteRenderer>().enabled);
        Play.Run("10");
        Assert.True((p.transform.position - new Vector3(2.25f, 6.03f, 0)).magnitude < 0.02f); // on the stone at (1,6)
        Assert.True(p.GetComponent<ShovelProjectile>().state.Collided);
        Assert.Equal(LayerMask.NameToLayer("Collectible"), p.transform.Find("collider").gameObject.layer);
        Assert.Equal(0, rb.gravityScale);
        Play.Run("1 throw", "1", "1 dig", "5"); // neither a second throw nor a dig
        Assert.Single(Engine.Roots, r => r.name == "ShovelProjectile(Clone)");
        Assert.Null(Play.Find("SlashEffect(Clone)"));
        Play.Run("30 run=-1");
        Assert.False(p);
        Assert.NotNull(Play.Find("CollectEffect(Clone)"));
        Assert.True(D.state.HasShovel && Shovel.GetComponent<SpriteRenderer>().enabled);
    }

    [Fact]
    public void ThrownShovelLeavesAnUnpoppedHopperAlive()
    {
        Play.StartAs("dig");
        Play.Run("40 run=1", "1 jump run=1", "110 run=1", "10", "1 throw", "20"); // from x 12.2 at the tutorial hopper
        var hopper = Play.Find("TutorialHopper");
        Assert.True(hopper && !hopper.GetComponent<HopperBehaviour>().IsPopped);
        Assert.Equal(12.85f, Play.Find("ShovelProjectile(Clone)").transform.position.x, 0.02f); // met its side
        Assert.False(D.isDead);
    }

    [Fact]
    public void DiggerDiesByHopperAndByLavaAtTheCheckpointHeightAndRespawnsShielded()
    {
        Play.StartAs("dig");
        Play.Run("40 run=1", "1 jump run=1", "35 run=1", "3 run=-1", "10", "1 throw", "15"); // past the stone
        Assert.NotNull(Play.Find("ShovelProjectile(Clone)")); // stuck on the stone, left behind
        Play.Run("95 run=1"); // shield over, into the tutorial hopper
        Assert.True(D.isDead);
        Assert.True(Pos.y > 5.5f); // the hop
        Play.Run("10");
        D.Die(); // while dead: no second hop
        Play.Run("1");
        Assert.True(D.GetComponent<DiggerBody>().velocity.y < 0);
        Play.Run("40");
        Assert.Equal(1.5f, Pos.x); // moved to the spawn while the lava eases back
        Assert.True(App.game.GetLavaLevel() < 0);
        Play.Run("140");
        Assert.False(D.isDead);
        Assert.Equal(new Vector3(1.5f, 5.5f, 0), Pos);
        Assert.InRange(App.game.GetLavaLevel(), -3f, -1.5f); // back from its start
        Assert.True(D.transform.Find("Shield").gameObject.activeSelf);
        Assert.True(D.state.HasShovel && !Play.Find("ShovelProjectile(Clone)")); // recalled
        Play.Run("260");
        Assert.False(D.transform.Find("Shield").gameObject.activeSelf);
        for (int i = 0; i < 300 && !D.isDead; i++) Play.Run("1");
        Assert.InRange(App.game.GetLavaLevel(), 2.5f, 2.55f); // dead once it stands at the checkpoint's height
    }

    [Fact]
    public void DiggerFallingOutOfTheLevelDiesBelowMinusTwenty()
    {
        Play.StartAs("dig");
        Play.Run("1 dig look=-1", "40", "1 dig look=-1", "10"); // through the pit under the spawn column
        for (int i = 0; i < 200 && !D.isDead; i++) Play.Run("1");
        Assert.True(D.isDead);
        Assert.True(Pos.y < -20);
    }
}
