/*
 * Lists tiles the generator handles specially when mirroring a room: Set marks tiles moved one
 * cell left, Couples pairs tiles swapped for each other.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "new TileBaseSet", menuName = "Brackeys2023/TileBase Set")]
public class TileBaseSet : ScriptableObject
{
    [System.Serializable]
    public struct TileBaseCouple
    {
        public TileBase A;
        public TileBase B;
    }

    public TileBase[] Set;
    public TileBaseCouple[] Couples;


    public bool Contains(TileBase tile)
    {
        return Set.Contains(tile);
    }


    public TileBase GetOther(TileBase tile)
    {
        TileBaseCouple couple = Couples.ToList().Find((c) => c.A == tile || c.B == tile);
        // On no match Find returns a default couple, whose null tiles give null.
        if (couple.A == null || couple.B == null)
        {
            return null;
        }

        return couple.A != tile ? couple.A : couple.B;
    }
}
