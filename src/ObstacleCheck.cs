/*
 * Probes for colliders on the Mask layers at this object's position, using either a circle or a
 * box rotated with the object. FixedUpdate records the raw physics result. LateUpdate turns it
 * into a grace timer and a previous-frame flag. IsHit stays true for CoyoteTime seconds after
 * contact ends. HitNow is true only while a new contact has not yet passed through LateUpdate.
 */
using UnityEngine;

public class ObstacleCheck : MonoBehaviour
{
    public enum CheckType { Circle, Box }
    public CheckType Type;
    public float CircleRadius = 0.6f;
    public Vector2 BoxSize = new Vector2(0.5f, 0.5f);
    public LayerMask Mask;
    public float CoyoteTime;

    [SerializeField] bool _isHit;
    [SerializeField] bool _hitPrev;
    float _timeSinceHit;

    public bool IsHit => _timeSinceHit <= CoyoteTime;

    public bool HitNow => !_hitPrev && _isHit;

    void Awake()
    {
        // Starting at MaxValue makes IsHit false until the first real contact, whatever CoyoteTime
        // is.
        _timeSinceHit = float.MaxValue;
    }

    void FixedUpdate()
    {
        switch (Type)
        {
            case CheckType.Circle:
                _isHit = Physics2D.OverlapCircle(transform.position, CircleRadius, Mask);
                break;
            case CheckType.Box:
                _isHit = Physics2D.OverlapBox(transform.position, BoxSize, transform.eulerAngles.z, Mask);
                break;
        }
    }

    void LateUpdate()
    {
        if (_isHit)
        {
            _timeSinceHit = 0f;
        }
        else
        {
            // Example: CoyoteTime 0.1 at 60 frames per second keeps IsHit true for about six
            // frames after leaving the surface.
            _timeSinceHit += Time.deltaTime;
        }
        _hitPrev = _isHit;
    }
}
