/*
 * Detaches this object to the scene root on start, keeping its world pose.
 */
using UnityEngine;

public class Deparent : MonoBehaviour
{
    void Start()
    {
        transform.parent = null;
    }
}
