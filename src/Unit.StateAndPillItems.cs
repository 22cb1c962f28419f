/*
 * Keeps a unit's networked health, tolerance, gameplay flags, tray and item-slot state, and runs
 * the staged coroutines behind item uses such as shock therapy, centrifuge, amplifier, lobotomy
 * and prescribed pill. Server-side routines set _isWaitingForAllClientsToBeReadyForNextState,
 * broadcast an Everyone RPC, then yield WaitForAllClientsToBeReadyForNextState. Each peer plays
 * its own camera and animator sequence and reports back through TellServerImReadyForNextStateRPC.
 * The local participant gets a first-person CameraManager animator, while other peers see the
 * character animator. Known safe and killer pill lists hold this unit's knowledge, and a
 * round-state callback aims camera rigs once per unit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Framework;
using MoreMountains.Feedbacks;
using Newtonsoft.Json;
using SoundManager;
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public partial class Unit : NetworkBehaviour
{
    // ------------------------------------------------------------------
    // Health / Tolerance
    // ------------------------------------------------------------------
    [field: SerializeField]
    public int DeathAnimationCount { get; private set; } = 3;

    /// <summary>
    /// Only the server may write health; every peer reads it. Current health starts at 0 and the
    /// cap defaults to 4.
    /// </summary>
    private NetworkVariable<int> _currentHealth = new NetworkVariable<int>(0,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server);
    private NetworkVariable<int> _maxHealth = new NetworkVariable<int>(4,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server);

    /// <summary>
    /// Tolerance follows the same server-write, everyone-read pattern, with a default cap of 5 that
    /// UseLobotomy raises by one per use.
    /// </summary>
    private NetworkVariable<int> _currentTolerance = new NetworkVariable<int>(0,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server);
    private NetworkVariable<int> _maxTolerance = new NetworkVariable<int>(5,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server);

    // ------------------------------------------------------------------
    // Gameplay state
    // ------------------------------------------------------------------
    private NetworkVariable<bool> _isEating = new NetworkVariable<bool>(false,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server);
    /// <summary>
    /// Gameplay flags and the death animation value are server-written, so clients only see changes
    /// once the server sets them.
    /// </summary>
    private NetworkVariable<bool> _isDead = new NetworkVariable<bool>(false,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server);
    private NetworkVariable<bool> _isPointing = new NetworkVariable<bool>(false,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server);
    private NetworkVariable<int> _deathAnim = new NetworkVariable<int>(0,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server);

    // ------------------------------------------------------------------
    // Inventory / UI
    // ------------------------------------------------------------------
    private List<Item> _itemsInInventory = new List<Item>();

    /// <summary>
    /// Index of the tray material, also shown on the tray screen: 0 leaves the text blank, any
    /// other value appears after the localised label, as in OnLocalisationChanged.
    /// </summary>
    [Header("Tray")]
    private NetworkVariable<int> _trayMaterialIndex = new NetworkVariable<int>(0,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server);
    private NetworkVariable<bool> _trayOpenState = new NetworkVariable<bool>(false,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server);

    /// <summary>
    /// Plain local list, not synchronised; only the NetworkVariables and NetworkLists here
    /// replicate.
    /// </summary>
    private List<Item> _itemsOptions = new List<Item>();
    private NetworkVariable<bool> _itemsHaveBeenChosen = new NetworkVariable<bool>(false,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server);
    private NetworkVariable<int> _numberOfItemsChosen = new NetworkVariable<int>(0,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server);

    // Cached lists
    private List<InventorySlot> _inventorySlots = new List<InventorySlot>();
    private List<HealthIcon> _healthIcons = new List<HealthIcon>();
    private List<HealthIcon> _trayHealthIcons = new List<HealthIcon>();
    private List<ToleranceIcon> _toleranceIcons = new List<ToleranceIcon>();
    private List<ToleranceIcon> _trayToleranceIcons = new List<ToleranceIcon>();

    /// <summary>
    /// Knowledge lists that ChangePillRoutine swaps a pill between when its contents change. A pill
    /// found in neither list stays unknown.
    /// </summary>
    private List<Pill> _knownSafePills = new List<Pill>();
    private List<Pill> _knownKillerPills = new List<Pill>();

    private List<PillData> _pillsToTakeForPillQuest = new List<PillData>();
    private List<PillQuestUIObject> _pillQuestUIObjects = new List<PillQuestUIObject>();

    [SerializeField]
    private List<MeshRenderer> _pilltrackerLights = new List<MeshRenderer>();

    // ------------------------------------------------------------------

    public NetworkList<NetworkItemReference> ItemOptionReferences = new NetworkList<NetworkItemReference>(new NetworkItemReference[ITEMOPTIONSLOTCOUNT],
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server);
    /// <summary>
    /// Pre-filled with INVENTORYSLOTCOUNT default entries, so any slot index below that count can
    /// be read before an item is placed. The item-use wrappers index it by Item.ItemIndex to turn
    /// an Item into a value that can travel in an RPC.
    /// </summary>
    public NetworkList<NetworkItemReference> InventoryItemReferences = new NetworkList<NetworkItemReference>(new NetworkItemReference[INVENTORYSLOTCOUNT],
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server);

    // ------------------------------------------------------------------
    // Coroutines
    // ------------------------------------------------------------------
    private IEnumerator ShockTherapyCloseUpRoutine()
    {
        // Runs on every peer for the same unit. The null-conditionals in the log only guard the
        // name lookup; the later AssociatedRoundParticipant accesses assume it is set.
        Debug.Log($"[UNIT] - {(AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI")} - Starts to use shock therapy on self");

        // The finish flag must be cleared before the animation starts, or a true value left over
        // from an earlier animation would end the wait below at once.
        this.SetAnimationFinish(false);
        this.IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.None);

        if (AssociatedRoundParticipant.IsLocalParticipant)
            CameraManager.Instance.ElectrocuteAnimator.SetBool("Activated", true);
        else
            _characterAnimator.SetBool("ShockTherapy", true);

        if (AssociatedRoundParticipant.IsLocalParticipant)
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.PillDispenserView);
        else
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.SelfCloseUpView);

        // Polls once per frame until the animation sets HasAnimationFinished; nothing here limits
        // how long this can wait.
        while (!this.HasAnimationFinished)
            yield return null;

        if (AssociatedRoundParticipant.IsLocalParticipant)
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.PlayerHealthView);
        else
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.EnemyHealthView, this);

        // Tells the server this peer's close-up is over, which lets the server's readiness wait
        // complete.
        this.TellServerImReadyForNextStateRPC();
    }

    [Rpc(SendTo.Everyone)]
    private void ResetAfterShockTherapyRPC()
    {
        // Puts cameras back and clears the animator flags set in ShockTherapyCloseUpRoutine. The
        // local participant returns to TableView, while other peers look at whichever unit is the
        // active participant now.
        if (AssociatedRoundParticipant.IsLocalParticipant)
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.TableView);
        else
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.EnemyView, RoundManager.ActiveParticipant.AssociatedUnit);

        if (AssociatedRoundParticipant.IsLocalParticipant)
            CameraManager.Instance.ElectrocuteAnimator.SetBool("Activated", false);
        else
            _characterAnimator.SetBool("ShockTherapy", false);
    }

    // ------------------------------------------------------------------
    // Centrifuge / change pill
    // ------------------------------------------------------------------
    public void ChangePill(Pill pillToChange, Item changePillItem)
    {
        // Sends the synced inventory reference for the item's slot, not the Item itself, so the
        // RPC carries a network-serializable value.
        ChangePillRPC(pillToChange, InventoryItemReferences[changePillItem.ItemIndex]);
    }

    /// <summary>
    /// Plays the centrifuge use on one peer. A null item skips the whole sequence but still sets
    /// the animating flag true and then false and restores head IK.
    /// </summary>
    public IEnumerator ChangePillRoutine(Pill pillToChange, Item changePillItem)
    {
        Debug.Log($"[UNIT] - {(AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI")} - Starts to use centrifuge on {pillToChange.gameObject.name}");

        this.IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.DecayToZero);
        this.CentrifugeIsAnimating = true;

        if (changePillItem != null)
        {
            RoundManager.Instance.SetAnimationPlaying(true);

            // Only the peer that owns the pill moves it or switches its physics. Other peers only
            // hide the mesh locally and rely on the owner's movement.
            if (pillToChange.IsOwner) pillToChange.RB.isKinematic = true;
            Vector3 originalPosition = pillToChange.transform.position;

            // The pill is handed to the item before the feedback plays, so the item's sequence can
            // refer to it.
            changePillItem.AssignPill(pillToChange);

            if (pillToChange.IsOwner) pillToChange.transform.position = changePillItem.ItemOrPillSpawnPosition.position;
            pillToChange.HidePillMeshLocally();

            CameraManager.Instance.SetUseItemCameraTarget(changePillItem.transform, changePillItem.AssignedUnit, 1.5f);
            changePillItem.UseFeedback.PlayFeedbacks();

            // Waits one frame at a time for the MMFeedbacks sequence to finish before the pill's
            // contents change.
            while (changePillItem.UseFeedback.IsPlaying)
                yield return null;

            // Knowledge is inverted before ChangePill runs: a known killer becomes known safe and
            // a known safe pill becomes known killer. A pill in neither list is left unknown.
            if (KnownKillerPills.Contains(pillToChange))
            {
                AddKnownSafePill(pillToChange);
                RemoveKnownKillerPill(pillToChange);
            }
            else if (KnownSafePills.Contains(pillToChange))
            {
                AddKnownKillerPill(pillToChange);
                RemoveKnownSafePill(pillToChange);
            }
            pillToChange.ChangePill();
            // Drops the pill back 0.5 units above where it started; for example, an original y of
            // 1.0 becomes 1.5.
            if (pillToChange.IsOwner) pillToChange.transform.position = originalPosition.WithY(originalPosition.y + 0.5f);

            // Keeps the pill kinematic for one second after it reappears, then lets physics take
            // over so it falls onto the table.
            yield return new WaitForSeconds(1.0f);

            if (pillToChange.IsOwner) pillToChange.RB.isKinematic = false;
        }

        this.CentrifugeIsAnimating = false;
        this.IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.LerpFollowCursor);
    }

    // ------------------------------------------------------------------
    // amplifier / doublepillEffects
    // ------------------------------------------------------------------
    public void DoublePillEffects(Pill pillToDouble, Item doublePillEffectsItem)
    {
        DoublePillEffectsRPC(pillToDouble, InventoryItemReferences[doublePillEffectsItem.ItemIndex]);
    }

    /// <summary>
    /// Mirrors ChangePillRoutine step for step, but raises the pill's tolerance multiplier and
    /// leaves the safe and killer lists untouched.
    /// </summary>
    public IEnumerator DoublePillEffectsRoutine(Pill pillToDouble, Item doublePillEffectsItem)
    {
        Debug.Log($"[UNIT] - {(AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI")} - Starts to use Amplifier on {pillToDouble.gameObject.name}");

        this.IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.DecayToZero);
        this.DoublePillEffectsIsAnimating = true;

        if (doublePillEffectsItem != null)
        {
            RoundManager.Instance.SetAnimationPlaying(true);

            if (pillToDouble.IsOwner) pillToDouble.RB.isKinematic = true;
            Vector3 originalPosition = pillToDouble.transform.position;

            doublePillEffectsItem.AssignPill(pillToDouble);

            if (pillToDouble.IsOwner) pillToDouble.transform.position = doublePillEffectsItem.ItemOrPillSpawnPosition.position;
            pillToDouble.HidePillMeshLocally();

            CameraManager.Instance.SetUseItemCameraTarget(doublePillEffectsItem.transform, doublePillEffectsItem.AssignedUnit, 1.5f);
            doublePillEffectsItem.UseFeedback.PlayFeedbacks();

            while (doublePillEffectsItem.UseFeedback.IsPlaying)
                yield return null;

            // The multiplier changes only after the feedback has finished, matching the moment the
            // pill is shown again.
            pillToDouble.IncreaseToleranceMultiplier();
            if (pillToDouble.IsOwner) pillToDouble.transform.position = originalPosition.WithY(originalPosition.y + 0.5f);

            yield return new WaitForSeconds(1.0f);

            if (pillToDouble.IsOwner) pillToDouble.RB.isKinematic = false;
        }
        this.DoublePillEffectsIsAnimating = false;
        this.IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.LerpFollowCursor);
    }

    // ------------------------------------------------------------------
    // Lobotomy
    // ------------------------------------------------------------------
    public IEnumerator UseLobotomy()
    {
        // The waiting flag is set before the RPC goes out, so the wait that follows has a pending
        // state that peer reports can clear.
        _isWaitingForAllClientsToBeReadyForNextState = true;
        SetupLobotomyAnimationRPC();
        yield return WaitForAllClientsToBeReadyForNextState();

        yield return new WaitForSeconds(0.5f);

        // Adds one to the tolerance cap, for example 5 to 6, then waits frame by frame while the
        // tolerance update is running.
        IncreaseMaxTolerance(1);
        while (this.ToleranceIsUpdating)
            yield return null;

        yield return new WaitForSeconds(1.0f);

        // Second handshake: ResetAfterLobotomyRPC itself reports readiness, so this wait ends once
        // peers have restored their cameras.
        _isWaitingForAllClientsToBeReadyForNextState = true;
        ResetAfterLobotomyRPC();
        yield return WaitForAllClientsToBeReadyForNextState();

        this.IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.LerpFollowCursor);
        // Clears the RoundManager animation-playing state only after both handshakes are done.
        RoundManager.Instance.SetAnimationPlaying(false);
    }

    [Rpc(SendTo.Everyone)]
    private void SetupLobotomyAnimationRPC()
    {
        // Starts the close-up coroutine on each peer, since the RPC is sent to everyone.
        StartCoroutine(LobotomyCloseUpRoutine());
    }

    private IEnumerator LobotomyCloseUpRoutine()
    {
        Debug.Log($"[UNIT] - {(AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI")} - Starts to use Lobotomy on self");

        // Same finish-flag reset as in shock therapy, needed so the poll below waits for this
        // animation.
        this.SetAnimationFinish(false);
        this.IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.None);

        if (AssociatedRoundParticipant.IsLocalParticipant)
            CameraManager.Instance.LobotomyAnimator.SetBool("Activated", true);
        else
            _characterAnimator.SetBool("Labotomy", true);

        if (AssociatedRoundParticipant.IsLocalParticipant)
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.PillDispenserView);
        else
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.SelfCloseUpView);

        // Unlike the shock therapy routine, polling starts only after a 0.1-second delay.
        yield return new WaitForSeconds(0.1f);
        while (!this.HasAnimationFinished)
            yield return null;

        if (AssociatedRoundParticipant.IsLocalParticipant)
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.PlayerHealthView);
        else
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.EnemyHealthView, this);

        // First readiness report for UseLobotomy; the second comes from ResetAfterLobotomyRPC.
        this.TellServerImReadyForNextStateRPC();
    }

    [Rpc(SendTo.Everyone)]
    private void ResetAfterLobotomyRPC()
    {
        // Camera and animator restore matches ResetAfterShockTherapyRPC, plus a readiness report
        // at the end that the server's second wait in UseLobotomy depends on.
        if (AssociatedRoundParticipant.IsLocalParticipant)
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.TableView);
        else
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.EnemyView, RoundManager.ActiveParticipant.AssociatedUnit);

        if (AssociatedRoundParticipant.IsLocalParticipant)
            CameraManager.Instance.LobotomyAnimator.SetBool("Activated", false);
        else
            _characterAnimator.SetBool("Labotomy", false);

        TellServerImReadyForNextStateRPC();
    }

    // ------------------------------------------------------------------
    // Prescribed pill
    // ------------------------------------------------------------------
    public IEnumerator UsePrescribedPill(Item prescribedPillItem)
    {
        // The waiting flag is raised before broadcasting, and the wait completes once peers
        // report. UsePrescribedPillRoutine reports at its end.
        _isWaitingForAllClientsToBeReadyForNextState = true;
        UsePrescribedPillRPC(InventoryItemReferences[prescribedPillItem.ItemIndex]);
        yield return WaitForAllClientsToBeReadyForNextState();
        this.IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.LerpFollowCursor);
        RoundManager.Instance.SetAnimationPlaying(false);
    }

    /// <summary>
    /// Local sequence: plays the item's feedback, waits for it to finish plus one more second,
    /// restores head IK and then reports readiness.
    /// </summary>
    private IEnumerator UsePrescribedPillRoutine(Item prescribedPillItem)
    {
        Debug.Log($"[UNIT] - {(AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI")} - Starts to use Prescribed pill on self");

        this.IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.None);
        this.PrescribedPillIsAnimating = true;
        RoundManager.Instance.SetAnimationPlaying(true);

        prescribedPillItem.UseFeedback.PlayFeedbacks();

        while (prescribedPillItem.UseFeedback.IsPlaying)
            yield return null;

        yield return new WaitForSeconds(1.0f);

        this.PrescribedPillIsAnimating = false;
        this.IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.LerpFollowCursor);
        TellServerImReadyForNextStateRPC();
    }

    // ------------------------------------------------------------------
    // Pill inventory helpers
    // ------------------------------------------------------------------
    public void AddKnownSafePill(Pill pill) => _knownSafePills.Add(pill);
    /// <summary>
    /// List.Remove removes only the first match and ignores pills that are absent. Add does not
    /// check for duplicates, so a pill added twice needs two removals.
    /// </summary>
    public void RemoveKnownSafePill(Pill pill) => _knownSafePills.Remove(pill);
    public void AddKnownKillerPill(Pill pill) => _knownKillerPills.Add(pill);
    public void RemoveKnownKillerPill(Pill pill) => _knownKillerPills.Remove(pill);

    // ------------------------------------------------------------------
    // Event callbacks
    // ------------------------------------------------------------------
    static private List<ulong> _clientsReadyForNextState         = new List<ulong>();
    static private List<ulong> _clientsCompletedHealthAnimation     = new List<ulong>();
    static private List<ulong> _clientsCompletedToleranceAnimation  = new List<ulong>();

    private void OnLocalisationChanged()
    {
        // For example, a material index of 3 shows the localised take label followed by ":3", and
        // 0 shows nothing.
        _trayScreenTextElement.text = _trayMaterialIndex.Value == 0
            ? string.Empty
            : $"{LocalisationManager.LocaliseKey("Interactables_ItemReroll_Take")}:{_trayMaterialIndex.Value}";
    }

    private void OnRoundStateChanged(RoundManager.RoundStates states)
    {
        // Runs only on the first SetUp state for this unit; every other state, and any later
        // SetUp, returns at once.
        if (!(states == RoundManager.RoundStates.SetUp && !_hasConfiguredCamerasOnce))
            return;

        // With more than two units, the close-up and medium rigs turn to face the enemy view
        // camera, after their original local rotations are saved. A null unit list counts as zero,
        // so those rigs keep their rotation.
        if ((UnitManager.Instance.AllUnits?.Count ?? 0) > 2)
        {
            _originalCloseUpRotation   = CloseUpCameraRig.transform.localRotation;
            _originalMediumUpRotation  = MediumUpCameraRig.transform.localRotation;
            CloseUpCameraRig.LookAt (CameraManager.Instance.EnemyViewCamera.transform.position);
            MediumUpCameraRig.LookAt(CameraManager.Instance.EnemyViewCamera.transform.position);
        }

        // The pill tracker rig is aimed whatever the unit count, with its original rotation saved
        // first.
        _originalPillTrackerUpRotation = TargetPillTrackerViewCameraRig.transform.localRotation; 
        TargetPillTrackerViewCameraRig.LookAt(CameraManager.Instance.EnemyViewCamera.transform.position);

        // Without this flag, a later SetUp would save the already-turned rotations as the
        // originals and lose the real ones.
        _hasConfiguredCamerasOnce = true;
    }
}
