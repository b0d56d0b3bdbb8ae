using UnityEngine;

public class TemplateObject : MonoBehaviour
{
    [SerializeField] private bool DrawGizmos = true;
    [Min(0)] public int MaxOffset;
    [Range(0, 100)] public int StayEmptyChance;
    public ObjectVariant[] Variants;


    /// <summary>
    /// Returns null for an empty roll; offset is the chosen variant's.
    /// </summary>
    public GameObject GetRandomVariant(out Vector2 offset)
    {
        // offset is default vector so that not using an offset doesn't take extra effort
        offset = Vector2.zero;

        // check empty roll
        if (Director.Instance.Random.Next(0, 100) < StayEmptyChance)
        {
            return null;
        }

        // total weight
        int totalWeight = 0;
        for (int i = 0; i < Variants.Length; i++)
        {
            totalWeight += Variants[i].Weight;
        }

        //abomination
        int index = 0;
        // Sequential weighted draw: each variant wins with weight / remaining weight, which
        // overall is proportional to weight. The last variant takes whatever is left.
        for (int n = Variants.Length - 1; index < n; index++)
        {
            if (Director.Instance.Random.Next(0, totalWeight) < Variants[index].Weight)
            {
                break;
            }
            totalWeight -= Variants[index].Weight;
        }

        // get offset
        offset = Variants[index].Offset;

        return Variants[index].Prefab;
    }
}
