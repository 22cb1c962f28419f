/*
 * Drives one networked patient unit. It holds the scene references for the unit's body, tray,
 * cameras, pill quest and sounds, and hooks change handlers in Awake that react to networked
 * health, tolerance, death, tray and item state. Start builds the heart and tolerance icon rows
 * and the tray screen. InitialiseOnceAsOwnerReady is reached from spawn, ownership gain or
 * participant assignment, and fills the networked stats once on the owning side. A readiness
 * barrier runs across clients: each client sends a ready RPC, the host counts senders and
 * broadcasts permission to proceed, and a coroutine polls static flags that every Unit instance on
 * a machine shares.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Unity.Cinemachine;
using Unity.Netcode;
using UnityEngine.UI;
using Sirenix.Utilities;
using I2.Loc;

public partial class Unit : NetworkBehaviour
{
    private IEnumerator _healthUpdateRoutine;
    private IEnumerator _toleranceUpdateRoutine;

    [field: SerializeField] public int UnitIndex { get; private set; } = default;
    [field: SerializeField] public bool AlwaysShowHead { get; private set; } = false;
    /// <summary>
    /// Set only through AssignAssociatedRoundParticipant, which also links the participant back to
    /// this unit; InitialiseOnceAsOwnerReady does nothing while this is null.
    /// </summary>
    [field: SerializeField] public IRoundParticipant AssociatedRoundParticipant { get; private set; } = default;
    [field: SerializeField] public Unit CurrentUnitTarget { get; private set; } = default;

    [SerializeField] private Animator _characterAnimator = default;
    [SerializeField] private CharacterMorphs _characterMorphs = default;

    [field: SerializeField] public UnitIK IK { get; private set; } = default;
    [field: SerializeField] public UnitCustomisation Customisation { get; private set; } = default;
    [field: SerializeField] public Reviver Reviver { get; private set; } = default;
    [field: SerializeField] public UnitNameTagCanvas NameTag { get; private set; } = default;
    [field: SerializeField] public GameObject UnitSelectionBox { get; private set; } = default;
    [field: SerializeField] public GameObject UnitSpotLight { get; private set; } = default;
    [field: SerializeField] public GameObject ItemSpotLight { get; private set; } = default;
    [field: SerializeField] public Renderer VitalsMonitorRenderer { get; private set; } = default;
    [field: SerializeField] public Material AliveVitalsMaterial { get; private set; } = default;
    [field: SerializeField] public Material DeadVitalsMaterial { get; private set; } = default;

    public int CurrentHealth => _currentHealth.Value;
    public int MaxHealth => _maxHealth.Value;
    public bool IsAlive => !_isDead.Value;
    public int CurrentTolerance => _currentTolerance.Value;
    public int MaxTolerance => _maxTolerance.Value;

    public Animator CharacterAnimator => _characterAnimator;
    public CharacterMorphs CharacterMorphs => _characterMorphs;

    public bool HasAnimationFinished { get; private set; } = false;
    public bool IsChoosingEnemy { get; private set; } = false;
    public bool HealthIsUpdating { get; private set; } = false;
    public bool ToleranceIsUpdating { get; private set; } = false;
    public bool PillQuestIsUpdating { get; private set; } = false;
    public bool HammerIsAnimating { get; private set; } = false;
    public bool DrugTestIsAnimating { get; private set; } = false;
    public bool ForceFeedIsAnimating { get; private set; } = false;
    public bool CentrifugeIsAnimating { get; private set; } = false;
    public bool DoublePillEffectsIsAnimating { get; private set; } = false;
    public bool PrescribedPillIsAnimating { get; private set; } = false;

    [field: SerializeField] public Transform GrabPosition { get; private set; } = default;
    [field: SerializeField] public Transform PillPosition { get; private set; } = default;
    [field: SerializeField] public Transform UseItemPosition { get; private set; } = default;
    [field: SerializeField] public Transform PatientTransform { get; private set; } = default;
    [field: SerializeField] public Transform HeadTransform { get; private set; } = default;
    [field: SerializeField] public Transform PatientNeckBone { get; private set; } = default;
    [field: SerializeField] public Transform FaceFeatures { get; private set; } = default;
    [field: SerializeField] public Transform MouthFeatures { get; private set; } = default;
    [field: SerializeField] public Transform NoseFeatures { get; private set; } = default;
    [field: SerializeField] public Transform HeartMachineTransform { get; private set; } = default;
    [field: SerializeField] public Transform ItemMachineTransform { get; private set; } = default;
    [field: SerializeField] public Transform LookAtUnitPosition { get; private set; } = default;
    [field: SerializeField] public Transform LookAtUnitsTrayPosition { get; private set; } = default;

    [Header("Sounds")]
    [SerializeField] private SoundManager.EffectSoundBank _deathStingSound = default;

    [SerializeField] private SoundManager.EffectSoundBank _tolerancePositiveSound = default;
    [SerializeField] private SoundManager.EffectSoundBank _toleranceNegativeSound = default;
    [SerializeField] private SoundManager.EffectSoundBank _loseHeartSound = default;
    [SerializeField] private SoundManager.EffectSoundBank _gainHeartSound = default;
    [SerializeField] private SoundManager.EffectSoundBank _pillQuestResetSound = default;
    [SerializeField] private SoundManager.EffectSoundBank _reduceMaxHPAndToleranceAfterDeathSound = default;

    #region --- ITEMS ---  

    /// <summary>
    /// Total number of slots that unit can have.
    /// </summary>
    public const int ITEMOPTIONSLOTCOUNT = 4;
    /// <summary>
    /// Total number of slots that unit can have for inventory.
    /// </summary>
    public const int INVENTORYSLOTCOUNT = 5;


    [SerializeField] private Animator _trayAnim = default;

    [SerializeField] private Transform[] _itemOptionTransforms = default;

    [SerializeField] Item _currentlyUsingItem = default;

    #endregion

    #region -- HEALTH / RESISTANCE ICONS --

    [SerializeField] private HealthIcon _healthIconPrefab = default;
    [SerializeField] private Transform _healthIconsParent = default;
    [SerializeField] private Transform _trayHeealthIconsParent = default;
    [SerializeField] private ToleranceIcon _toleranceIconPrefab = default;
    [SerializeField] private Transform _toleranceIconsParent = default;
    [SerializeField] private Transform _trayToleranceIconsParent = default;

    /// <summary>
    /// Per-renderer instance taken from _trayScreenMesh in Start; Unity's Renderer.material clones
    /// the shared material, so changing its number display affects only this unit's tray.
    /// </summary>
    private Material _trayScreenMaterial = default;
    [SerializeField] private MeshRenderer _trayScreenMesh = default;

    [SerializeField] private TextMeshProUGUI _trayScreenTextElement = default;

    [SerializeField] private RerollItemTrayButton _rerollItemTrayButton = default;

    #endregion

    #region --- Quests ---

    [Header("Pill Quest")]
    [SerializeField] Canvas _pillQuestCanvas = default;
    [SerializeField] Transform _pillQuestTransform = default;
    [SerializeField] PillQuestUIObject _pillQuestUIObjectPrefab = default;
    [SerializeField] Material _pillTrackerLightActiveMaterial = default;
    [SerializeField] Material _pillTrackerLightDeactiveMaterial = default;
    [SerializeField] Image _pillQuestOverlay = default;
    [SerializeField] Color _pillQuestOverlayAcheivedColor = default;
    [SerializeField] Color _pillQuestOverlayFailedColor = default;
    [SerializeField] SoundManager.EffectSoundBank _pillQuestCorrectPillSound = default;

    [SerializeField] Image _pillQuestIcon = default;
    [SerializeField] List<Sprite> _pillQuestIcons = default;

    #endregion

    #region --- Animations ---

    [Header("Character Materials")]
    [SerializeField] SkinnedMeshRenderer _noHeadCharacterSkinMeshRenderer = default;
    [SerializeField] SkinnedMeshRenderer _characterSkinMeshRenderer = default;

    [SerializeField] Transform _pliersParentTransform = default;

    private bool _hasVaccine = default;
    private bool _hasHealVaccine = default;
    [SerializeField] Transform _vaccineTransform = default;

    private bool _hasChosenEyeSpider = default;
    [SerializeField] SkinnedMeshRenderer _eyeSpiderEye = default;

    #endregion

    #region CAMERAS

    [field: SerializeField] public Transform CameraManagerTransformReference { get; private set; } = default;

    [field: SerializeField] public Transform MediumUpCameraRig { get; private set; } = default;
    [field: SerializeField] public CinemachineCamera MediumUpCamera { get; private set; } = default;
    private Quaternion _originalMediumUpRotation = default;

    [field: SerializeField] public Transform CloseUpCameraRig { get; private set; } = default;
    [field: SerializeField] public CinemachineCamera CloseUpCamera { get; private set; } = default;
    private Quaternion _originalCloseUpRotation = default;

    [field: SerializeField] public CinemachineCamera ItemViewCamera { get; private set; } = default;

    [field: SerializeField] public Transform TargetPillTrackerViewCameraRig { get; private set; } = default;
    [field: SerializeField] public CinemachineCamera TargetPillTrackerViewCamera { get; private set; } = default;
    private Quaternion _originalPillTrackerUpRotation = default;

    [field: SerializeField] public CinemachineCamera PillTrackerViewCamera { get; private set; } = default;

    /// <summary>
    /// Filled in Awake with every CinemachineCamera under this object, inactive ones included.
    /// </summary>
    private CinemachineCamera[] _allChildCameras = default;
    private bool _hasConfiguredCamerasOnce = default;

    #endregion

    #region --- Status ---

    private bool _initialised = false;

    /// <summary>
    /// Static, so these barrier flags are shared by all Unit instances: a proceed message received
    /// through any unit releases the wait for every unit on that machine.
    /// </summary>
    private static bool _isWaitingForAllClientsToBeReadyForNextState = false;
    private static bool _allowedToProceedToNextState = false;

    private static bool _allClientsHaveCompletedTheHealthAnimation = false;
    private static bool _allClientsHaveCompletedTheToleranceAnimation = false;

    #endregion

    private void Awake()
    {
        // The lambdas drop the change event, so the handlers get no detail of what was added,
        // removed or replaced.
        ItemOptionReferences.OnListChanged += (changeEvent) => OnItemOptionGUIDListChanged();
        InventoryItemReferences.OnListChanged += (changeEvent) => OnInventoryItemGUIDListChanged();

        _trayMaterialIndex.OnValueChanged += OnTrayMaterialIndexChanged;
        _trayOpenState.OnValueChanged += OnTrayOpenStateChanged;

        _itemsHaveBeenChosen.OnValueChanged += OnItemsHaveBeenChosenChanged;

        _isEating.OnValueChanged += OnIsEatingValueChanged;
        _isDead.OnValueChanged += OnIsDeadValueChanged;
        _isPointing.OnValueChanged += OnIsPointingValueChanged;
        _deathAnim.OnValueChanged += OnDeathAnimValueChanged;

        _currentHealth.OnValueChanged += OnHealthValueChanged;
        _maxHealth.OnValueChanged += OnMaxHealthValueChanged;
        _currentTolerance.OnValueChanged += OnToleranceValueChanged;
        _maxTolerance.OnValueChanged += OnMaxToleranceValueChanged;

        // This subscription is undone in OnDestroy, while the camera and round subscriptions
        // follow enable state in OnEnable and OnDisable.
        LocalizationManager.OnLocalizeEvent += OnLocalisationChanged;

        // Passing true includes inactive children, so cameras that start disabled are still
        // collected.
        _allChildCameras = GetComponentsInChildren<CinemachineCamera>(true);
    }

    private void Start()
    {
        // Starts the idle clip at a random normalised time between 0 and 1, so units spawned
        // together begin at different points of the loop.
        _characterAnimator.Play("Patient_Idle", 0, UnityEngine.Random.Range(0f, 1f));

        // Icon count matches the maximum at the moment Start runs; with a maximum tolerance of 3,
        // this loop adds 3 icons under the unit and the next loop adds 3 more on the tray.
        for (int i = 0; i < _maxTolerance.Value; i++)
        {
            ToleranceIcon tolIcon = Instantiate(_toleranceIconPrefab, _toleranceIconsParent);
            _toleranceIcons.Add(tolIcon);
        }

        for (int i = 0; i < _maxTolerance.Value; i++)
        {
            ToleranceIcon tolIcon = Instantiate(_toleranceIconPrefab, _trayToleranceIconsParent);
            _trayToleranceIcons.Add(tolIcon);
        }

        // Same pattern for hearts: one icon under the unit and one on the tray per point of
        // maximum health, kept in separate lists.
        for (int i = 0; i < _maxHealth.Value; i++)
        {
            HealthIcon hpIcon = Instantiate(_healthIconPrefab, _healthIconsParent);
            _healthIcons.Add(hpIcon);
        }

        for (int i = 0; i < _maxHealth.Value; i++)
        {
            HealthIcon hpIcon = Instantiate(_healthIconPrefab, _trayHeealthIconsParent);
            _trayHealthIcons.Add(hpIcon);
        }

        // Set tray 
        _trayScreenMaterial = _trayScreenMesh.material;
        // The shader property receives the tray index as a float, so index 2 sets the display to
        // 2.
        _trayScreenMaterial.SetFloat("_Number_Display", _trayMaterialIndex.Value);
        // Index 0 leaves the text blank. Otherwise it is the localised take label, a colon and the
        // index; for example, index 2 gives the label followed by ":2".
        _trayScreenTextElement.text = _trayMaterialIndex.Value == 0 ? string.Empty : $"{LocalisationManager.LocaliseKey("Interactables_ItemReroll_Take")}:{_trayMaterialIndex.Value}";

        _pillQuestCanvas.worldCamera = Camera.main;

        // Cached once here, and stays null if the object has no UnitPassives component.
        AssignedUnitPassives = GetComponent<UnitPassives>();
    }

    /// <summary>
    /// Guarded by _initialised so it completes only once, even though spawn, ownership gain and
    /// participant assignment all call it. Until ownership and a participant are both present, it
    /// returns without effect and waits for the next caller. Only AI units or the local player's
    /// own unit pass the inner check, and IsOwner holds on one peer, so the stats are written from
    /// a single machine.
    /// </summary>
    private void InitialiseOnceAsOwnerReady()
    {
        if (IsOwner && _initialised == false && AssociatedRoundParticipant != null)
        {
            if (AssociatedRoundParticipant.IsAI || AssociatedRoundParticipant.AssociatedPlayer.IsLocalPlayer)
            {
                _initialised = true;
                // Unlocks raise the AI's maxima before the current values are copied from them;
                // for example, a max health of 3 with the health unlock becomes 4, and the unit
                // starts at 4 of 4.
                if (AssociatedRoundParticipant.IsAI && GameSaveDataController.IsInitialised)
                {
                    if (MatchSettings.IsUnlockedAndIsInMatch(UnlockData.EnemyHealthUnlock) == true) { _maxHealth.Value++; }
                    if (MatchSettings.IsUnlockedAndIsInMatch(UnlockData.EnemyResistanceUnlock) == true) { _maxTolerance.Value++; }
                }

                // Current values start full; writing them after any increments keeps current equal
                // to the raised maximum.
                _currentTolerance.Value = _maxTolerance.Value;
                _currentHealth.Value = _maxHealth.Value;

                Customisation.Initialise();
                _characterMorphs.InitialiseOnceAsOwnerReady();
            }
        }
    }

    public override void OnGainedOwnership()
    {
        InitialiseOnceAsOwnerReady();
    }

    public override void OnNetworkSpawn()
    {
        InitialiseOnceAsOwnerReady();
    }

    public override void OnDestroy()
    {
        base.OnDestroy(); LocalizationManager.OnLocalizeEvent -= OnLocalisationChanged;
    }

    private void OnEnable()
    {
        // Static manager events are tied to enable state, so a disabled unit stops reacting to
        // camera and round changes until it is enabled again.
        CameraManager.OnCameraTypeChanged += OnCameraModeChanged;
        RoundManager.OnRoundStateChanged += OnRoundStateChanged;
    }

    private void OnDisable()
    {
        CameraManager.OnCameraTypeChanged -= OnCameraModeChanged;
        RoundManager.OnRoundStateChanged -= OnRoundStateChanged;
    }

    public void AssignAssociatedRoundParticipant(IRoundParticipant roundParticipant)
    {
        AssociatedRoundParticipant = roundParticipant;
        // The link goes both ways: the participant's AssociatedUnit points back to this unit.
        roundParticipant.AssociatedUnit = this;

        // The local participant's own unit has its head hidden and other units show theirs, unless
        // AlwaysShowHead overrides this.
        SetHeadGeometryVisible(AssociatedRoundParticipant.IsLocalParticipant == false);

        // Assignment can be the last missing precondition, so initialisation is retried here.
        InitialiseOnceAsOwnerReady();

        // The Reviver is switched on only in multiplayer with a RoundManager instance present;
        // otherwise it is left as it was.
        if (RoundManager.IsMultiplayer && RoundManager.HasInstance) { this.Reviver.gameObject.SetActive(true); }
    }

    public void SetHeadGeometryVisible(bool setVisible)
    {
        // AlwaysShowHead forces the full mesh whatever the argument.
        if (this.AlwaysShowHead) { setVisible = true; }
        // Exactly one of the two body renderers is active at a time, and
        // ActiveCharacterSkinRenderer relies on this to pick the visible one.
        _noHeadCharacterSkinMeshRenderer.gameObject.SetActive(setVisible == false);
        _characterSkinMeshRenderer.gameObject.SetActive(setVisible);
        FaceFeatures.gameObject.SetActive(setVisible);
        MouthFeatures.gameObject.SetActive(setVisible);
        NoseFeatures.gameObject.SetActive(setVisible);
    }

    public void SetSpotLightActive(bool setActive)
    {
        // Routes through an RPC sent to everyone, the caller included, so the light and name tag
        // change on all peers, this one too.
        SetSpotLightActiveRPC(setActive);
    }

    #region --- RPCS ---


    [Rpc(SendTo.Everyone)]
    void SetSpotLightActiveRPC(bool setActive)
    {
        // Calls that arrive while the object is not spawned are ignored.
        if (IsSpawned == false) { return; }

        if (UnitSpotLight != null) { UnitSpotLight.SetActive(setActive); }
        if (NameTag != null) { NameTag.SetHighlighted(setActive); }
    }

    /// <summary>
    /// Sent to every peer, but only the host records it; other peers just log.
    /// </summary>
    [Rpc(SendTo.Everyone)]
    void TellServerImReadyForNextStateRPC(RpcParams rpcParams = default)
    {
        if (IsSpawned == false) { return; }

        // The sender id comes from the RPC metadata, so each client's readiness is recorded under
        // its own id.
        ulong senderClientId = rpcParams.Receive.SenderClientId;

        Debug.Log($"[UNIT] - For Unit: {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}, Round {RoundManager.Instance.CurrentRound}, Client id: {senderClientId} Told server it's ready for next state.");

        if (IsHost)
        {
            _clientsReadyForNextState.Add(senderClientId);

            // Release happens when the number of recorded senders equals the number of connected
            // clients. For example, with 3 clients, the first two calls log waiting for 2 and then
            // 1 players, and the third call broadcasts.
            if (_clientsReadyForNextState.Count == NetworkManager.Singleton.ConnectedClientsList.Count)
            {
                Debug.Log($"[UNIT] - For Unit: {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}, Round {RoundManager.Instance.CurrentRound}  We are no longer waiting for players, I am the host and I have Told everyone they can proceed to next state.");
                // Cleared before broadcasting so the next barrier starts counting from zero.
                _clientsReadyForNextState.Clear();
                TellEveryoneToProceedToNextStateRPC();
            }
            else
            {
                Debug.Log($"[UNIT] - For Unit: {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}, Round {RoundManager.Instance.CurrentRound} , Waiting for {NetworkManager.Singleton.ConnectedClientsList.Count - _clientsReadyForNextState.Count} players to reach state");
            }
        }
    }

    [Rpc(SendTo.Everyone)]
    void TellEveryoneToProceedToNextStateRPC()
    {
        if (IsSpawned == false) { return; }

        // A proceed message counts only while this machine is waiting; one that arrives when no
        // wait is active is dropped.
        if (_isWaitingForAllClientsToBeReadyForNextState)
        {
            _allowedToProceedToNextState = true;
            Debug.Log($"[UNIT] - For Unit: {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}, Round {RoundManager.Instance.CurrentRound}  - I have been told by the host to proceed to next state.");
        }
    }

    /// <summary>
    /// Polls once per frame until the shared proceed flag is set, then resets the barrier state so
    /// the next wait starts fresh. It uses unscaled time, so a time scale of 0 does not stop the
    /// 20-second limit.
    /// </summary>
    private IEnumerator WaitForAllClientsToBeReadyForNextState()
    {
        Debug.Log($"[UNIT] - For Unit: {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}, Round {RoundManager.Instance.CurrentRound}  - Waiting for all clients to be ready for next state.");
        float timeAtStart = Time.unscaledTime;

        while (_allowedToProceedToNextState == false)
        {
            // After 20 seconds of real time the flag is forced on, so a client that never reports
            // delays progress rather than halting it.
            if (Time.unscaledTime - timeAtStart > 20f)
            {
                Debug.LogWarning($"[UNIT] - For Unit: {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}, Round {RoundManager.Instance.CurrentRound}  WaitForAllClientsToBeReady timed out after 20 seconds.");
                _allowedToProceedToNextState = true; // Allow to proceed to avoid soft lock.
            }

            yield return null;
        }

        Debug.Log($"[UNIT] - For Unit: {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}, Round {RoundManager.Instance.CurrentRound}  - All clients ready for next state.");
        // Reset for the next barrier; left true, the next wait would pass at once.
        _allowedToProceedToNextState = false;

        // The host also drops any ready ids it gathered, which covers the time-out path where the
        // count never reached the client total.
        if (IsHost) { _clientsReadyForNextState.Clear(); }
        _isWaitingForAllClientsToBeReadyForNextState = false;
    }



    #endregion

    #region ITEMS

    public Transform[] ItemOptionTransforms => _itemOptionTransforms;

    public List<Item> ItemsInInventory => _itemsInInventory;
    public List<Item> ItemOptions => _itemsOptions;
    public bool ItemsHaveBeenChosen => _itemsHaveBeenChosen.Value;

    public ItemData CurrentlyUsingItemData => _currentlyUsingItem.AssignedItemData;
    public Item CurrentlyUsingItem => _currentlyUsingItem;

    /// <summary>
    /// Checks for null first, so both properties return false when no item is in use instead of
    /// reading AssignedItemData.
    /// </summary>
    public bool IsChoosingForCopyItem => _currentlyUsingItem != null && _currentlyUsingItem.AssignedItemData == ItemData.CopyCat;
    public bool IsChoosingSwapItem => _currentlyUsingItem != null && _currentlyUsingItem.AssignedItemData == ItemData.SwapItems;

    public bool IsItemUseFeedbackPlaying { get; private set; } = false;

    public bool PillHasBeenChosenThisRound { get; set; } = false;

    private IEnumerator _itemUseFeedBackRoutine = default;

    #endregion

    #region ACCESSORS

    /// <summary>
    /// Returns whichever renderer SetHeadGeometryVisible left active, judged by the no-head
    /// renderer's own active flag.
    /// </summary>
    public SkinnedMeshRenderer ActiveCharacterSkinRenderer
    {
        get
        {
            if (_noHeadCharacterSkinMeshRenderer.gameObject.activeSelf)
            {
                return _noHeadCharacterSkinMeshRenderer;
            }
            else
            {
                return _characterSkinMeshRenderer;
            }
        }
    }

    public Transform PliersParentTransform => _pliersParentTransform;

    public bool HasVaccine => _hasVaccine;
    public bool HasHealVaccine => _hasHealVaccine;
    public Transform VaccineTransform => _vaccineTransform;

    public bool HasChosenEyeSpider => _hasChosenEyeSpider;


    public List<Pill> KnownSafePills => _knownSafePills;
    public List<Pill> KnownKillerPills => _knownKillerPills;

    public List<PillData> CurrentPillQuest => _pillsToTakeForPillQuest;


    /// <summary>
    /// Looked up lazily and cached. If no EnemyAI component exists, the lookup returns null and is
    /// repeated on each access.
    /// </summary>
    public EnemyAI EnemyAI
    {
        get
        {
            if (_enemyAI == null) { _enemyAI = GetComponent<EnemyAI>(); }
            return _enemyAI;
        }
    }

    private EnemyAI _enemyAI = default;

    #endregion


    /// <summary>
    /// Set in Start from a UnitPassives component on the same object, so it is null before Start
    /// runs.
    /// </summary>
    public UnitPassives AssignedUnitPassives { get; private set; } = default;
}
