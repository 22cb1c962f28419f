/*
 * Unlocks and shows the system cursor once, when the object starts.
 */
using UnityEngine;

public class EnableMouseCursor : MonoBehaviour
{
    private void Start()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
}
