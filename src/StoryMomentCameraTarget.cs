/*
 * A singleton point that can be moved to a story position and later sent back to where it stood
 * when Start ran.
 */
using Framework;
using UnityEngine;

public class StoryMomentCameraTarget : SingletonBehaviour<StoryMomentCameraTarget>
{
    private Vector3 _originalPosition;

    private void Start()
    {
        _originalPosition = transform.position;
    }

    public void SetPosition(Vector3 newPosition)
    {
        transform.position = newPosition;
    }

    public void SetBackToOriginalPosition()
    {
        transform.position = _originalPosition;
    }
}
