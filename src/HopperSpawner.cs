/*
 * Bolt entity that spawns hoppers. The peer that controls NPCs attaches it and takes control.
 * SimulateController calls state.Spawn at most once per spawnInterval, as long as active plus
 * pending hoppers stay below maxHoppers. The OnSpawn callback plays the spawn animation. Only the
 * owner then waits out the delay and the idle animation, instantiates a hopper and takes control
 * of it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bolt;

public class HopperSpawner : EntityBehaviour<IHopperSpawnerState> 
{
    private const float SpawnDelay = 1.5f;
    private float lastSpawnTime;
    private int pendingHoppers;

    public float spawnInterval;
    public int maxHoppers;

    private Queue<BoltEntity> activeHoppers;
    private Animator anim;

    private void Start()
    {
        if(App.game.ControlsNpc)
            BoltNetwork.Attach(gameObject);
    }

    public override void Attached()
    {
        anim = GetComponentInChildren<Animator>();
        state.OnSpawn += () => {
            StartCoroutine(Spawn());
        };

        if(App.game.ControlsNpc)
            entity.TakeControl();
    }

    public override void ControlGained()
    {
        activeHoppers = new Queue<BoltEntity>(maxHoppers);
        // Backdates the timer so the first interval check passes at once.
        lastSpawnTime = Time.time - spawnInterval;
    }

    public override void SimulateController()
    {
        // Hoppers still in their spawn delay count toward the maximum.
        if(Time.time - lastSpawnTime > spawnInterval && activeHoppers.Count + pendingHoppers < maxHoppers)
        {
            lastSpawnTime = Time.time;
            pendingHoppers++;
            state.Spawn();
        }

        // Rotates the queue once. Entries that now equal null are dropped, and each drop restarts
        // the interval.
        int count = activeHoppers.Count;

        for(int i = 0; i < count; i++)
        {

            BoltEntity cur = activeHoppers.Dequeue();

            if(cur == null)
            {
                lastSpawnTime = Time.time;
            }else{
                activeHoppers.Enqueue(cur);
            }
        }
    }

    private IEnumerator Spawn()
    {
        anim.SetTrigger("Spawn");

        if(!entity.IsOwner) yield break;

        yield return new WaitForSeconds(SpawnDelay);

        yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).IsName("HopperSpawnerIdle"));

        BoltEntity newHopper = BoltNetwork.Instantiate(App.prefabs.hopper, transform.position, Quaternion.identity);
        pendingHoppers--;
        activeHoppers.Enqueue(newHopper);
        newHopper.TakeControl();
    }
}
