/*
 * Mirrors the object across the vertical axis by negating its z angle.
 */
using UnityEngine;

public class MirrorRotation : MonoBehaviour, IMirrorable
{
    public void Mirror()
    {
        float angle = -transform.eulerAngles.z;
        transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
    }
}
