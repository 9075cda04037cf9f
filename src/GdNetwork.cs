/*
 * Runs the lobby-to-game flow on Photon Bolt. Each time the "lobby" scene loads, Bolt is shut down
 * and a coroutine waits for Do (multiplayer) or Dig (single player). Single player starts Bolt
 * locally and then loads "game". Multiplayer first joins as a client and polls for sessions. It
 * joins the first Photon session that carries a SessionInfoProtocolToken; if none is found, it
 * restarts as a server, advertises a session and loads "game" once a client connects. Bolt block
 * and level events are forwarded to App.game.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Bolt;
using Bolt.Matchmaking;
using System.Collections;
using System;
using UdpKit;
using UdpKit.Platform.Photon;
using System.Collections.Generic;
using System.Linq;
using Bolt.Utils;
using UnityEngine.SceneManagement;

using Matrix4x4 = UnityEngine.Matrix4x4;

public enum Direction
{
    N,
    Ne,
    E,
    Se,
    S,
    Sw,
    W,
    Nw
}

public enum BlockType
{
    Sand,
    Stone,
    Floor,
    LevelCheckpoint
}

public enum PlayableCharacter
{
    None,
    Ghost,
    Digger
}

public enum PlayMode
{
    Single,
    Multi
}

public struct PlayerPrematchData
{
    public PlayableCharacter SelectedCharacter;
}

/// <summary>
/// Wire format is a bool, a Guid, a one-byte player count (0–255), then one int per player.
/// </summary>
public class SessionInfoProtocolToken : IProtocolToken
{
    public bool IsRunning;
    public Guid CreatorGuid;
    public List<PlayerPrematchData> PlayerData;

    /// <summary>
    /// Reads fields in exactly the order Write emits them; any change to one must be mirrored in
    /// the other.
    /// </summary>
    public void Read(UdpPacket packet)
    {
        IsRunning = packet.ReadBool();
        CreatorGuid = packet.ReadGuid();
        var playerCount = packet.ReadByte();
        PlayerData = new List<PlayerPrematchData>(playerCount);
        for (int i = 0; i < playerCount; i++)
            PlayerData.Add(new PlayerPrematchData() { SelectedCharacter = (PlayableCharacter)packet.ReadInt() });
    }

    public void Write(UdpPacket packet)
    {
        packet.WriteBool(IsRunning);
        packet.WriteGuid(CreatorGuid);
        packet.WriteByte((byte)PlayerData.Count);
        foreach (var player in PlayerData)
            packet.WriteInt((int)player.SelectedCharacter);
    }
}

public class GdNetwork : GlobalEventListener
{
    /// <summary>
    /// Token advertised with the session when hosting; built by SetupGameProperties just before the
    /// server starts.
    /// </summary>
    private SessionInfoProtocolToken gameProperties;
    /// <summary>
    /// Holds App.clientGuid when hosting, or the CreatorGuid from the joined session's token.
    /// </summary>
    private Guid SessionGuid;
    private GameObject controls;
    private GameObject hourglass;
    private GameObject one;
    private GameObject two;

    /// <summary>
    /// Single-player counts as hosting, so local play follows the same code paths as a server.
    /// </summary>
    public bool IsHosting => BoltNetwork.IsRunning && (BoltNetwork.IsServer || BoltNetwork.IsSinglePlayer);

    private void Awake()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void Start()
    {
        controls = GameObject.Find("Controls");
        hourglass = GameObject.Find("HourGlass");
        one = GameObject.Find("one");
        two = GameObject.Find("two");
        one?.SetActive(false);
        two?.SetActive(false);
        hourglass?.SetActive(false);
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Debug.Log($"scene {scene.name} loaded");
        // Only the lobby scene restarts networking; dropping any running Bolt instance first lets
        // GameStart begin from a clean state.
        if (scene.name != "lobby") return;
        BoltNetwork.ShutdownImmediate();
        StartCoroutine(GameStart());
    }

    public override void BoltStartBegin() {
        // Registering the token class lets Bolt serialize session tokens.
        BoltNetwork.RegisterTokenClass<SessionInfoProtocolToken>();
    }

    private void SetupGameProperties()
    {
        gameProperties = new SessionInfoProtocolToken()
        {
            IsRunning = false,
            PlayerData = new List<PlayerPrematchData>()
        };
        // One entry for the host, with no character chosen yet.
        gameProperties.PlayerData.Add(new PlayerPrematchData() { SelectedCharacter = PlayableCharacter.None });
    }

    IEnumerator GameStart() {
        yield return new WaitForEndOfFrame();

        PlayMode playMode = PlayMode.Single;
        // Polled every frame; Do is checked first, so if Do and Dig are pressed in the same frame,
        // multiplayer wins.
        yield return new WaitUntil(() => {
            if (App.input.GetButtonDown(Axis.Do))
            {
                playMode = PlayMode.Multi;
                return true;
            }
            else if (App.input.GetButtonDown(Axis.Dig))
            {
                playMode = PlayMode.Single;
                return true;
            }
            return false;
        });
        controls.SetActive(false);
        hourglass.SetActive(true);
        switch (playMode)
        {
            case PlayMode.Single:
                yield return StartSinglePlayer();
                break;
            default:
                yield return StartMultiPlayer();
                break;
        }
    }

    public IEnumerator StartSinglePlayer()
    {
        BoltLauncher.StartSinglePlayer();
        // The game scene loads only after Bolt reports it is running in single-player mode.
        yield return new WaitUntil(() => BoltNetwork.IsRunning && BoltNetwork.IsSinglePlayer);
        SceneManager.LoadScene("game");
    }

    private IEnumerator StartMultiPlayer() {
        var connectAttempts = 1;
        var maxConnectAttempts = 5;

        BoltLauncher.StartClient();
        yield return new WaitForSeconds(1);
        yield return new WaitUntil(() => BoltNetwork.IsRunning && BoltNetwork.IsClient);
        // After the initial one-second wait, this allows at most five more one-second waits, since
        // attempts runs from 1 to 6 and stops early once any session appears.
        while((connectAttempts <= maxConnectAttempts) && BoltNetwork.SessionList.Count == 0) {
            yield return new WaitForSeconds(1);
            connectAttempts++;
        }
        // The first Photon session whose token is a SessionInfoProtocolToken is joined; other
        // sessions are skipped.
        foreach(var session in BoltNetwork.SessionList) {
            var photonSession = session.Value as PhotonSession;
            if(photonSession != null) {
                var sessionInfo = photonSession.GetProtocolToken() as SessionInfoProtocolToken;
                if(sessionInfo != null) {
                    SessionGuid = sessionInfo.CreatorGuid;
                    SceneManager.LoadScene("game");
                    BoltMatchmaking.JoinSession(session.Value);
                    yield break;
                }
            }
        }
        
        // The client instance must be fully stopped before a server can be started below.
        BoltNetwork.ShutdownImmediate();
        yield return new WaitUntil(() => !BoltNetwork.IsRunning);
        
        SetupGameProperties();
        BoltLauncher.StartServer();
        yield return new WaitUntil(() => BoltNetwork.IsRunning && BoltNetwork.IsServer);
        SessionGuid = App.clientGuid;
        // The session is named after this host's guid string and advertises gameProperties.
        BoltMatchmaking.CreateSession(SessionGuid.ToString(), gameProperties);

        // "one" is shown while waiting for a peer and "two" once any client has connected.
        one.SetActive(true);
        yield return new WaitUntil(() => BoltNetwork.Clients.Any());
        two.SetActive(true);

        // Keeps the "two" indicator visible for a second before switching scenes.
        yield return new WaitForSeconds(1);

        SceneManager.LoadScene("game");        
    }

    public override void OnEvent(BlockAddEvent evt) {
        // Raw event ints are cast back to enums, so the enum order must match what senders write.
        App.game.HandleBlockAddEvent((Direction)evt.Direction, evt.BlockPosition, (BlockType)evt.BlockType);
    }

    public override void OnEvent(BlockRemoveEvent evt) {
        App.game.HandleBlockRemoveEvent((Direction)evt.Direction, evt.BlockPosition);
    }

    public override void OnEvent(NextLevelEvent evt) {
        // NextLevel runs as a coroutine owned by App.game, not by this listener.
        App.game.StartCoroutine(App.game.NextLevel());
    }
}
