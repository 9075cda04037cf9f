/*
 * Registers the hopper with Bolt on start; on detach, it plays a death effect and places a
 * checkpoint block.
 */
using Bolt;
using UnityEngine;

public class TutorialHopperBehaviour : HopperBehaviour
{
    public Vector3 checkpointPosition;

    public void Start()
    {
        BoltNetwork.Attach(gameObject);
    }

    public override void Detached()
    {
        // Vector3.back shifts the effect 0.1 units toward negative z, so z=0 becomes z=-0.1.
        App.sfx.SpawnDeathEffect(transform.position + Vector3.back * 0.1f);
        App.game.AddBlock(Direction.S, checkpointPosition, BlockType.LevelCheckpoint);
    }
}
