/*
 * Turns the object toward the mouse, easing each frame from its starting local rotation toward an
 * offset of up to maxAngle degrees in yaw and pitch.
 */
using UnityEngine;

public class SecurityCameraFollow : MonoBehaviour
{
    public float sensitivity = 0.1f;
    public float maxAngle = 40f;
    private Vector3 defaultRotation;
    
    void Start()
    {
        defaultRotation = transform.localEulerAngles; // Store the original rotation
    }

    void Update()
    {
        // Maps the cursor to -1..1 across the screen; for example, at the right edge mouseX is 1,
        // which with maxAngle 40 gives a yaw of defaultRotation.y - 40.
        float mouseX = ((Input.mousePosition.x / Screen.width) - 0.5f) * 2;
        float mouseY = ((Input.mousePosition.y / Screen.height) - 0.5f) * 2;

        float yRotation = defaultRotation.y - mouseX * maxAngle;
        float xRotation = defaultRotation.x - mouseY * maxAngle;

        Vector3 targetRotation = new Vector3(xRotation, yRotation, defaultRotation.z);
        transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.Euler(targetRotation), Time.deltaTime * (sensitivity * 10f));
    }
}
