// Stand-in for Photon Bolt, its matchmaking and UdpKit: one peer, in process. This peer owns every
// entity; the Photon cloud and other players' machines are not rebuilt, so no partner ever joins.
using System;
using System.Collections.Generic;
using System.Linq;
using Bolt;
using UdpKit;
using UdpKit.Platform.Photon;
using UnityEngine;

public enum EntityTargets { Everyone, EveryoneExceptOwner, OnlyOwner, OnlyController }

public class BoltConnection { }

public class BoltEntity : MonoBehaviour
{
    internal bool attached;
    NetworkState stateObject;

    public bool IsAttached => attached;
    public bool IsOwner => attached;
    public bool HasControl { get; private set; }

    internal EntityBehaviour[] Behaviours => gameObject.GetComponents<EntityBehaviour>();

    public void TakeControl()
    {
        if (HasControl) return;
        HasControl = true;
        foreach (var b in Behaviours) Engine.Guard(b.ControlGained);
    }

    /// <summary>The entity's one state object, of the class that implements the asked state interface.</summary>
    internal TState GetState<TState>()
    {
        if (stateObject == null)
        {
            var type = typeof(TState).Assembly.GetTypes().First(t => typeof(TState).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract);
            stateObject = (NetworkState)Activator.CreateInstance(type, true);
        }
        return (TState)(object)stateObject;
    }

    internal void Detach()
    {
        if (!attached || !BoltNetwork.entities.Remove(this)) return;
        foreach (var b in Behaviours) Engine.Guard(b.Detached);
        attached = false;
        HasControl = false;
    }

    void OnDestroy() => Detach();
}

public static class BoltLauncher
{
    public static void StartSinglePlayer() => BoltNetwork.Start(BoltNetwork.Mode.SinglePlayer);
    public static void StartClient() => BoltNetwork.Start(BoltNetwork.Mode.Client);
    public static void StartServer() => BoltNetwork.Start(BoltNetwork.Mode.Server);
}

public static class BoltNetwork
{
    internal enum Mode { None, SinglePlayer, Client, Server }
    static Mode mode;
    internal static readonly List<BoltEntity> entities = new List<BoltEntity>();
    internal static readonly List<GlobalEventListenerBase> listeners = new List<GlobalEventListenerBase>();
    internal static readonly List<Type> tokenClasses = new List<Type>();
    static readonly Dictionary<int, GameObject> prefabs = new Dictionary<int, GameObject>();

    public static bool IsRunning => mode != Mode.None;
    public static bool IsSinglePlayer => mode == Mode.SinglePlayer;
    public static bool IsClient => mode == Mode.Client;
    public static bool IsServer => mode == Mode.Server;
    public static Dictionary<Guid, UdpSession> SessionList { get; } = new Dictionary<Guid, UdpSession>();
    public static IEnumerable<BoltConnection> Clients => new BoltConnection[0];

    /// <summary>The player's hook: the prefab behind a PrefabId.</summary>
    public static void RegisterPrefab(PrefabId id, GameObject prefab) => prefabs[id.Value] = prefab;

    internal static void Clear()
    {
        mode = Mode.None;
        entities.Clear(); listeners.Clear(); tokenClasses.Clear(); prefabs.Clear(); SessionList.Clear();
    }

    internal static void Start(Mode m)
    {
        mode = m;
        foreach (var l in listeners.ToList()) Engine.Guard(l.BoltStartBegin);
    }

    public static void ShutdownImmediate()
    {
        mode = Mode.None;
        SessionList.Clear();
    }

    public static void RegisterTokenClass<T>() where T : IProtocolToken, new()
    {
        if (!tokenClasses.Contains(typeof(T))) tokenClasses.Add(typeof(T));
    }

    public static BoltEntity Instantiate(GameObject prefab) => Attach(UnityEngine.Object.Instantiate(prefab));
    public static BoltEntity Instantiate(GameObject prefab, Vector3 position, Quaternion rotation) => Attach(UnityEngine.Object.Instantiate(prefab, position, rotation));
    public static BoltEntity Instantiate(PrefabId prefabId) => Instantiate(prefabs[prefabId.Value]);
    public static BoltEntity Instantiate(PrefabId prefabId, Vector3 position, Quaternion rotation) => Instantiate(prefabs[prefabId.Value], position, rotation);

    /// <summary>Makes the object an entity this peer owns and runs Attached on its entity behaviours.</summary>
    public static BoltEntity Attach(GameObject gameObject)
    {
        var e = gameObject.GetComponent<BoltEntity>() ?? gameObject.AddComponent<BoltEntity>();
        if (e.attached) return e;
        e.attached = true;
        entities.Add(e);
        foreach (var b in e.Behaviours) Engine.Guard(b.Attached);
        return e;
    }

    public static void Destroy(GameObject gameObject)
    {
        gameObject.GetComponent<BoltEntity>()?.Detach();
        UnityEngine.Object.Destroy(gameObject);
    }

    /// <summary>One fixed step: SimulateOwner for owned, SimulateController for controlled entities.</summary>
    internal static void Simulate()
    {
        if (!IsRunning) return;
        foreach (var e in entities.ToList())
        {
            if (!e.attached || !e.gameObject.activeInHierarchy) continue;
            foreach (var b in e.Behaviours) Engine.Guard(b.SimulateOwner);
            if (e.HasControl)
                foreach (var b in e.Behaviours) Engine.Guard(b.SimulateController);
        }
    }

    /// <summary>Hands an event to this peer's listeners that its target names.</summary>
    internal static void Deliver(Bolt.Event evt)
    {
        if (!IsRunning) return;
        IEnumerable<object> to;
        if (evt.entity == null) to = listeners.Where(l => l.enabled).ToList();
        else
        {
            var e = evt.entity;
            bool reaches = evt.targets == EntityTargets.Everyone || (evt.targets == EntityTargets.OnlyOwner && e.IsOwner)
                || (evt.targets == EntityTargets.OnlyController && e.HasControl) || (evt.targets == EntityTargets.EveryoneExceptOwner && !e.IsOwner);
            to = reaches && e ? e.Behaviours.ToList() : new List<EntityBehaviour>();
        }
        foreach (var l in to)
        {
            var m = l.GetType().GetMethod("OnEvent", new[] { evt.GetType() });
            if (m != null) Engine.Guard(() => m.Invoke(l, new object[] { evt }));
        }
    }
}

namespace Bolt
{
    public struct PrefabId
    {
        public int Value;
        public PrefabId(int value) { Value = value; }
    }

    /// <summary>A replicated transform: the transform it follows.</summary>
    public class NetworkTransform
    {
        public Transform Target { get; internal set; }
    }

    public interface IState
    {
        void SetTransforms(NetworkTransform property, Transform simulate);
        void SetAnimator(Animator animator);
        Animator Animator { get; }
    }

    public abstract class NetworkState : IState
    {
        public void SetTransforms(NetworkTransform property, Transform simulate) => property.Target = simulate;
        public void SetAnimator(Animator animator) => Animator = animator;
        public Animator Animator { get; private set; }
    }

    public abstract class EntityBehaviour : MonoBehaviour
    {
        public BoltEntity entity => GetComponent<BoltEntity>();
        public virtual void Attached() { }
        public virtual void Detached() { }
        public virtual void SimulateOwner() { }
        public virtual void SimulateController() { }
        public virtual void ControlGained() { }
    }

    public abstract class EntityBehaviour<TState> : EntityBehaviour
    {
        public TState state => entity.GetState<TState>();
    }

    /// <summary>Listens while enabled: registers on OnEnable, leaves on OnDisable.</summary>
    public abstract class GlobalEventListenerBase : MonoBehaviour
    {
        void OnEnable() => BoltNetwork.listeners.Add(this);
        void OnDisable() => BoltNetwork.listeners.Remove(this);
        public virtual void BoltStartBegin() { }
    }

    public abstract class Event
    {
        internal BoltEntity entity;
        internal EntityTargets targets;
        protected static T Create<T>() where T : Event, new() => new T();
        protected static T Create<T>(BoltEntity entity, EntityTargets targets) where T : Event, new() => new T { entity = entity, targets = targets };
        public void Send() => BoltNetwork.Deliver(this);
    }
}

namespace Bolt.Matchmaking
{
    public static class BoltMatchmaking
    {
        /// <summary>Lists a session whose token is written into a packet, as the cloud would carry it.</summary>
        public static void CreateSession(string sessionID, IProtocolToken token)
        {
            var packet = new UdpPacket();
            int id = BoltNetwork.tokenClasses.IndexOf(token.GetType());
            if (id < 0) throw new InvalidOperationException("Token class not registered: " + token.GetType().Name);
            packet.WriteByte((byte)id);
            token.Write(packet);
            var session = new PhotonSession(packet) { Id = new Guid(BoltNetwork.SessionList.Count + 1, 0, 0, new byte[8]), HostName = sessionID };
            BoltNetwork.SessionList[session.Id] = session;
        }

        /// <summary>A join needs the session's host on another peer, which this stand-in does not have.</summary>
        public static void JoinSession(UdpSession session) => Debug.Log("Joining session " + session.HostName + ": no second peer to connect to");
    }
}

namespace Bolt.Utils
{
    public static class Extensions
    {
        public static T FindComponent<T>(this GameObject gameObject) => gameObject.GetComponent<T>() ?? gameObject.GetComponentInChildren<T>();
    }
}

namespace UdpKit
{
    public interface IProtocolToken
    {
        void Read(UdpPacket packet);
        void Write(UdpPacket packet);
    }

    /// <summary>A byte buffer written and read in order.</summary>
    public class UdpPacket
    {
        readonly List<byte> bytes = new List<byte>();
        public int Position;
        public void WriteByte(byte b) => bytes.Add(b);
        public void WriteBool(bool b) => bytes.Add(b ? (byte)1 : (byte)0);
        public void WriteInt(int i) => bytes.AddRange(BitConverter.GetBytes(i));
        public void WriteGuid(Guid g) => bytes.AddRange(g.ToByteArray());
        public byte ReadByte() => bytes[Position++];
        public bool ReadBool() => ReadByte() != 0;
        public int ReadInt() => BitConverter.ToInt32(Take(4), 0);
        public Guid ReadGuid() => new Guid(Take(16));
        byte[] Take(int n) { var b = bytes.GetRange(Position, n).ToArray(); Position += n; return b; }
    }

    public class UdpSession
    {
        public Guid Id { get; internal set; }
        public string HostName { get; internal set; }
    }
}

namespace UdpKit.Platform.Photon
{
    public class PhotonSession : UdpSession
    {
        readonly UdpPacket packet;
        internal PhotonSession(UdpPacket packet) { this.packet = packet; }

        /// <summary>Reads the token back into a new object of its registered class.</summary>
        public IProtocolToken GetProtocolToken()
        {
            packet.Position = 0;
            var token = (IProtocolToken)Activator.CreateInstance(BoltNetwork.tokenClasses[packet.ReadByte()]);
            token.Read(packet);
            return token;
        }
    }
}
