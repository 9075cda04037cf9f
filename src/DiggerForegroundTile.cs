/*
 * Foreground tile asset. It shows its sprite only in the editor, spawns its prefab at runtime, and
 * carries the isDiggable flag that GridController reads.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu]
public class DiggerForegroundTile : TileBase {
    public Sprite m_Sprite;
    public GameObject m_Prefab;
    public bool isDiggable;

    public override void GetTileData(Vector3Int location, ITilemap tilemap, ref TileData tileData)
    {
        tileData.sprite = Application.isPlaying ? null : m_Sprite;
        tileData.gameObject = m_Prefab;
        tileData.flags = TileFlags.InstantiateGameObjectRuntimeOnly;
    }
}
