using UnityEngine;

/// <summary>
/// Marks a hazard in a room's Hazards: what it costs from the room's budget and the depth it unlocks at.
/// </summary>
public class DifficultyObject : MonoBehaviour
{
    [Min(0)] public int Cost = 1;
    [Min(0)] public int MinDepth;
}
