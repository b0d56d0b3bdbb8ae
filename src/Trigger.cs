using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A trigger that filters by layer, with optional single use through Once and Active.
/// </summary>
public class Trigger : MonoBehaviour
{
    [SerializeField] private LayerMask Mask;
    [SerializeField] private UnityEvent OnTriggerEnter;
    [SerializeField] private UnityEvent OnTriggerStay;
    [SerializeField] private UnityEvent OnTriggerExit;
    [Tooltip("Trigger only once on enter and then deactivate until manually activated again")]
    public bool Once;
    /// <summary>
    /// Inactive triggers ignore enter, stay and exit alike.
    /// </summary>
    [field: SerializeField] public bool Active { get; set; }


    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!Active)
        {
            return;
        }

        // do nothing if the object is not part of the specified layer
        if ((Mask & 1 << collision.gameObject.layer) != 1 << collision.gameObject.layer)
        {
            return;
        }

        OnTriggerEnter?.Invoke();
        // trigger a single time by disabling itself
        if (Once)
        {
            // Stay and exit callbacks are also silenced until Active is set again.
            Active = false;
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (!Active)
        {
            return;
        }

        // do nothing if the object is not part of the specified layer
        if ((Mask & 1 << collision.gameObject.layer) != 1 << collision.gameObject.layer)
        {
            return;
        }

        OnTriggerStay?.Invoke();
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (!Active)
        {
            return;
        }

        // do nothing if the object is not part of the specified layer
        if ((Mask & 1 << collision.gameObject.layer) != 1 << collision.gameObject.layer)
        {
            return;
        }

        OnTriggerExit?.Invoke();
    }
}
