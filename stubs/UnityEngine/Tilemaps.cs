// A stand-in for Unity's API, not Unity: tiles and tilemaps.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Tilemaps
{
    public class TileBase : ScriptableObject { }

    public class Tilemap : Component
    {
        readonly Dictionary<Vector3Int, TileBase> _tiles = new();

        // The tight bounds of the tiles; empty when there are none.
        public BoundsInt cellBounds
        {
            get
            {
                if (_tiles.Count == 0) { return new(); }
                Vector3Int min = _tiles.Keys.Aggregate(Vector3Int.Min), max = _tiles.Keys.Aggregate(Vector3Int.Max);
                return new(min, max - min + new Vector3Int(1, 1, 1));
            }
        }

        public TileBase GetTile(Vector3Int position) => _tiles.GetValueOrDefault(position);

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null) { _tiles.Remove(position); }
            else { _tiles[position] = tile; }
        }

        // x fastest, then y, then z.
        public TileBase[] GetTilesBlock(BoundsInt bounds) => Cells(bounds).Select(GetTile).ToArray();

        public void SetTilesBlock(BoundsInt bounds, TileBase[] tiles)
        {
            int i = 0;
            foreach (Vector3Int cell in Cells(bounds)) { SetTile(cell, tiles[i++]); }
        }

        public void ClearAllTiles() => _tiles.Clear();

        // The bounds are always tight here.
        public void CompressBounds() { }

        static IEnumerable<Vector3Int> Cells(BoundsInt b) =>
            from z in Enumerable.Range(b.min.z, b.size.z) from y in Enumerable.Range(b.min.y, b.size.y)
            from x in Enumerable.Range(b.min.x, b.size.x) select new Vector3Int(x, y, z);
    }
}
