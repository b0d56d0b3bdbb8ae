using UnityEngine;

/// <summary>
/// Holds the camera rect of one room in level space.
/// </summary>
public class CameraBounds : MonoBehaviour
{
    public BoundsInt Bounds;
    public bool DrawBounds = true;
}
