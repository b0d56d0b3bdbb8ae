/*
 * Serializable entry pairing a prefab with a relative selection weight and a positional offset.
 */
using UnityEngine;

[System.Serializable]
public struct ObjectVariant
{
    /// <summary>
    /// The Min attribute only limits values entered in the Inspector; code can still assign 0 or
    /// less.
    /// </summary>
    [Min(1)] public int Weight;
    public GameObject Prefab;
    public Vector2 Offset;
}
