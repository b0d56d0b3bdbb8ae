using UnityEngine;
using UnityEngine.InputSystem;

public class ParallaxLayer : MonoBehaviour
{
    [SerializeField, Range(0f, 1f)] private float SmoothTime = 0.5f;
    [SerializeField] private float MaxSpeed = 20f;
    [SerializeField, Range(-1f, 1f)] private float Sensitivity = 1f;
    [SerializeField] private float MaxMouseDistance = 10;
    [SerializeField] private float MaxDistance = 1;
    [SerializeField] private Vector2 FocalPoint;

    private Vector2 _origin;
    private Vector2 _velocity;

    private void Awake()
    {
        _origin = transform.position;
    }


    private void Update()
    {
        // determine mouse position
        float diffX = Camera.main.ScreenToWorldPoint(Mouse.current.position.ReadValue() + FocalPoint).x - _origin.x;
        diffX = Mathf.Clamp(diffX, -MaxMouseDistance, MaxMouseDistance) / MaxMouseDistance;

        Vector2 target = Vector2.right * (diffX * MaxDistance * Sensitivity) + _origin;

        transform.position = Vector2.SmoothDamp(transform.position, target, ref _velocity, SmoothTime, MaxSpeed, Time.unscaledDeltaTime);
    }


    private void OnDrawGizmos()
    {
#if UNITY_EDITOR
        Gizmos.color = Color.cyan;
        Gizmos.DrawSphere(transform.position, 0.5f);
#endif
    }
}
