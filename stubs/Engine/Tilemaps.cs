// Stand-in for Unity's Grid and Tilemap: unit cells from the grid's position; a tile whose data names
// a gameObject gets that prefab instantiated at the cell centre under the tilemap, destroyed when the
// cell is cleared.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Grid : Behaviour
    {
        /// <summary>
        /// Cells here are unit-sized with z always 0, unlike Unity's Grid, which applies its
        /// cellSize and the transform's rotation and scale.
        /// </summary>
        public Vector3Int WorldToCell(Vector3 worldPosition)
        {
            var d = worldPosition - transform.position;
            return new Vector3Int((int)Mathf.Floor(d.x), (int)Mathf.Floor(d.y), 0);
        }
    }
}

namespace UnityEngine.Tilemaps
{
    public class TileBase : ScriptableObject
    {
        public virtual void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData) { }
    }

    public class ITilemap { }

    public struct TileData
    {
        public Sprite sprite;
        public GameObject gameObject;
        public TileFlags flags;
    }

    [System.Flags]
    public enum TileFlags { None = 0, InstantiateGameObjectRuntimeOnly = 1 << 4 }

    public class Tilemap : Behaviour
    {
        Dictionary<(int, int), TileBase> tiles = new Dictionary<(int, int), TileBase>();
        Dictionary<(int, int), GameObject> spawned = new Dictionary<(int, int), GameObject>();

        public TileBase GetTile(Vector3Int position) => tiles.TryGetValue((position.x, position.y), out var t) ? t : null;
        public bool HasTile(Vector3Int position) => tiles.ContainsKey((position.x, position.y));

        public void SetTile(Vector3Int position, TileBase tile)
        {
            var key = (position.x, position.y);
            if (spawned.TryGetValue(key, out var old)) { Destroy(old); spawned.Remove(key); }
            if (tile == null) { tiles.Remove(key); return; }
            tiles[key] = tile;
            if (gameObject.live) Spawn(key);
        }

        void Spawn((int x, int y) key)
        {
            // Only the gameObject of the tile data is used; Unity's Tilemap also draws the tile's
            // sprite.
            var data = new TileData();
            tiles[key].GetTileData(new Vector3Int(key.x, key.y, 0), new ITilemap(), ref data);
            if (data.gameObject != null)
                spawned[key] = Instantiate(data.gameObject, transform.position + new Vector3(key.x + 0.5f, key.y + 0.5f, 0), Quaternion.identity, transform);
        }

        internal override void OnLive() { foreach (var key in tiles.Keys.ToList()) Spawn(key); }

        internal override void CopyFrom(Component src, Dictionary<Object, Object> map)
        {
            tiles = new Dictionary<(int, int), TileBase>(((Tilemap)src).tiles);
        }
    }
}
