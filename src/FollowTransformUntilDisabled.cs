/*
 * Copies a target's world position and rotation onto this object every frame. Disabling clears the
 * target, so it must be set again after re-enabling.
 */
using UnityEngine;

public class FollowTransformUntilDisabled : MonoBehaviour
{
    Transform _targetTransform;

    public void SetTransformToFollow(Transform followTransform)
    {
        _targetTransform = followTransform;
    }

    void OnDisable()
    {
        _targetTransform = null;
    }

    private void Update()
    {
        if(_targetTransform != null)
        {
            transform.position = _targetTransform.position;
            transform.rotation = _targetTransform.rotation; 
        }
    }
}
