/*
 * A scene-persistent singleton that raycasts from the mouse into the interactable layers every
 * frame, tracks which ICursorReceiver is under the cursor, and forwards enter, hover, click and
 * exit calls to it. It also shows the cursor texture the receiver asks for. How the cursor can be
 * used (hidden, visible but inert, or usable) is driven by round-state and camera-type events.
 * Receivers are only notified while the cursor is Useable. SetCursorTextureMode remembers the last
 * mode, so Cursor.SetCursor is only called when the mode changes. Each frame it also sends the
 * mouse delta to CameraManager and the hit point to the local unit's IK.
 */
using Framework;
using UnityEngine;

public class CursorController : SingletonBehaviour<CursorController>
{
    /// <summary>
    /// The textures SetCursorTextureMode can apply; the raycast picks among them only while the
    /// cursor is Useable.
    /// </summary>
    public enum ECursorTextureMode
    {
        NoControl,
        Point,
        Hover,
        HoverCantUse,
        Grab
    }

    /// <summary>
    /// Hidden locks and hides the cursor; NotUseableButVisible shows the NoControl texture; Useable
    /// leaves the texture to the raycast.
    /// </summary>
    public enum ECursorUseability
    {
        Hidden,
        NotUseableButVisible,
        Useable
    }

    [SerializeField]
    private bool _debugMode;
    
    [SerializeField]
    private LayerMask _interactableLayerMask;

    [SerializeField]
    private Texture2D _noControlCursorTexture;
    [SerializeField]
    private Texture2D _pointCursorTexture;
    [SerializeField]
    private Texture2D _hoverCursorTexture;
    [SerializeField]
    private Texture2D _hoverCantUseCursorTexture;
    [SerializeField]
    private Texture2D _grabCursorTexture;

    public ICursorReceiver CurrentlyHoveredReceiver { get; private set; }
    public Collider CurrentlyHoveredCollider { get; private set; }

    /// <summary>
    /// Hotspot shared by every texture except NoControl, which uses (32, 32).
    /// </summary>
    private Vector2 _hotspot = new Vector2(16, 9);

    /// <summary>
    /// Defaults to NoControl, the first enum value, so the Point set in Awake counts as a change
    /// and reaches Cursor.SetCursor.
    /// </summary>
    private ECursorTextureMode _currentCursorTextureMode;

    /// <summary>
    /// Defaults to Hidden, the first enum value, without the lock state applied, so receivers get
    /// no calls until a round or camera event sets a usability.
    /// </summary>
    private ECursorUseability _currentUseability;


    protected override void Awake()
    {
        base.Awake();

        // The controller outlives scene loads, which is why Awake subscribes to the static events
        // and OnDestroy must remove the same handlers.
        DontDestroyOnLoad(gameObject);

        SetCursorTextureMode(ECursorTextureMode.Point);

        RoundManager.OnRoundStateChanged += OnRoundStateChanged;
        CameraManager.OnCameraTypeChanged += OnCameraTypeChanged;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        RoundManager.OnRoundStateChanged -= OnRoundStateChanged;
        CameraManager.OnCameraTypeChanged -= OnCameraTypeChanged;
    }

    private void Update()
    {
        // Guarded because scenes without a CameraManager still run this Update.
        if (CameraManager.HasInstance)
        {
            CameraManager.Instance.SetPlayerCursorVector(Input.mousePositionDelta);
        }

        ProcessScreenRayToWorld();
    }

    private void ProcessScreenRayToWorld()
    {
        // Uses unlimited distance and hits only layers in _interactableLayerMask; the receiver is
        // looked up on the hit collider or its parents.
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, Mathf.Infinity, _interactableLayerMask))
        {
            CurrentlyHoveredCollider = hit.collider;

            if (_debugMode)
            {
                Debug.Log($"[CURSORCONTROLLER] - Cursor hit {hit.collider.gameObject.name} at {hit.point}");
            }

            if (_currentUseability == ECursorUseability.Useable)
            {
                // Update currently hovered cursor receiver
                ICursorReceiver cursorReceiver = hit.collider.GetComponentInParent<ICursorReceiver>();
                if (cursorReceiver != null)
                {
                    if (_debugMode)
                    {
                        Debug.Log($"[CURSORCONTROLLER] - Cursor hit receiver on {hit.collider.gameObject.name}");
                    }

                    if (CurrentlyHoveredReceiver != null)
                    {
                        // Moving directly from one receiver to another exits the old one and
                        // resets the texture, which leaves the field null so the enter block below
                        // runs for the new one in the same frame.
                        if (CurrentlyHoveredReceiver != cursorReceiver)
                        {
                            ExitCurrentHoveredCursor();
                            SetCursorTextureMode(ECursorTextureMode.Point);
                        }
                    }

                    if (CurrentlyHoveredReceiver == null)
                    {
                        if (_debugMode)
                        {
                            Debug.Log($"[CURSORCONTROLLER] - Cursor entered receiver {cursorReceiver}");
                        }

                        CurrentlyHoveredReceiver = cursorReceiver;
                        CurrentlyHoveredReceiver.OnCursorEntered(hit.point);
                    }

                    // Order within a frame: enter (first frame only), click down, click up,
                    // hovered, then hold or the hover texture; down and up can both fire in one
                    // frame.
                    if (Input.GetMouseButtonDown(0))
                    {
                        CurrentlyHoveredReceiver.OnCursorClickDown(hit.point);
                    }
                    if (Input.GetMouseButtonUp(0))
                    {
                        CurrentlyHoveredReceiver.OnCursorClickUp(hit.point);
                    }

                    CurrentlyHoveredReceiver.OnCursorHovered(hit.point);

                    if (Input.GetMouseButton(0))
                    {
                        CurrentlyHoveredReceiver.OnCursorClickHold(hit.point);
                        // While the button is held, the receiver chooses the hold texture;
                        // otherwise it chooses the hover texture.
                        SetCursorTextureMode(CurrentlyHoveredReceiver.GetCursorTextureModeOnHold());
                    }
                    else
                    {
                        SetCursorTextureMode(CurrentlyHoveredReceiver.GetCursorTextureModeOnHover());
                    }
                }
                else
                {
                    if (CurrentlyHoveredReceiver != null)
                    {
                        ExitCurrentHoveredCursor();
                    }

                    // A hit collider with no receiver on it or its parents exits any hover and
                    // shows Point.
                    SetCursorTextureMode(ECursorTextureMode.Point);
                }
            }
            else
            {
                // When the cursor is not Useable, the hover is exited but the texture is left
                // alone, so NoControl stays.
                if (CurrentlyHoveredReceiver != null)
                {
                    ExitCurrentHoveredCursor();
                }
            }

            if (RoundManager.HasInstance && RoundManager.Instance.IsInitialised)
            {
                // The IK target follows the hit point whatever the usability, but only once the
                // round is initialised.
                RoundManager.LocalParticipant.AssociatedUnit.IK.SetCursorPosition(hit.point);
            }
        }
        else
        {
            // A miss clears the hovered collider, and clears any hovered receiver below.
            CurrentlyHoveredCollider = null;

            if (CurrentlyHoveredReceiver != null)
            {
                ExitCurrentHoveredCursor();
            }

            // As on a hit, the texture is the raycast's only while Useable; otherwise NoControl stays.
            if (_currentUseability == ECursorUseability.Useable)
            {
                SetCursorTextureMode(ECursorTextureMode.Point);
            }
        }
    }

    private void ExitCurrentHoveredCursor()
    {
        if (_debugMode)
        {
            Debug.Log($"[CURSORCONTROLLER] - Cursor exited receiver {CurrentlyHoveredReceiver}");
        }

        // OnCursorExited is called before the reference is cleared, so the receiver is still
        // reachable during the call.
        CurrentlyHoveredReceiver.OnCursorExited();
        CurrentlyHoveredReceiver = null;
    }

    private void SetCursorTextureMode(ECursorTextureMode cursorTextureMode)
    {
        // Skips the native cursor call when the mode has not changed, since this runs every frame.
        if (cursorTextureMode == _currentCursorTextureMode)
        {
            return;
        }
        _currentCursorTextureMode = cursorTextureMode;
        
        switch (_currentCursorTextureMode)
        {
            case ECursorTextureMode.NoControl:
                // NoControl has its own hotspot instead of _hotspot.
                Cursor.SetCursor(_noControlCursorTexture, new Vector2(32, 32), CursorMode.Auto);
                break;
            case ECursorTextureMode.Point:
                Cursor.SetCursor(_pointCursorTexture, _hotspot, CursorMode.Auto);
                break;
            case ECursorTextureMode.Hover:
                Cursor.SetCursor(_hoverCursorTexture, _hotspot, CursorMode.Auto);
                break;
            case ECursorTextureMode.HoverCantUse:
                Cursor.SetCursor(_hoverCantUseCursorTexture, _hotspot, CursorMode.Auto);
                break;
            case ECursorTextureMode.Grab:
                Cursor.SetCursor(_grabCursorTexture, _hotspot, CursorMode.Auto);
                break;
        }
    }

    private void OnRoundStateChanged(RoundManager.RoundStates roundStateChangedTo)
    {
        switch (roundStateChangedTo)
        {
            case RoundManager.RoundStates.CoinToss:
                SetCursorUseable(ECursorUseability.Useable);
                break;
            case RoundManager.RoundStates.SetUp:
                // In SetUp only the host can use the cursor; other players see it but cannot act.
                SetCursorUseable(RoundManager.Instance.IsHost ? ECursorUseability.Useable : ECursorUseability.NotUseableButVisible);
                break;
            case RoundManager.RoundStates.ChangingTurn:
                SetCursorUseable(ECursorUseability.NotUseableButVisible);
                break;
            case RoundManager.RoundStates.ChoosingPillOrUsingItem:
                // Only the local human player whose turn it is may use the cursor
                SetCursorUseable((!RoundManager.ActiveParticipant.IsAI && RoundManager.ActiveParticipant.AssociatedPlayer.IsLocalPlayer) ? ECursorUseability.Useable : ECursorUseability.NotUseableButVisible);
                break;
            case RoundManager.RoundStates.OfferItems:
                SetCursorUseable(ECursorUseability.Useable);
                break;
            case RoundManager.RoundStates.WinLose:
                SetCursorUseable(ECursorUseability.Useable);
                break;
        }
    }
    
    private void OnCameraTypeChanged(CameraManager.CameraType cameraTypeChangedFrom, CameraManager.CameraType cameraTypeChangedTo)
    {
        // Can't use it if we are in cinematic mode
        if (CameraManager.IsCinematic(cameraTypeChangedTo))
        {
            SetCursorUseable(ECursorUseability.Hidden);
        }
        else
        {
            // Leaving a cinematic camera works out the usability again, because Hidden does not
            // remember what came before it.
            UpdateCursorVisibilityBasedOnState();
        }
    }

    /// <summary>
    /// Static so outside code can ask for a refresh. Checks run in order: no controller, then a
    /// visible pause menu, then an active round, then the out-of-round default.
    /// </summary>
    public static void UpdateCursorVisibilityBasedOnState()
    {
        // No controller, it doesn't matter if we are in cinematic or not
        if (!CursorController.HasInstance)
        {
            SetCursorUseable(ECursorUseability.Useable);
            return;
        }

        // Pause menu cursor
        if (PauseMenu.HasInstance && PauseMenu.Instance.IsVisible)
        {
            SetCursorUseable(ECursorUseability.Useable);
            return;
        }

        // In a round
        if (RoundManager.HasInstance)
        {
            // Passes the current round state through the same handler the event uses, so the
            // per-state rules apply.
            CursorController.Instance.OnRoundStateChanged(RoundManager.Instance.CurrentRoundState);
            return;
        }
        
        // Remaining case is out of round
        SetCursorUseable(ECursorUseability.Useable);
    }

    /// <summary>
    /// Static and does nothing without an instance. Only NotUseableButVisible sets a texture here;
    /// Useable leaves it to the next raycast frame.
    /// </summary>
    private static void SetCursorUseable(ECursorUseability useability)
    {
        if (!CursorController.HasInstance)
        {
            return;
        }
        
        switch (useability)
        {
            case ECursorUseability.Hidden:
                // Locked keeps the hidden cursor held in place while the cinematic camera runs.
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
                break;
            case ECursorUseability.NotUseableButVisible:
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                CursorController.Instance.SetCursorTextureMode(ECursorTextureMode.NoControl);
                break;
            case ECursorUseability.Useable:
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;

                break;
        }

        // Stored last, so the next ProcessScreenRayToWorld uses the new usability.
        CursorController.Instance._currentUseability = useability;
    }
}
