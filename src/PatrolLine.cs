/*
 * Moves the object between origin plus A and origin plus B at Speed units per second, eased by the
 * curve, with Phase offsetting where the cycle starts.
 */
using UnityEngine;

public class PatrolLine : MonoBehaviour, IMirrorable
{
    [SerializeField] private Vector2Int A = Vector2Int.left;
    [SerializeField] private Vector2Int B = Vector2Int.right;
    [SerializeField] private float Speed = 1;
    [SerializeField] private AnimationCurve Easing = AnimationCurve.EaseInOut(0, 0, 1, 1);
    [SerializeField, Range(0, 1)] private float Phase;

    private Vector2 _origin;
    private float _distance;
    private float _time;


    private void OnEnable()
    {
        GameEvents.OnLevelShift += OnLevelShift;
    }


    private void OnDisable()
    {
        GameEvents.OnLevelShift -= OnLevelShift;
    }


    private void OnLevelShift(Vector2Int offset)
    {
        transform.position += (Vector3Int)offset;
        // Update recomputes the position from _origin every frame, so shifting only the transform
        // would be undone.
        _origin += offset;
    }


    private void Awake()
    {
        _origin = transform.position;
        _distance = (B - A).magnitude;
    }


    public void Mirror()
    {
        // mirrored patrol line is calculated with positions for A and B being in fixed locations
        A.x = -A.x;
        B.x = -B.x;
    }


    private void Update()
    {
        // do the thing
        _time += Time.deltaTime * Speed / _distance;
        // One out-and-back trip spans a _time of 2; e.g. A to B of 2 units at Speed 1 takes 4
        // seconds.
        _time %= 2f;
        // position function, determine device position
        float pos = Easing.Evaluate(Mathf.PingPong(Phase + _time, 1) % 2f);
        transform.position = Vector3.Lerp(_origin + A, _origin + B, pos);
    }
}
