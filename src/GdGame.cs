/*
 * Runs the round flow of the hosted game scene. When the "game" scene loads on the host, it spawns
 * a character selector. StartGame then spawns the chosen character, plus the lava plane when this
 * peer controls NPCs, and starts the NextLevel coroutine. NextLevel swaps level prefabs, waits for
 * the tagged spawn and checkpoint objects to appear, and resets the player and lava. While
 * running, and only for the Digger, Update sends a next-level event at the checkpoint and kills
 * the digger once the lava reaches checkpoint height. Block add and remove requests go out as Bolt
 * events, and the Handle methods apply them to the current level's GridController.
 */
using Bolt;
using Bolt.Matchmaking;
using UdpKit;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;

public class GdGame : MonoBehaviour
{
    private LavaPlane lava;
    /// <summary>
    /// Indexed by currentLevelIndex % 2, so levels alternate: index 0 at the origin, 1 at x=100, 2
    /// back at the origin.
    /// </summary>
    private Vector3[] levelPos = {new Vector3(0,0,0), new Vector3(100,0,0)};
    public PlayableCharacter playedCharacter;
    GameObject playerObject;
    /// <summary>
    /// Starts true so no next-level event fires before NextLevel has finished. It is set true on
    /// sending, so the event goes out once per level.
    /// </summary>
    private bool triggeredLevel = true;

    public bool ControlsNpc => playedCharacter == PlayableCharacter.Digger || BoltNetwork.IsSinglePlayer;
    
    private int blockCount;
    public int BlockCount
    {
        get => blockCount;
        // Writes through this setter are clamped: setting -1 stores 0 and setting 5 stores 3.
        set => blockCount = Mathf.Clamp(value, 0, 3);
    }
    
    private bool isRunning;

    public List<GameObject> levels;
    GameObject currentLevel;
    GridController currentGridController;
    int currentLevelIndex;
    public Vector3 currentSpawnPosition;
    public Vector3 currentCheckpointPosition;

    private void Awake() {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }
    
    private void Update()
    {
        if (!isRunning || playedCharacter != PlayableCharacter.Digger)
            return;
        //Check for next level
        if ((playerObject.transform.position - currentCheckpointPosition).magnitude < 0.5f && !triggeredLevel)
        {
            triggeredLevel = true;
            NextLevelEvent.Create().Send();
        }

        //Check for fail
        // Death is triggered when the lava plane reaches the checkpoint's height. It repeats every
        // frame while that holds.
        if (ControlsNpc && currentCheckpointPosition.y <= lava.transform.position.y)
        {
            playerObject.GetComponent<DiggerBehaviour>().Die();
        }


    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Non-game scenes and non-hosting peers get no character selector.
        if (scene.name != "game" || !App.network.IsHosting)
        {
            Debug.Log("Not hosting or not game scene!");
            return;
        }

        // Restart network script
        App.network.enabled = false;
        App.network.enabled = true;

        Vector3 camPos = Camera.main.transform.position;
        camPos.z = 0f;
        // The selector is placed at the camera's x and y, with z forced to 0.
        BoltEntity g = BoltNetwork.Instantiate(App.prefabs.characterSelector);
        g.transform.position = camPos;
        g.GetComponent<CharacterSelectionScreen>().entity.TakeControl();
    }

    public void StartGame(PlayableCharacter character)
    {
        playedCharacter = character;
        BoltEntity e = BoltNetwork.Instantiate(playedCharacter == PlayableCharacter.Digger ? App.prefabs.diggerCharacter : App.prefabs.ghostCharacter);
        e.TakeControl();
        playerObject = e.gameObject;


        if (playedCharacter == PlayableCharacter.Digger || BoltNetwork.IsSinglePlayer) {
            BoltEntity entityplane = BoltNetwork.Instantiate(App.prefabs.lavaPlane, GetNextLevelPos(), Quaternion.identity);
            entityplane.TakeControl();
            lava = entityplane.GetComponent<LavaPlane>();
        }

        // On the first call currentLevel is null, so NextLevel skips the camera and destroy steps.
        StartCoroutine(NextLevel());

    }

    public IEnumerator NextLevel()
    {
        isRunning = false;
        // This writes the field directly, bypassing the BlockCount clamp.
        blockCount = 0;
        if (currentLevel != null)
        {
            var cam = currentLevel.GetComponentInChildren<CinemachineVirtualCamera>();
            // Dropping the old level's virtual camera priority to 0 lets another camera take over
            // during the one-second wait.
            cam.Priority = 0;
        }
        yield return new WaitForSeconds(1f);
        if (currentLevel != null)
        {
            Destroy(currentLevel);
            currentGridController = null;
        }
        yield return new WaitForEndOfFrame();
        // The index is read here and only incremented afterwards. On the first call levels[0]
        // spawns at levelPos[0], and the index becomes 1.
        currentLevel = Instantiate(levels[currentLevelIndex], GetNextLevelPos(), Quaternion.identity);
        currentGridController = currentLevel.GetComponent<GridController>();
        currentLevelIndex++;
        // These lookups can return null while the new level is not yet found; the WaitUntil below
        // retries both every frame until both exist.
        GameObject spawnPosition = GameObject.FindWithTag("SpawnPosition");
        GameObject checkpoint = GameObject.FindWithTag("Checkpoint");
        //Wait for level to be spawned
        yield return new WaitUntil(() =>
        {
            if (spawnPosition != null && checkpoint != null)
                return true;
            spawnPosition = GameObject.FindWithTag("SpawnPosition");
            checkpoint = GameObject.FindWithTag("Checkpoint");
            return false;
        });
        currentSpawnPosition = spawnPosition.transform.position;
        currentCheckpointPosition = checkpoint.transform.position;
        
        // Yielding the nested enumerator makes Unity run ResetLevel to completion before the level
        // is marked running.
        yield return ResetLevel();
        isRunning = true;
        triggeredLevel = false;
    }

    /// <summary>
    /// StartGame calls this before the first NextLevel, so the lava starts at levelPos[0], the same
    /// spot as the first level.
    /// </summary>
    private Vector3 GetNextLevelPos() => levelPos[currentLevelIndex % 2];

    public IEnumerator ResetLevel()
    {
        //reset player position
        playerObject.GetComponent<IResettable>().Reset(currentSpawnPosition);

        // *** LAVA
        // only reset plane position on digger step of lava level
        if (playedCharacter != PlayableCharacter.Digger && !BoltNetwork.IsSinglePlayer)
            yield break ;
        yield return lava.InitialPosition();
    }

    public float GetLavaLevel() => lava.transform.position.y;


    public Vector3 GetTilePositionAt(Vector3 worldPos) {
        // Snaps to the centre of the unit cell: (2.3, -0.7) becomes (2.5, -0.5).
        return new Vector3(Mathf.Floor(worldPos.x) + 0.5f, Mathf.Floor(worldPos.y) + 0.5f, 0);
    }

    public void RemoveBlock(Direction direction, Vector3 position) {
        var ev = BlockRemoveEvent.Create();
        ev.BlockPosition = position;
        ev.Direction = (int) direction;
        ev.Send();
    }

    public void AddBlock(Direction direction, Vector3 position, BlockType type)
    {
        var ev = BlockAddEvent.Create();
        ev.BlockPosition = position;
        ev.BlockType = (int) type;
        ev.Direction = (int) direction;
        ev.Send();
    }

    public void HandleBlockRemoveEvent(Direction dir, Vector3 pos)
    {
        // The value returned by TryToRemoveBlock is passed on to the digger's Slash animation.
        var tilt = currentGridController.TryToRemoveBlock(pos, dir);
        FindObjectOfType<DiggerBehaviour>().Slash(dir, tilt);
    }

    public void HandleBlockAddEvent(Direction dir, Vector3 pos, BlockType type)
    {
        currentGridController.TryToCreateBlock(pos, type, dir);
    }
}
