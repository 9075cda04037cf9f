/*
 * Edits the foreground and overlays tilemaps under this Grid. The public Try methods shift a world
 * position one cell in a compass direction. AddBlock then fills only an empty foreground cell, and
 * RemoveBlock clears only diggable tiles. Both also clear the overlay tile in that cell.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class GridController : MonoBehaviour {

    private Grid grid;
    private Tilemap foreground;
    private Tilemap overlays;

    void Start()
    {
        grid = gameObject.GetComponent<Grid>();
        foreground = transform.Find("foreground").GetComponent<Tilemap>();
        overlays = transform.Find("overlays").GetComponent<Tilemap>();
    }

    void AddBlock(Vector3 worldPos, TileBase tileBase)
    {
        Vector3Int pos = grid.WorldToCell(worldPos);

        // An occupied cell is never overwritten.
        if(foreground.HasTile(pos)) return;

        foreground.SetTile(pos, tileBase);
        overlays.SetTile(pos, null);

        Debug.Log("Added block " + tileBase.name + " at " + pos);
    }

    /// <summary>
    /// Returns true only when a non-diggable tile blocks the dig. An empty cell and a successful
    /// removal both return false.
    /// </summary>
    bool RemoveBlock(Vector3 worldPos)
    {
        Vector3Int pos = grid.WorldToCell(worldPos);

        if(!foreground.HasTile(pos)) 
        {
            return false;
        }

        if(!((DiggerForegroundTile)foreground.GetTile(pos)).isDiggable)
        {
            return true;
        }

        foreground.SetTile(pos, null);
        overlays.SetTile(pos, null);

        return false;
    }

    public void TryToCreateBlock(Vector3 position, BlockType blockType, Direction direction)
    {
        Vector3 blockOffset = Vector3.zero;

        // A Direction outside these four cases leaves the offset at zero, so the cell at position
        // itself is used.
        switch(direction)
        {
            case Direction.E:
                blockOffset = Vector3.right;
                break;

            case Direction.W:
                blockOffset = Vector3.left;
                break;

            case Direction.S:
                blockOffset = Vector3.down;
                break;

            case Direction.N:
                blockOffset = Vector3.up;
                break;
        }

        position += blockOffset;

        // Every type except LevelCheckpoint, Stone included, places the ghost block tile.
        TileBase blockTile = App.prefabs.GhostBlock; 

        switch(blockType)
        {
            case BlockType.LevelCheckpoint:
                blockTile = App.prefabs.LevelCheckpoint;
                break;
        }

        AddBlock(position, blockTile);
    }

    public bool TryToRemoveBlock(Vector3 position, Direction direction)
    {
        Vector3 blockOffset = Vector3.zero;

        switch(direction)
        {
            case Direction.E:
                blockOffset = Vector3.right;
                break;

            case Direction.W:
                blockOffset = Vector3.left;
                break;

            case Direction.S:
                blockOffset = Vector3.down;
                break;

            case Direction.N:
                blockOffset = Vector3.up;
                break;
        }
        
        position += blockOffset;

        // True means an undiggable tile blocked the dig.
        return RemoveBlock(position);
    }
}
