/*
 * Turns this object to face a given transform with world up kept upward, and does nothing for a
 * null target.
 */
using UnityEngine;

public class LookAtTransform : MonoBehaviour
{
    private void LookAtTarget(Transform targetTransform)
    {
        if (targetTransform != null)
        {
            transform.LookAt(targetTransform, Vector3.up);
        }
    }
}
