/*
 * Switches between Cinemachine cameras by setting every child camera's priority to 0, raising the
 * chosen one to 1, and raising an event with the old and new type. It also drives two transforms
 * for the enemy-facing view. One is a view target that eases toward the chosen unit's look or tray
 * position. The other is a look point the player drags with the right mouse button, kept within a
 * distance, the head boxes and a height band. SetLocalPlayer has to run before
 * SetUseItemCameraTarget, which reads the local unit's camera reference, and LateUpdate smooths
 * both transforms every frame.
 */
using System;
using Unity.Cinemachine;
using Framework;
using UnityEngine;

public class CameraManager : SingletonBehaviour<CameraManager>
{
    /// <summary>
    /// Types without a case in ChangeCameraType's switch, such as the cinematic and pill tracker
    /// views, leave every child camera at priority 0.
    /// </summary>
    public enum CameraType
    {
        TableView, // The table is the main focus
        EnemyView, // The player must look at their enemy
        ItemView,
        EnemyHealthView, // Focus in on the enemy's vitality/hp status
        PlayerHealthView, // Focus in on the player's vitality/hp status
        TargetCloseUpView, // Shows the enemy's face from very close
        TargetMediumView, // Shows the enemy's face from a distance
        SelfCloseUpView, // Shows the player's face from very close
        SelfMediumView, // Shows the player's face from a distance
        TargetPillTrackerView, // Shows the enemy's body and the pills they are managing
        SelfPillTrackerView, // Shows the player's body and the pills they are managing
        ItemUseCameraView, // Camera that focuses in on the player or enemy using items
        PillDispenserView, // Camera follows the pill dispenser
        ChooseEnemyView, // Camera that focuses in on the enemy when choosing
    }
	[SerializeField] private Camera _mainCameraReference = null;
    /// <summary>
    /// Its child cameras are gathered in Awake, and SetLocalPlayer snaps it to the local unit's
    /// camera reference pose.
    /// </summary>
    [SerializeField] private Transform _cameraParent = null;

    [Space][SerializeField] private CinemachineCamera _tableView = null;
    [SerializeField] private CinemachineCamera _enemyView = null;
    [SerializeField] private CinemachineCamera _enemyHealthView = null;
    [SerializeField] private CinemachineCamera _playerHealthView = null;
    [SerializeField] private CinemachineCamera _useItemCamera = null;
    [SerializeField] private CinemachineCamera _pillDispenserCamera = null;
    [SerializeField] private CinemachineCamera _chooseEnemyCamera = null;

    /// <summary>
    /// Eased each LateUpdate toward _enemyViewTargetPosition.
    /// </summary>
    [SerializeField] private Transform _enemyViewTargetTransform = null;
    /// <summary>
    /// Eased each LateUpdate toward _enemyViewPlayerLookTargetPosition.
    /// </summary>
    [SerializeField] private Transform _enemyViewPlayerLookTransform = null;
    /// <summary>
    /// Scales the cursor vector into a world offset per second of drag.
    /// </summary>
    [SerializeField] float _playerFPSCameraMoveLerpSpeed;
    private Unit _localPlayerUnit = null;
    private Vector3 _enemyViewTargetPosition = default;
    private Vector3 _enemyViewPlayerLookTargetPosition = default;
    /// <summary>
    /// Band relative to the goal height _enemyViewTargetPosition.y, not to the current transform.
    /// </summary>
    [SerializeField] private FloatRange _minMaxHeightOffsetFromViewPosition;
    [SerializeField] private float _defaultMaxLookDistance = 4f;
    /// <summary>
    /// The goal that _maxDistanceFromEnemyViewTargetAllowedToLook eases toward, at a rate of 5
    /// times deltaTime.
    /// </summary>
    [SerializeField] private float _currentTargetMaxDistanceToLook = 4f;
    private float _maxDistanceFromEnemyViewTargetAllowedToLook = 1f;

    /// <summary>
    /// Falls back to Camera.main when no manager instance exists.
    /// </summary>
    public static Camera MainCamera => HasInstance ? Instance._mainCameraReference : Camera.main;
    public CinemachineCamera EnemyViewCamera => _enemyView;
    [field:SerializeField] public Animator PlayerTeethPullAnimator {get; private set;}
    [field:SerializeField] public Animator PlayerMouthClampAnimator {get; private set;}
    [field:SerializeField] public Animator EyeSpiderExtractAnimator {get; private set;}
    [field:SerializeField] public Animator EyeSpiderFeedAnimator {get; private set;}
    [field:SerializeField] public Animator ElectrocuteAnimator {get; private set;}
    [field:SerializeField] public Animator LobotomyAnimator {get; private set;}
    public CameraType CurrentCameraType => _currentCameraType;
    [SerializeField] private CameraType _currentCameraType = CameraType.TableView;
    private CinemachineCamera[] _allChildCameras;
    private Vector2 _cursorVector;
    private Plane _cameraPlane;
    private Vector3 _itemUseWorldSpaceFollowOffset;
    public static event System.Action<CameraType, CameraType> OnCameraTypeChanged;
    /// <summary>
    /// True only for the four close-up and medium face views.
    /// </summary>
    public static bool IsCinematic(CameraType typeToCheck)
    {
        return typeToCheck == CameraType.TargetCloseUpView
        || typeToCheck == CameraType.TargetMediumView
        || typeToCheck == CameraType.SelfCloseUpView
        || typeToCheck == CameraType.SelfMediumView;
    }
    protected override void Awake()
    {
        base.Awake();
        // Passing true includes inactive children, so disabled cameras also get their priority
        // reset.
        _allChildCameras = _cameraParent.GetComponentsInChildren<CinemachineCamera>(true);
    }
    public void ChangeCameraType(CameraType cameraType, Unit enemyViewTarget = null, bool lookAtEnemysTray = false)
    {
        Debug.Log("[CAMERAMANAGER] - Changing camera to: " + cameraType.ToString());
        CameraType previousType = _currentCameraType;
        if(_currentCameraType != cameraType) _currentCameraType = cameraType;

        // DEACTIVATE ALL CAMERAS
        foreach(var camera in _allChildCameras) 
        {
            // Every camera is set to 0 so that only the one raised to 1 below has the highest
            // priority.
            camera.Priority = 0;
        }
        // An explicit target wins. Otherwise, when a non-local participant is active, the view
        // aims at that participant's own unit (not its tray). If neither applies, the previous
        // target stays.
        if(enemyViewTarget != null)
        {
            SetEnemyViewTarget(enemyViewTarget, lookAtEnemysTray);
        }
        else if(RoundManager.ActiveParticipant != null && !RoundManager.ActiveParticipant.IsLocalParticipant)
        {
            SetEnemyViewTarget(RoundManager.ActiveParticipant.AssociatedUnit);
        }
        switch (_currentCameraType)
        {
            case CameraType.TableView:
                _tableView.Priority = 1;
                break;
            case CameraType.EnemyView:
                _enemyView.Priority = 1;
                break;
            case CameraType.EnemyHealthView:
                _enemyHealthView.Priority = 1;
                break;
            case CameraType.PlayerHealthView:
                _playerHealthView.Priority = 1;
                break;
            case CameraType.ItemUseCameraView:
                _useItemCamera.Priority = 1;
                break;
            case CameraType.PillDispenserView:
                _pillDispenserCamera.Priority = 1;
                break;
            case CameraType.ChooseEnemyView:
                _chooseEnemyCamera.Priority = 1;
                break;
            default:
                break;
        }
        // Fires even when the type did not change, with previous and new being equal.
        OnCameraTypeChanged?.Invoke(previousType, _currentCameraType);
    }
    /// <summary>
    /// Worked example: a forward of +Z gives an angle of 0 and a base offset of (0, 1.5, -0.9),
    /// whose length is about 1.749. Adding its unit direction times 1.5 gives roughly (0, 2.786,
    /// -1.672), so cameraDistance pushes the camera further out along the same line.
    /// </summary>
    public void SetUseItemCameraTarget(Transform target, Unit unitUsingItem, float cameraDistance = 1.5f)
    {
        _useItemCamera.Follow = target;
        _useItemCamera.LookAt = target;
        Vector3 cameraForward = _localPlayerUnit.CameraManagerTransformReference.forward;
        // When another unit uses the item and more than two units exist, the direction runs from
        // the enemy view camera to the target. A null unit list counts as 0 units, so the local
        // player's forward is kept.
        if(unitUsingItem != _localPlayerUnit && UnitManager.HasInstance)
        {
            if((UnitManager.Instance.AllUnits?.Count ?? 0) > 2)
            {
                cameraForward = (target.position - _enemyView.transform.position).normalized;
            }
        }
        // Yaw in degrees around world up, used to turn the fixed behind-and-above offset.
        float angle = Vector3.SignedAngle(Vector3.forward, cameraForward, Vector3.up);
        _itemUseWorldSpaceFollowOffset = Quaternion.Euler(0, angle, 0) * new Vector3(0, 1.5f, -0.9f);
        Vector3 cameraDistanceOffset = _itemUseWorldSpaceFollowOffset + (_itemUseWorldSpaceFollowOffset.normalized * cameraDistance);
        _useItemCamera.GetComponent<CinemachineFollow>().FollowOffset = cameraDistanceOffset;
    }

    /// <summary>
    /// A null unit changes nothing. A negative max distance, including the default of -1, selects
    /// _defaultMaxLookDistance.
    /// </summary>
    public void SetEnemyViewTarget(Unit targetUnit, bool lookAtTheirTray = false, float maxDistanceCanLookAwayFromTarget = -1)
    {
        if(targetUnit != null)
        {
            if(lookAtTheirTray)
            {
                _enemyViewTargetPosition = targetUnit.LookAtUnitsTrayPosition.position;
            }
            else
            {
                _enemyViewTargetPosition = targetUnit.LookAtUnitPosition.position;
            }
            // Resets the look point onto the new target, discarding any drag offset left from the
            // previous one.
            _enemyViewPlayerLookTargetPosition = _enemyViewTargetPosition;
            if(maxDistanceCanLookAwayFromTarget < 0)
            {
                _currentTargetMaxDistanceToLook = _defaultMaxLookDistance;
            }
            else
            {
                _currentTargetMaxDistanceToLook = maxDistanceCanLookAwayFromTarget;
            }
            _enemyHealthView.LookAt = targetUnit.HeartMachineTransform;
        }
    }
    public void SetPlayerCursorVector(Vector2 cursorVector)
    {
        _cursorVector = cursorVector;
    }
    /// <summary>
    /// Snaps the camera parent to the unit's camera reference pose and aims the enemy view at the
    /// unit's current target. A null target leaves the aim unchanged.
    /// </summary>
    public void SetLocalPlayer(Unit localPlayerUnit)
    {
        _localPlayerUnit = localPlayerUnit;
        _playerHealthView.LookAt = localPlayerUnit.HeartMachineTransform;
        _cameraParent.transform.position = localPlayerUnit.CameraManagerTransformReference.position;
        _cameraParent.transform.rotation = localPlayerUnit.CameraManagerTransformReference.rotation;
        SetEnemyViewTarget(localPlayerUnit.CurrentUnitTarget);
    }
    private void LateUpdate()
    {
        if(_enemyViewTargetTransform.position != _enemyViewTargetPosition)
        {
            // Vector3.Slerp clamps t to 1. At 60 fps, t is about 0.167, so the transform closes
            // about a sixth of the remaining gap each frame.
            _enemyViewTargetTransform.position = Vector3.Slerp(_enemyViewTargetTransform.position, _enemyViewTargetPosition, 10f * Time.deltaTime);
        }
        if(_maxDistanceFromEnemyViewTargetAllowedToLook != _currentTargetMaxDistanceToLook)
        {
            _maxDistanceFromEnemyViewTargetAllowedToLook = Mathf.Lerp(_maxDistanceFromEnemyViewTargetAllowedToLook, _currentTargetMaxDistanceToLook, 5 * Time.deltaTime);
        }
        // Dragging only applies in EnemyView while the right mouse button is held.
        if(CurrentCameraType == CameraType.EnemyView && Input.GetMouseButton(1))
        {
            // The plane passes through the view target and faces the camera, so dragging moves the
            // point parallel to the screen.
            _cameraPlane = new Plane(-MainCamera.transform.forward, _enemyViewTargetTransform.position);
            // Cursor x moves along the camera's right and y along its up, scaled by speed times
            // deltaTime.
            Vector3 cursorOffsetTargetPosition = (_playerFPSCameraMoveLerpSpeed * Time.deltaTime * ((_cursorVector.x * MainCamera.transform.right) + (_cursorVector.y * MainCamera.transform.up)));
            _enemyViewPlayerLookTargetPosition = _cameraPlane.ClosestPointOnPlane(_enemyViewPlayerLookTargetPosition + cursorOffsetTargetPosition);
            // Cleared so that each cursor vector is applied once unless SetPlayerCursorVector
            // supplies a new one.
            _cursorVector = default;
            // Worked example: with a limit of 4 and the point 5 units from the target, the point
            // is pulled back to 4 units along the same direction.
            if(Vector3.Distance(_enemyViewPlayerLookTargetPosition, _enemyViewTargetTransform.position) > _maxDistanceFromEnemyViewTargetAllowedToLook)
            {
                Vector3 moveDir = (_enemyViewPlayerLookTargetPosition - _enemyViewTargetTransform.position).normalized;
                _enemyViewPlayerLookTargetPosition = _enemyViewTargetTransform.position + (moveDir * _maxDistanceFromEnemyViewTargetAllowedToLook);
            }
            if(RoundManager.LocalParticipant?.AssociatedUnit?.IK != null)
            {
                // Drag the look position around the face of the unit
                _enemyViewPlayerLookTargetPosition = RoundManager.LocalParticipant.AssociatedUnit.IK.RestrictPointToHeadBoxes(_enemyViewPlayerLookTargetPosition);
            }
            // Worked example: with a goal y of 1.6 and a Max of 0.3, any look point above 1.9 is
            // capped at 1.9. Min bounds it below in the same way.
            if(_enemyViewPlayerLookTargetPosition.y > _enemyViewTargetPosition.y + _minMaxHeightOffsetFromViewPosition.Max)
            {
                _enemyViewPlayerLookTargetPosition.y = _enemyViewTargetPosition.y + _minMaxHeightOffsetFromViewPosition.Max;
            }
            else if(_enemyViewPlayerLookTargetPosition.y < _enemyViewTargetPosition.y + _minMaxHeightOffsetFromViewPosition.Min)
            {
                _enemyViewPlayerLookTargetPosition.y = _enemyViewTargetPosition.y + _minMaxHeightOffsetFromViewPosition.Min;
            }
        }
        else
        {
            // Without a drag, the look point goal snaps back to the view target goal, and the
            // transform then eases there below.
            _enemyViewPlayerLookTargetPosition = _enemyViewTargetPosition;
            _cursorVector = default;
        }
        
        if(_enemyViewPlayerLookTransform.position != _enemyViewPlayerLookTargetPosition)
        {
            _enemyViewPlayerLookTransform.position = Vector3.Slerp(_enemyViewPlayerLookTransform.position, _enemyViewPlayerLookTargetPosition, 10f * Time.deltaTime);
        }
    }
}
