// The project's Bolt asset code: the states, events, listener bases and prefab ids that Bolt
// generates from the project's Bolt assets, written by hand in that generated shape.
using System;
using Bolt;
using UnityEngine;

public interface ICharacterSelectorState : IState
{
    int SelectedCharHost { get; set; }
    int SelectedCharClient { get; set; }
}

public interface IDiggerState : IState
{
    NetworkTransform Transform { get; }
    bool IsGrounded { get; set; }
    float Speed { get; set; }
    Vector2 Velocity { get; set; }
    bool PlayDust { get; set; }
    bool IsFlipped { get; set; }
    bool HasShovel { get; set; }
}

public interface IGhostState : IState
{
    NetworkTransform Transform { get; }
    NetworkTransform BallTransform { get; }
    bool IsDashing { get; set; }
    bool IsStrained { get; set; }
    bool CanDash { get; set; }
    Vector2 Velocity { get; set; }
    Vector2 BallVelocity { get; set; }
}

public interface IBatState : IState
{
    NetworkTransform Transform { get; }
}

public interface IHopperState : IState
{
    NetworkTransform Transform { get; }
    Vector2 Velocity { get; set; }
}

public interface IHopperSpawnerState : IState
{
    void Spawn();
    event Action OnSpawn;
}

public interface ILavaState : IState
{
    float Height { get; set; }
    float Intensity { get; set; }
}

public interface IShovelState : IState
{
    NetworkTransform Transform { get; }
    int Rotation { get; set; }
    bool Collided { get; set; }
}

class CharacterSelectorState : NetworkState, ICharacterSelectorState
{
    public int SelectedCharHost { get; set; }
    public int SelectedCharClient { get; set; }
}

class DiggerState : NetworkState, IDiggerState
{
    public NetworkTransform Transform { get; } = new NetworkTransform();
    public bool IsGrounded { get; set; }
    public float Speed { get; set; }
    public Vector2 Velocity { get; set; }
    public bool PlayDust { get; set; }
    public bool IsFlipped { get; set; }
    public bool HasShovel { get; set; }
}

class GhostState : NetworkState, IGhostState
{
    public NetworkTransform Transform { get; } = new NetworkTransform();
    public NetworkTransform BallTransform { get; } = new NetworkTransform();
    public bool IsDashing { get; set; }
    public bool IsStrained { get; set; }
    public bool CanDash { get; set; }
    public Vector2 Velocity { get; set; }
    public Vector2 BallVelocity { get; set; }
}

class BatState : NetworkState, IBatState
{
    public NetworkTransform Transform { get; } = new NetworkTransform();
}

class HopperState : NetworkState, IHopperState
{
    public NetworkTransform Transform { get; } = new NetworkTransform();
    public Vector2 Velocity { get; set; }
}

class HopperSpawnerState : NetworkState, IHopperSpawnerState
{
    public event Action OnSpawn;
    public void Spawn() => OnSpawn?.Invoke();
}

class LavaState : NetworkState, ILavaState
{
    public float Height { get; set; }
    public float Intensity { get; set; }
}

class ShovelState : NetworkState, IShovelState
{
    public NetworkTransform Transform { get; } = new NetworkTransform();
    public int Rotation { get; set; }
    public bool Collided { get; set; }
}

public class BlockAddEvent : Bolt.Event
{
    public Vector3 BlockPosition { get; set; }
    public int BlockType { get; set; }
    public int Direction { get; set; }
    public static BlockAddEvent Create() => Create<BlockAddEvent>();
}

public class BlockRemoveEvent : Bolt.Event
{
    public Vector3 BlockPosition { get; set; }
    public int Direction { get; set; }
    public static BlockRemoveEvent Create() => Create<BlockRemoveEvent>();
}

public class NextLevelEvent : Bolt.Event
{
    public static NextLevelEvent Create() => Create<NextLevelEvent>();
}

public class CharSelectionEvent : Bolt.Event
{
    public int Character { get; set; }
    public static CharSelectionEvent Create(BoltEntity entity) => Create<CharSelectionEvent>(entity, EntityTargets.Everyone);
    public static CharSelectionEvent Create(BoltEntity entity, EntityTargets targets) => Create<CharSelectionEvent>(entity, targets);
}

public class DrownEvent : Bolt.Event
{
    public Vector3 Position { get; set; }
    public static DrownEvent Create(BoltEntity entity) => Create<DrownEvent>(entity, EntityTargets.Everyone);
    public static DrownEvent Create(BoltEntity entity, EntityTargets targets) => Create<DrownEvent>(entity, targets);
}

public class RespawnEvent : Bolt.Event
{
    public static RespawnEvent Create(BoltEntity entity) => Create<RespawnEvent>(entity, EntityTargets.Everyone);
    public static RespawnEvent Create(BoltEntity entity, EntityTargets targets) => Create<RespawnEvent>(entity, targets);
}

public class HopperPoppedEvent : Bolt.Event
{
    public static HopperPoppedEvent Create(BoltEntity entity) => Create<HopperPoppedEvent>(entity, EntityTargets.Everyone);
    public static HopperPoppedEvent Create(BoltEntity entity, EntityTargets targets) => Create<HopperPoppedEvent>(entity, targets);
}

public class ShovelPickedUpEvent : Bolt.Event
{
    public static ShovelPickedUpEvent Create(BoltEntity entity) => Create<ShovelPickedUpEvent>(entity, EntityTargets.Everyone);
    public static ShovelPickedUpEvent Create(BoltEntity entity, EntityTargets targets) => Create<ShovelPickedUpEvent>(entity, targets);
}

public static class BoltPrefabs
{
    public static readonly PrefabId BatEnemy = new PrefabId(1);
}

namespace Bolt
{
    public class GlobalEventListener : GlobalEventListenerBase
    {
        public virtual void OnEvent(BlockAddEvent evnt) { }
        public virtual void OnEvent(BlockRemoveEvent evnt) { }
        public virtual void OnEvent(NextLevelEvent evnt) { }
    }

    public class EntityEventListener<TState> : EntityBehaviour<TState>
    {
        public virtual void OnEvent(CharSelectionEvent evnt) { }
        public virtual void OnEvent(DrownEvent evnt) { }
        public virtual void OnEvent(RespawnEvent evnt) { }
        public virtual void OnEvent(HopperPoppedEvent evnt) { }
        public virtual void OnEvent(ShovelPickedUpEvent evnt) { }
    }
}
