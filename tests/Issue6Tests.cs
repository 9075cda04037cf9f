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
    static IEnumerable<GameObject> All() => Engine.Roots.SelectMany(r => Walk(r.transform)).Select(t => t.gameObject);
    static IEnumerable<Transform> Walk(Transform t) => new[] { t }.Concat(t.Cast<Transform>().SelectMany(Walk));
    static int Count(string name) => All().Count(g => g.name == name);

    /// <summary>Runs the input line, a frame at a time, until the condition holds.</summary>
    static void RunUntil(Func<bool> done, int max = 500, string line = "1")
    {
        for (int n = 0; !done(); Play.Run(line)) Assert.True(++n <= max, "still waiting after " + max + " frames");
    }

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
        Play.Run("1 dig", "1500");
        Assert.Equal("lobby", Engine.ActiveScene.name);
        Assert.Null(Play.Find("two"));
        Assert.Single(BoltNetwork.SessionList);
    }
}
