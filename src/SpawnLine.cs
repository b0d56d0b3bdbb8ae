using UnityEngine;

public class SpawnLine : MonoBehaviour, ISpawnPointProvider
{
    [Min(1)] public int Width = 1;
    public const float THICKNESS = 5f;


    /// <summary>
    /// Picks an integer step, so points land on whole-unit spacing from -Width/2 up to Width/2 - 1,
    /// rotated with the line.
    /// </summary>
    public Vector2 GetRandomPoint()
    {
        // due to the thickeness, width is full width
        float halfWidth = Width * 0.5f;
        // random x position
        return transform.position
            + Quaternion.AngleAxis(transform.eulerAngles.z, Vector3.forward)
            * (Vector2.right * (Director.Instance.Random.Next(0, Width) - halfWidth));
    }
}
