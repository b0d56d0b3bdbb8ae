/*
 * Builds a capsule-shaped collider out of two child objects, a box with a circle on top, each on
 * its own physics layer. Awake derives both shapes from Size and Offset. The circle's radius is
 * half the width and the box takes the remaining height. OnEnable and OnDisable switch both child
 * colliders together, which is how PlayerController swaps this shape out for its swim collider.
 */
using UnityEngine;

public class BulletCollider2D : MonoBehaviour
{
    public Vector2 Size;
    public Vector2 Offset;
    CircleCollider2D _circle;
    BoxCollider2D _box;

    void Awake()
    {
        // Example: Size (1, 2) gives radius 0.5 and box height 1.5. The box is centred 0.75 above
        // Offset and the circle 1.5 above it, so the circle's top reaches exactly Size.y.
        float radius = Size.x * 0.5f;
        float boxHeight = Size.y - radius;

        GameObject boxContainer = new GameObject("Primary Collider");
        GameObject circleContainer = new GameObject("Secondary Collider");

        boxContainer.transform.SetParent(transform);
        boxContainer.transform.localPosition = Vector3.zero;
        boxContainer.layer = LayerMask.NameToLayer("PlayerPrimary");

        circleContainer.transform.SetParent(transform);
        circleContainer.transform.localPosition = Vector3.zero;
        circleContainer.layer = LayerMask.NameToLayer("PlayerSecondary");

        _box = boxContainer.AddComponent<BoxCollider2D>();
        _box.size = new Vector2(2f * radius, boxHeight);
        _box.offset = Offset + Vector2.up * 0.5f * boxHeight;

        _circle = circleContainer.AddComponent<CircleCollider2D>();
        _circle.radius = radius;
        _circle.offset = Offset + Vector2.up * boxHeight;
    }

    void OnEnable()
    {
        if (_circle != null) { _circle.enabled = true; }
        if (_box != null) { _box.enabled = true; }
    }
    void OnDisable()
    {
        // Turning off the colliders, rather than the child objects, leaves the children in place
        // for when the component is enabled again.
        if (_circle != null) { _circle.enabled = false; }
        if (_box != null) { _box.enabled = false; }
    }

}
