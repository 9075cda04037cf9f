/*
 * Checks two pieces in isolation. A session protocol token passed to CreateSession must read back
 * from the one listed session with its running flag, creator guid and character picks intact.
 * Utils.GetDigDirection must map a normalized vector to the compass direction of its quadrant.
 */
using System;
using System.Collections.Generic;
using Bolt.Matchmaking;
using UdpKit.Platform.Photon;
using UnityEngine;
using Xunit;

public class BuildTests
{
    [Fact]
    public void SessionTokenReadsBackWholeFromTheSessionList()
    {
        Player.Boot();
        BoltLauncher.StartServer();
        BoltNetwork.RegisterTokenClass<SessionInfoProtocolToken>();
        var guid = Guid.NewGuid();
        var token = new SessionInfoProtocolToken { IsRunning = true, CreatorGuid = guid, PlayerData = new List<PlayerPrematchData>
        {
            new PlayerPrematchData { SelectedCharacter = PlayableCharacter.Digger },
            new PlayerPrematchData { SelectedCharacter = PlayableCharacter.Ghost },
        } };
        BoltMatchmaking.CreateSession("host", token);
        // Assert.Single also fails unless the session list holds exactly one entry, so a second
        // session from CreateSession would fail here too.
        var read = (SessionInfoProtocolToken)((PhotonSession)Assert.Single(BoltNetwork.SessionList).Value).GetProtocolToken();
        Assert.True(read.IsRunning);
        Assert.Equal(guid, read.CreatorGuid);
        Assert.Equal(new[] { PlayableCharacter.Digger, PlayableCharacter.Ghost }, read.PlayerData.ConvertAll(p => p.SelectedCharacter));
    }

    [Theory]
    [InlineData(1, 0, Direction.E)]
    [InlineData(0, 1, Direction.N)]
    [InlineData(-1, 0, Direction.W)]
    [InlineData(0, -1, Direction.S)]
    [InlineData(0.8f, -0.6f, Direction.E)]
    public void DigDirectionFollowsTheQuadrant(float x, float y, Direction expected)
    {
        Assert.Equal(expected, Utils.GetDigDirection(new Vector2(x, y).normalized));
    }
}
