/*
 * Spins the object about its local Y axis at 30 degrees per second, independent of frame rate.
 */
using UnityEngine;

public class ConstantRotation : MonoBehaviour
{
    private void Update()
    {
        transform.Rotate(0f, 30f * Time.deltaTime, 0f);
    }
}
