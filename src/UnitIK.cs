using System;
using Framework;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UtilityModule;
using Random = UnityEngine.Random;

/// <summary>
/// Drives this unit's head and hand IK. Only the owner whose local participant uses this unit
/// computes targets and weights. The weights reach other peers through owner-write
/// NetworkVariables, and every peer applies them to the constraints in the change callbacks.
/// </summary>
public class UnitIK : NetworkBehaviour
{
    #region Inspector

    [SerializeField] private FloatRange _minMaxHeadLookDistance;
    
    [SerializeField] private FloatRange _minMaxHeadIKLookWeight;
    
    [SerializeField] private float _headIKWeightLerpSpeed;
    
    [SerializeField] private float _headLookPosLerpSpeed;
    
    [Space]
    [SerializeField] private FloatRange _minMaxHandLookDistance;
    
    [SerializeField] private FloatRange _minMaxHandIKLookWeight;
    
    [SerializeField] private FloatRange _minMaxHandIKTableHeightOffset;
    
    [SerializeField] private float _handIKWeightLerpSpeed;
    
    [SerializeField] private float _handLookPosLerpSpeed;
    
    [SerializeField] private float _fingerFromWristDistance;
    
    [SerializeField] private float _maxHandRotationAngleOffset;
    
    [SerializeField] private float _expectedMaxHandToShoulderAngle;
    
    [Space]
    [SerializeField] private FloatRange _headFreneticismMinMax;
    
    [SerializeField] private float _headFreneticismGrowthSpeedPerM;
    
    [SerializeField] private float _headFreneticismDecaySpeed;

    [Space]
    [SerializeField] private float _animationOverrideDecaySpeed;

    [SerializeField] private TwoBoneIKConstraint _headIKConstraint;

    [SerializeField] private Transform _headOriginPositionReference;

    [SerializeField] private Transform _headLookingAtPositionReference;

    [SerializeField] private BoxCollider[] _allowedHeadZones;

    [Space]
    [SerializeField] private TwoBoneIKConstraint _handIKConstraint;

    [SerializeField] private Transform _handOriginPositionReference;

    [SerializeField] private Transform _handRotationReference;

    [SerializeField] private Transform _handLookingAtPositionReference;

    [SerializeField] private Transform _tableHeightReference;

    [SerializeField] private BoxCollider[] _allowedHandZones;

    [field: SerializeField]
    public Unit Unit { get; private set; }

    [SerializeField]
    private Vector3 _lastLookingPosition;

    /// <summary>
    /// Only the owning client may write this value. Other peers receive it and copy it into the
    /// constraint weight in OnHeadIKLookWeightChanged.
    /// </summary>
    private NetworkVariable<float> _headIKLookWeight = new(0, writePerm: NetworkVariableWritePermission.Owner);
    
    private NetworkVariable<float> _handIKLookWeight = new(0, writePerm: NetworkVariableWritePermission.Owner);
    
    [SerializeField]
    private float _headFreneticism;

    #endregion

    #region Private Vars
    private Vector3 _targetHeadLookPos;
    private Vector3 _targetHandLookPos;
    private float _targetHeadIKWeight;
    private float _targetHandIKWeight;
    private bool _shouldIncreaseHeadIkWeight;
    private EIKUpdateMode _headUpdateMode;
    private EIKUpdateMode _handUpdateMode;
    #endregion
    
    #region Built In Methods
    
    private void Awake()
    {
        // NOTE: Set this in awake because it should be the default set to lerp unless set otherwise.
        _headUpdateMode = EIKUpdateMode.LerpFollowCursor;
        _handUpdateMode = EIKUpdateMode.LerpFollowCursor;
        
        // These are subscribed on every peer, not only the owner, so replicated weights reach the
        // constraints everywhere.
        _headIKLookWeight.OnValueChanged += OnHeadIKLookWeightChanged;
        _handIKLookWeight.OnValueChanged += OnHandIKLookWeightChanged;
        
        // This is a static event, so it is removed in OnDestroy to stop callbacks into a destroyed
        // unit.
        RoundManager.OnRoundStateChanged += OnRoundStateChanged;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        RoundManager.OnRoundStateChanged -= OnRoundStateChanged;
    }

    #endregion

    #region Constraint Updates

    private void Update()
    {
        // NOTE: Just killing these in the reveal section as a way to make sure that there's nothing funky going on
        // with the hands and faces which could equally be done through making sure that they both have ownership, but 
        // there's probably more processing there than required.
        if (CameraManager.HasInstance && RoundManager.HasInstance && RoundManager.Instance.IsInitialised)
        {
            // While the active participant targets this unit under a cinematic camera, both
            // weights are forced to zero locally every frame. The replicated values are left
            // untouched.
            if (RoundManager.ActiveParticipant?.AssociatedUnit?.CurrentUnitTarget == Unit && 
                CameraManager.IsCinematic(CameraManager.Instance.CurrentCameraType))
            {
                _handIKConstraint.weight = 0.0f;
                _headIKConstraint.weight = 0.0f;
                return;
            }
        }

        // Dead units get no IK. This only changes the local constraints, not the network
        // variables.
        if (!Unit.IsAlive)
        {
            _handIKConstraint.weight = 0.0f;
            _headIKConstraint.weight = 0.0f;
            return;
        }
        // Once a cinematic camera or death no longer zeroes them, the constraints take the replicated weights again:
        // a weight that settled meanwhile raises no change callback.
        _handIKConstraint.weight = _handIKLookWeight.Value;
        _headIKConstraint.weight = _headIKLookWeight.Value;

        // NOTE: Reminder, currently each player controls each of their units and
        // the constraint update is running simultaneously on each.
        if (RoundManager.HasInstance &&
            RoundManager.Instance.IsInitialised &&
            RoundManager.LocalParticipant.AssociatedUnit == Unit && Unit.IsOwner)
        {
            // Handles Head Tilt Freneticism.
            _headFreneticism = _headFreneticismMinMax.Clamp(_headFreneticism - _headFreneticismDecaySpeed * Time.deltaTime);
            // The target head weight is recomputed every frame from freneticism's position within
            // its range, so faster cursor movement leads to a stronger head turn.
            _targetHeadIKWeight = _minMaxHeadIKLookWeight.Lerp(_headFreneticismMinMax.GetProportion(_headFreneticism));

            switch (_headUpdateMode)
            {
                // There is no None case. In None the weight keeps whatever SetHeadIKUpdateMode
                // wrote, which is zero. Mathf.Lerp clamps t, so at speed 5 and 60 fps each frame
                // closes about 8% of the gap. The rate depends on frame rate, and a speed times
                // deltaTime of 1 or more snaps straight to the target.
                case EIKUpdateMode.DecayToZero:
                    _headIKLookWeight.Value = Mathf.Lerp(_headIKLookWeight.Value, 0.0f, _animationOverrideDecaySpeed * Time.deltaTime);
                    break;
                case EIKUpdateMode.LerpFollowCursor:
                    // While a round animation plays, follow mode decays the same way DecayToZero
                    // does, so IK does not fight the clip. It climbs back once the animation ends.
                    if (RoundManager.Instance.AnimationPlaying)
                    {
                        _headIKLookWeight.Value = Mathf.Lerp(_headIKLookWeight.Value, 0.0f, _animationOverrideDecaySpeed * Time.deltaTime);
                    }
                    else
                    {
                        _headIKLookWeight.Value = Mathf.Lerp(_headIKLookWeight.Value, _targetHeadIKWeight, _headIKWeightLerpSpeed * Time.deltaTime);
                    }
                    break;
            }

            switch (_handUpdateMode)
            {
                case EIKUpdateMode.DecayToZero:
                    _handIKLookWeight.Value = Mathf.Lerp(_handIKLookWeight.Value, 0.0f, _animationOverrideDecaySpeed * Time.deltaTime);
                    break;
                case EIKUpdateMode.LerpFollowCursor:
                    if (RoundManager.Instance.AnimationPlaying)
                    {
                        _handIKLookWeight.Value = Mathf.Lerp(_handIKLookWeight.Value, 0.0f, _animationOverrideDecaySpeed * Time.deltaTime);
                    }
                    else
                    {
                        // _targetHandIKWeight stays 0 until SetHandIKUpdateMode is called with a
                        // mode other than None, so the hand has no weight before then.
                        _handIKLookWeight.Value = Mathf.Lerp(_handIKLookWeight.Value, _targetHandIKWeight, _handIKWeightLerpSpeed * Time.deltaTime);
                    }
                    break;
            }
            // Vector3.Slerp interpolates direction and length around the world origin, not along a
            // straight line.
            _headLookingAtPositionReference.position = Vector3.Slerp(_headLookingAtPositionReference.position,
                _targetHeadLookPos,
                _headLookPosLerpSpeed * Time.deltaTime);
            
            // NOTE: we want the look-at rotation anchor to have the same forward angle as the unit,
            // without changes in the looking direction having an effect on the ik angle. Don't judge me for the 
            // sign inverse. I just want it to work.
            _headLookingAtPositionReference.rotation = Quaternion.LookRotation(
                _headLookingAtPositionReference.position - _headOriginPositionReference.position,
            (Unit.PatientTransform.localScale.x < 0.0f? -1 : 1) * Unit.PatientTransform.right);
            
            // NOTE: ***HAND LOOK ROTATION***
            // Slowly turn the hand to face towards the cursor. This is because animating the rotations
            // of the full arm, making sure IK was maintaining the look at position when rotating, and
            // adding calculations to make sure the arm didn't completely stretch when being rotated was
            // complex and expensive. Would love to eventually get this just from purely the IK system,
            // but for right now this is more economical.
            var targetPositionDiff = _handLookingAtPositionReference.position.WithY(0.0f) - _handOriginPositionReference.position.WithY(0.0f);
            // This is measured in the horizontal plane from last frame's hand reference position,
            // because the slerp below runs after it.
            var angle = Vector3.SignedAngle(targetPositionDiff, Unit.PatientTransform.forward, Vector3.up);
            
            // NOTE: This is hardcoded but don't rely on it. Values when left hand is at segment corners
            // is between -60 and 60. Obviously if we need to shoot past those angles, this'll look like complete trash.
            var proportion = Mathf.InverseLerp(-_expectedMaxHandToShoulderAngle, _expectedMaxHandToShoulderAngle, angle);
            // Example with expected angle 60 and max offset 30: angle 60 gives proportion 1 and
            // -30 degrees, and angle 0 gives 0. InverseLerp clamps, so angles beyond ±60 stay at
            // ±30.
            var rotationDegrees = -Mathf.Lerp(-_maxHandRotationAngleOffset, _maxHandRotationAngleOffset, proportion);
            
            _handLookingAtPositionReference.position = Vector3.Slerp(_handLookingAtPositionReference.position,
                _targetHandLookPos,
                _handLookPosLerpSpeed * Time.deltaTime);
            // NOTE: This line is nasty, but simply it doesn't have up axis rotated relative to the reference.
            _handLookingAtPositionReference.rotation = Quaternion.Euler(0,rotationDegrees,0) * _handRotationReference.rotation;
        }
    }

    /// <summary>
    /// This only sets targets, and calls on non-owners are ignored. Update then eases the reference
    /// transforms toward these targets.
    /// </summary>
    public void SetCursorPosition(Vector3 positionOfCursor)
    {
        if (Unit.IsOwner)
        {
            // Head Update
            Vector3 point = positionOfCursor;
            // The point is first snapped into the allowed zones, and then only its distance from
            // the origin is clamped, keeping the direction. If it coincides with the origin,
            // normalized returns zero and the target collapses onto the origin.
            point = RestrictPointToBoxes(point, _allowedHeadZones);
            Vector3 lookDiff = (point - _headOriginPositionReference.position);
            float lookDistance = _minMaxHeadLookDistance.Clamp(lookDiff.magnitude);
            
            point = _headOriginPositionReference.position + (lookDistance * lookDiff.normalized);
            _targetHeadLookPos = point;

            // Hand Update
            point = positionOfCursor;
            point = RestrictPointToBoxes(point, _allowedHandZones);
            // Offset by the distance between the wrist and the tip of the finger, for better targeting.
            point -= _fingerFromWristDistance * Unit.PatientTransform.forward.normalized;
            lookDiff = (point - _handOriginPositionReference.position);
            lookDistance = _minMaxHandLookDistance.Clamp(lookDiff.magnitude);
            
            point = _handOriginPositionReference.position + (lookDistance * lookDiff.normalized);
            // The table-height clamp comes last, so the final hand point can fall outside the
            // distance range. Example: table y 1.0 with offsets -0.05 to 0.2 clamps y to 0.95–1.2.
            point = point.WithY(Mathf.Clamp(point.y, _tableHeightReference.position.y + _minMaxHandIKTableHeightOffset.Min, _tableHeightReference.position.y + _minMaxHandIKTableHeightOffset.Max));
            _targetHandLookPos = point;
            
            // Freneticism grows by the distance the head target moved times the growth per metre.
            // For example, 0.3 m at 2 per metre adds 0.6, capped at the range maximum. The first
            // jump is measured from the serialized _lastLookingPosition.
            if (_shouldIncreaseHeadIkWeight)
            {
                _headFreneticism = _headFreneticismMinMax.Clamp(_headFreneticism + Vector3.Distance(_lastLookingPosition, _targetHeadLookPos) * _headFreneticismGrowthSpeedPerM);;
                _lastLookingPosition = _targetHeadLookPos;
            }
        } 
    }

    public Vector3 RestrictPointToHeadBoxes(Vector3 pointToRestrict)
    {
        return RestrictPointToBoxes(pointToRestrict, _allowedHeadZones);
    }
    
    /// <summary>
    /// A point inside any box is returned unchanged. Otherwise the nearest point on any box is
    /// returned. With an empty array the point comes back unchanged.
    /// </summary>
    private Vector3 RestrictPointToBoxes(Vector3 pointToRestrict, BoxCollider[] boxes)
    {
        bool pointIsInAnyBox = false;
        foreach (var box in boxes)
        {
            if (box.bounds.Contains(pointToRestrict))
            {
                pointIsInAnyBox = true;
                break; // Point is in one of the allowed bounds, no need to check further
            }
        }
        
        // If point is not in any allowed box, find the closest point on any of the boxes' edges
        if (!pointIsInAnyBox)
        {
            float closestDistance = float.MaxValue;
            Vector3 closestBoxPoint = pointToRestrict;
            
            foreach (var box in boxes)
            {
                Vector3 boxClosestPoint = box.ClosestPoint(pointToRestrict);
                float distanceToClosestPoint = Vector3.Distance(boxClosestPoint, pointToRestrict);
                if (distanceToClosestPoint < closestDistance)
                {
                    closestDistance = distanceToClosestPoint;
                    closestBoxPoint = boxClosestPoint;
                }
            }
            pointToRestrict = closestBoxPoint;
        }

        return pointToRestrict;
    }
    #endregion

    #region Event Callbacks
    
    private void OnHeadIKLookWeightChanged(float previousValue, float newValue)
    {
        _headIKConstraint.weight = newValue;
    }
    
    private void OnHandIKLookWeightChanged(float previousValue, float newValue)
    {
        _handIKConstraint.weight = newValue;
    }

    /// <summary>
    /// Any round state change sets the flag, not only the round start, and nothing here clears it.
    /// </summary>
    private void OnRoundStateChanged(RoundManager.RoundStates newState)
    {
        // NOTE: We want to start increasing the weight of the head constraint for the player once the round starts
        // as it makes for some more natural head turning to start from the end of the crew select section.
        if (RoundManager.HasInstance &&
            RoundManager.LocalParticipant.AssociatedUnit == Unit)
        {
            _shouldIncreaseHeadIkWeight = true;
        }
    }
    #endregion
    
    #region Highest Level Interfacing

    /// <summary>
    /// The update switch handles only DecayToZero and LerpFollowCursor, so None freezes the weight
    /// at the value the setter wrote.
    /// </summary>
    public enum EIKUpdateMode
    {
        // OFF BEHAVIOUR
        None,
        // WEIGHT-DECAY BEHAVIOUR
        DecayToZero,
        // MOUSE-FOLLOW BEHAVIOUR
        LerpFollowCursor
    }

    // BEHAVIOUR SETTERS
    public void SetHeadIKUpdateMode(EIKUpdateMode headMode)
    {
        // Setters act only on the owner. None zeroes the weight at once instead of decaying it.
        if (Unit.IsOwner)
        {
            _headUpdateMode = headMode;
            if (headMode == EIKUpdateMode.None)
            {
                _headIKLookWeight.Value = 0;
            }
        }
    }
    
    public void SetHandIKUpdateMode(EIKUpdateMode handMode)
    {
        if (Unit.IsOwner)
        {
            _handUpdateMode = handMode;
            if (handMode == EIKUpdateMode.None)
            {
                _targetHandIKWeight = 0;
                _handIKLookWeight.Value = 0;
            }
            else
            {
                // Any mode other than None aims the hand at the maximum weight. The head target
                // instead comes from freneticism every frame.
                _targetHandIKWeight = _minMaxHandIKLookWeight.Max;
            }
        }
    }
        
    
    #endregion

    #region Debug Renderer
    
    private void OnDrawGizmos()
    {
        if (_headLookingAtPositionReference != null)
        {
            Gizmos.color = Color.blue.WithAlpha(0.4f);
            Gizmos.DrawSphere(_headLookingAtPositionReference.position, 0.05f);
        }
        
        if (_handLookingAtPositionReference != null)
        {
            Gizmos.color = Color.red.WithAlpha(0.4f);
            Gizmos.DrawSphere(_handLookingAtPositionReference.position, 0.05f);
        }
    }

    #endregion
}
