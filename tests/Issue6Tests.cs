/*
 * Drives the booted player through input lines and checks the flow from the lobby into play. Dig
 * starts single player with the character selector, and do tries to join and then hosts. A pick
 * that stands starts the game with level 0 built from Content's text and the lava eased in.
 * Reaching the hidden checkpoint sends one NextLevelEvent and brings level 1, and menu quits. The
 * helpers walk every root's transform tree to find or count objects by name, and RunUntil advances
 * frames until a condition holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bolt;
using UdpKit.Platform.Photon;
using UnityEngine;
using Xunit;

public class Issue6Tests
{
    /// <summary>
    /// Counts NextLevelEvent arrivals in a static field, so the count outlives any instance and has
    /// to be reset before it is read.
    /// </summary>
    class NextLevelCounter : GlobalEventListener
    {
        public static int Count;
        public override void OnEvent(NextLevelEvent evt) => Count++;
    }

    /// <summary>
    /// Lists every object under each root, depth first, inactive ones included, since Walk never
    /// checks activeSelf.
    /// </summary>
    static IEnumerable<GameObject> All() => Engine.Roots.SelectMany(r => Walk(r.transform)).Select(t => t.gameObject);
    static IEnumerable<Transform> Walk(Transform t) => new[] { t }.Concat(t.Cast<Transform>().SelectMany(Walk));
    static int Count(string name) => All().Count(g => g.name == name);

    /// <summary>Runs the input line, a frame at a time, until the condition holds.</summary>
    static void RunUntil(Func<bool> done, int max = 500, string line = "1")
    {
        // done is checked before each run, so a condition that already holds runs no frames; with
        // max 20 the twenty-first run needed fails the assert.
        for (int n = 0; !done(); Play.Run(line)) Assert.True(++n <= max, "still waiting after " + max + " frames");
    }

    /// <summary>
    /// Looked up on each use, because the lava plane exists only as a clone in the game scene.
    /// </summary>
    static BoxCollider2D Lava => Play.Find("LavaPlane(Clone)").GetComponent<BoxCollider2D>();

    [Fact]
    public void StartShowsTheLobbyAndDigStartsSinglePlayerWithTheSelector()
    {
        Player.Boot();
        Play.Run("3", "1 jump", "1", "1 throw", "1");
        Assert.True(App.network && App.game && App.sfx && App.input && App.prefabs);
        Assert.False(Play.Logged("Cannot proceed"));
        Assert.Equal("lobby", Engine.ActiveScene.name);
        Assert.NotNull(Play.Find("Controls"));
        // The ?? chain yields the first object found, so a null result means none of the three
        // exists.
        Assert.Null(Play.Find("HourGlass") ?? Play.Find("one") ?? Play.Find("two"));
        Assert.False(BoltNetwork.IsRunning);
        Play.Run("1 dig");
        Assert.Null(Play.Find("Controls"));
        Assert.NotNull(Play.Find("HourGlass"));
        Assert.True(BoltNetwork.IsSinglePlayer);
        Play.Run("20");
        Assert.Equal("game", Engine.ActiveScene.name);
        var selector = Play.Find("CharacterSelector(Clone)");
        var cam = Camera.main.transform.position;
        Assert.Equal(new Vector3(cam.x, cam.y, 0), selector.transform.position);
        Assert.True(selector.GetComponent<BoltEntity>().HasControl);
    }

    [Fact]
    public void OnlineTriesToJoinForSixSecondsThenHostsAndWaits()
    {
        Player.Boot();
        Play.Run("3", "1 do");
        Assert.True(BoltNetwork.IsClient);
        // Still a client after 290 frames, so the join attempt has not yet given up; within the
        // next 20 frames the player must be hosting.
        Play.Run("290");
        Assert.True(BoltNetwork.IsClient);
        Assert.Empty(BoltNetwork.SessionList);
        RunUntil(() => Play.Find("one"), 20);
        Assert.True(BoltNetwork.IsServer);
        var session = (PhotonSession)Assert.Single(BoltNetwork.SessionList).Value;
        Assert.Equal(App.clientGuid.ToString(), session.HostName);
        var token = (SessionInfoProtocolToken)session.GetProtocolToken();
        Assert.False(token.IsRunning);
        Assert.Equal(App.clientGuid, token.CreatorGuid);
        Assert.Equal(PlayableCharacter.None, Assert.Single(token.PlayerData).SelectedCharacter);
        Assert.Null(Play.Find("two"));
        // No second player joins, so after 1500 frames the game is back in the lobby and the
        // hosted session is still the only one listed.
        Play.Run("1 dig", "1500");
        Assert.Equal("lobby", Engine.ActiveScene.name);
        Assert.Null(Play.Find("two"));
        Assert.Single(BoltNetwork.SessionList);
    }

    [Fact]
    public void SelectionMovesTheOwnArrowAndStartsWithThePickAfterOneAndAHalfSeconds()
    {
        Play.ToSelector();
        var selector = Play.Find("CharacterSelector(Clone)");
        var arrow = selector.transform.Find("OwnArrow");
        var state = selector.GetComponent<CharacterSelectionScreen>().state;
        float start = Time.time + 0.02f;
        // Each tuple is the action pressed, the pick the host state must then hold and the own
        // arrow's expected local x; jump clears the pick to None with the arrow at 0.
        foreach (var (pick, character, x) in new[] { ("do", PlayableCharacter.Ghost, -1.2f), ("jump", PlayableCharacter.None, 0f),
                     ("dig", PlayableCharacter.Digger, 1.2f), ("dig", PlayableCharacter.Digger, 1.2f) })
        {
            Play.Run("1 " + pick, "1");
            Assert.Equal(character, (PlayableCharacter)state.SelectedCharHost);
            Assert.Equal(x, arrow.localPosition.x);
        }
        RunUntil(() => !Play.Find("CharacterSelector(Clone)"));
        // start was taken 0.02 ahead of the time before the first pick, and the selector must
        // vanish 1.5 to 1.53 s after it.
        Assert.InRange(Time.time - start, 1.5f, 1.53f);
        Assert.Equal(PlayableCharacter.Digger, App.game.playedCharacter);
        Assert.NotNull(Play.Find("Digger(Clone)"));
    }

    [Fact]
    public void DeselectingInTheWaitKeepsTheSelectorUntilAPickStandsAgain()
    {
        Play.ToSelector();
        Play.Run("1 dig", "10", "1 jump", "80"); // none, within the 1.5 s
        Assert.NotNull(Play.Find("CharacterSelector(Clone)"));
        Assert.Null(Play.Find("Digger(Clone)"));
        Play.Run("1 do", "80");
        Assert.Null(Play.Find("CharacterSelector(Clone)"));
        Assert.Equal(PlayableCharacter.Ghost, App.game.playedCharacter);
    }

    [Fact]
    public void GameStartsWithTheDiggerAtSpawnLevelZeroBuiltAndTheLavaEased()
    {
        Play.ToSelector();
        Play.Run("1 dig");
        RunUntil(() => Play.Find("Level0(Clone)"));
        var level = Play.Find("Level0(Clone)");
        Assert.Equal(Vector3.zero, level.transform.position);
        var rows = Content.Levels[0];
        // Every 's' and 'x' becomes a foreground tile whose block prefab is spawned as a child of
        // the tilemap, so the child count equals the sand and stone cells.
        Assert.Equal(rows.Sum(r => r.Count(c => c == 's' || c == 'x')), level.transform.Find("foreground").childCount);
        Assert.Equal(0, App.game.BlockCount);
        Assert.False(Lava.enabled);
        // While disabled the lava is between -2.9 and -0.1 in y; once enabled its state height
        // must be the -3 start offset set in Content.
        Assert.InRange(Lava.transform.position.y, -2.9f, -0.1f);
        RunUntil(() => Lava.enabled);
        Assert.Equal(-3f, Lava.GetComponent<LavaPlane>().state.Height);
        Assert.Equal(Play.Find("SpawnPosition").transform.position, Play.Find("Digger(Clone)").transform.position);
    }

    [Fact]
    public void DiggerAtTheCheckpointSendsOneNextLevelEventAndLevelOneFollows()
    {
        Play.ToSelector();
        Play.Run("1 dig");
        RunUntil(() => Play.Find("Level0(Clone)"));
        UnityEngine.Object.Instantiate(new GameObject("counter").AddComponent<NextLevelCounter>());
        // Reset after the listener is created, so only events sent from here on are counted.
        NextLevelCounter.Count = 0;
        var digger = Play.Find("Digger(Clone)").transform;
        var checkpoint = Play.Find("HiddenCheckpoint").transform.position;
        Play.Run("10", "1 dig look=-1", "40");
        Assert.Equal(new Vector3(1.5f, 2.5f, 0), digger.position);
        // Runs right a frame at a time until the event arrives, failing after 200 frames.
        RunUntil(() => NextLevelCounter.Count > 0, 200, "1 run=1");
        Assert.InRange((digger.position - checkpoint).magnitude, 0, 0.5f);
        float sent = Time.time;
        Play.Run("40 run=1");
        RunUntil(() => !Play.Find("Level0(Clone)"));
        // Level 0 must be gone 0.99 to 1.03 s after the event.
        Assert.InRange(Time.time - sent, 0.99f, 1.03f);
        // Level 1 sits 100 units right of level 0, which is at the origin.
        Assert.Equal(new Vector3(100, 0, 0), Play.Find("Level1(Clone)").transform.position);
        // The lava is disabled for the change and enabled again, and only then are the spawn
        // position and the -3 height checked.
        RunUntil(() => !Lava.enabled);
        RunUntil(() => Lava.enabled);
        Assert.Equal(Play.Find("SpawnPosition").transform.position, digger.position);
        Assert.Equal(-3f, Lava.GetComponent<LavaPlane>().state.Height);
        Assert.False(digger.GetComponent<DiggerBehaviour>().isDead);
        // Still exactly one event after the move, though the digger ran on for 40 more frames.
        Assert.Equal(1, NextLevelCounter.Count);
    }

    [Fact]
    public void MenuQuitsAndTilesDestroyedWhileQuittingSpawnNothing()
    {
        Play.StartAs("dig");
        Play.Run("1 dig look=-1", "60");
        Assert.Equal(1, App.game.BlockCount);
        Assert.Equal(0, Count("DigEffect(Clone)"));
        var output = new StringWriter();
        // An unknown action prints a message and Step keeps returning true; menu makes it return
        // false with Engine.Quit set.
        Assert.True(Player.Step("1 pause", output));
        Assert.Contains("Unknown input 'pause'", output.ToString());
        Assert.False(Player.Step("1 menu", output));
        Assert.True(Engine.Quit);
        Assert.Equal(1, App.game.BlockCount);
        // Quitting tears the tiles down, yet no dig effect or bat comes of it and the carried
        // block count stays 1.
        Assert.DoesNotContain(All(), g => g.name == "DigEffect(Clone)" || g.name == "BatEnemy(Clone)");
    }
}
