using UnityEngine;

public static class Helper
{
    /// <summary>
    /// The smallest bounds that hold every given bounds with cells; bounds of zero size are skipped,
    /// so none gives an empty bounds.
    /// </summary>
    public static BoundsInt Encapsulate(params BoundsInt[] bounds)
    {
        BoundsInt result = new();
        bool empty = true;
        foreach (BoundsInt b in bounds)
        {
            if (b.size.x <= 0 || b.size.y <= 0 || b.size.z <= 0)
            {
                continue;
            }

            Vector3Int min = empty ? b.min : Vector3Int.Min(result.min, b.min);
            Vector3Int max = empty ? b.max : Vector3Int.Max(result.max, b.max);
            result = new BoundsInt(min, max - min);
            empty = false;
        }
        return result;
    }
}
