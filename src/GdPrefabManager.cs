/*
 * Holds prefab, effect and tile references set in the Unity inspector. Inspector headers group
 * them into Effects and Blocks, for other code to instantiate or place.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Tilemaps;

#pragma warning disable 649

public class GdPrefabManager : MonoBehaviour
{
    public GameObject hopper;
    public GameObject characterSelector;
    public GameObject ghostCharacter;
    public GameObject ball;
    public GameObject shovelProjectile;
    public GameObject diggerCharacter;
    public GameObject lavaPlane;

    [Header("Effects")]
    public GameObject digEffect;
    public GameObject diggerDrownEffect;
    public GameObject enemyDeathEffect;
    public GameObject collectEffect;
    public GameObject hopperPop;
    public GameObject slashEffect;
    public GameObject tiltEffect;

    [Header("Blocks")]
    public TileBase LevelCheckpoint;
    public TileBase GhostBlock;
}
