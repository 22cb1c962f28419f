/*
 * Per-tooth data for a skinned tooth: its renderer, an optional target transform, a rigidbody
 * reference, and a rotation from a pivot toward a pliers-direction point. Hiding a tooth only
 * disables its renderer.
 */
using UnityEngine;

public class Tooth : MonoBehaviour
{
    [SerializeField] private SkinnedMeshRenderer _toothRenderer;
    [SerializeField] private bool _useTransformTarget;
    [SerializeField] private Transform _targetTransform;

    [SerializeField] private Transform _toothPivotPosition;
    [SerializeField] private Transform _toothPliersDirectionPosition;
    [SerializeField] private Rigidbody _rigidBodyToothPrefab;

    public bool IsVisible { get; private set; } = true;

    public SkinnedMeshRenderer ToothRenderer 
    {   
        get
        {
            // When none is assigned, falls back to a renderer on this object and caches it.
            if(_toothRenderer == null)
            {
                _toothRenderer = GetComponent<SkinnedMeshRenderer>();
            }
            return _toothRenderer;
        }
    }

    public bool UseTransformTarget => _useTransformTarget;
    public Transform TargetTransform => _targetTransform;

    public Quaternion PliersDirection
    {
        get
        {
            // Looks from the pivot toward the direction point with world up; for example, a point
            // straight along +z from the pivot gives the identity rotation.
            return Quaternion.LookRotation(_toothPliersDirectionPosition.position - _toothPivotPosition.position,Vector3.up);
        }
    }

    public Rigidbody RigidBodyTooth => _rigidBodyToothPrefab;
    public void SetToothVisible(bool visible)
    {
        IsVisible = visible;
        ToothRenderer.enabled = visible;

    }

    private void OnDrawGizmos()
    {
        if (_toothPivotPosition == null || _toothPliersDirectionPosition == null)
            return;

        Gizmos.color = Color.yellow;

        // The line is 0.1 units long and starts at the mesh bounds centre, not at the pivot.
        Gizmos.DrawLine(ToothRenderer.bounds.center, ToothRenderer.bounds.center + PliersDirection * Vector3.forward * 0.1f);
    }
}
