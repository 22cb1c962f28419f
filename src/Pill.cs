/*
 * Networked pill that players hover and click on their turn. A click either hands the pill to the
 * active unit's current item or starts a swallow sequence. The swallow sequence locks
 * RoundManager's animation flag, moves the pill to the unit's grab position, hides its mesh on
 * every peer and then applies one outcome: a killer pill removes a health point, a health pill
 * adds one, and any other pill shifts tolerance by the data's influence times a synced multiplier.
 * After that, the pill quest and passives run, the flag is cleared and PillManager is asked to
 * destroy the pill. Killer, health and multiplier state live in owner-written NetworkVariables
 * that every peer reads.
 */
using Framework;
using MoreMountains.Feedbacks;
using Sirenix.Utilities;
using SoundManager;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

public class Pill : NetworkBehaviour, ICursorReceiver
{
    /// <summary>
    /// Shared data asset that supplies the description key, tolerance influence, bump flag and
    /// full-screen effects. Pills whose data references are equal count as the same type.
    /// </summary>
    [SerializeField] PillData _pillData = default;
    [SerializeField] MMF_Player _mouseEnterFeedback;
    [SerializeField] MMF_Player _mouseExitFeedback;
    [SerializeField] Rigidbody _rb;
    /// <summary>
    /// Not serialized; the MeshRenderer property fills it on first use.
    /// </summary>
    MeshRenderer _meshRenderer;
    [SerializeField] Material _happyPillMaterial;
    [SerializeField] Material _sadPillMaterial;
    /// <summary>
    /// The first collision plays the musical impact sound and every later collision plays the plain
    /// one. Nothing resets this flag, so the musical sound plays once per pill instance.
    /// </summary>
    bool _hasPlayedMusicalPillSound = false;

    /// <summary>
    /// Every peer can read these values, but the Owner write permission lets only the owning peer
    /// assign them.
    /// </summary>
    NetworkVariable<bool> _isKillerPill = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    NetworkVariable<bool> _isHealthPill = new NetworkVariable<bool>(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    /// <summary>
    /// Starts at 0 and is set to 1 by the owner in Start. IncreaseToleranceMultiplier doubles it,
    /// giving 2, 4, 8 and so on.
    /// </summary>
    NetworkVariable<int> _toleranceMultiplier = new NetworkVariable<int>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);

    [SerializeField] SoundManager.EffectSoundBank _musicalPillImpactSound = default;
    [SerializeField] SoundManager.EffectSoundBank _pillImpactSound = default;
    [SerializeField] SoundManager.EffectSoundBank _pickUpPillSound = default;
    [SerializeField] SoundManager.EffectSoundBank _swallowPillSound = default;
    [SerializeField] SoundManager.EffectSoundBank _heartBeat = default;
    [SerializeField] SoundManager.EffectSoundBank _pillQuestResetSound = default;

    public PillData AssignedPillData
    {
        get { return _pillData; }
    }

    public bool IsKillerPill
    {
        get { return _isKillerPill.Value; }
    }

    public bool IsHealthPill
    {
        get { return _isHealthPill.Value; }
    }
    /// <summary>
    /// Example: a data influence of 3 with the multiplier doubled twice (1 to 2 to 4) gives 12.
    /// Before the owner's Start runs, the multiplier is 0, so this reads 0.
    /// </summary>
    public int ToleranceInfluence
    {
        get { return _pillData.toleranceInfluence*_toleranceMultiplier.Value; }
    }

    public Rigidbody RB
    {
        get { return _rb; }
    }

    /// <summary>
    /// Finds the first MeshRenderer among the children on first access and caches it for later
    /// calls.
    /// </summary>
    public MeshRenderer MeshRenderer
    {
        get
        {
            if (_meshRenderer == null)
            {
                _meshRenderer = GetComponentInChildren<MeshRenderer>();
            }
            return _meshRenderer;
        }
    }
    public SoundManager.EffectSoundBank PickupPillSound
    {
        get { return _pickUpPillSound; }
    }

    /// <summary>
    /// Localisation raises a static event, so OnDestroy must unsubscribe. Otherwise the event would
    /// keep calling OnLocalise on a destroyed pill.
    /// </summary>
    void Awake()
    {
        I2.Loc.LocalizationManager.OnLocalizeEvent += OnLocalise;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        I2.Loc.LocalizationManager.OnLocalizeEvent -= OnLocalise;
    }

    /// <summary>
    /// Rebuilds the popup text with the same keys as Start whenever the language changes.
    /// </summary>
    void OnLocalise()
    {
        GetComponent<UIPopUp>().AssignStrings(LocalisationManager.LocaliseKey("Pill_ThisPillIsOneOf"), _pillData.descriptionKey.Localise(), null);
    }

    void Start()
    {
        GetComponent<UIPopUp>().AssignStrings(LocalisationManager.LocaliseKey("Pill_ThisPillIsOneOf"), _pillData.descriptionKey.Localise(), null);
        // Only the owner may write the multiplier, so other peers receive the value 1 through
        // synchronisation.
        if (IsOwner)
        {
            _toleranceMultiplier.Value = 1;
        }
    }

    /// <summary>
    /// One-way setter, whereas ChangePill toggles the same flag.
    /// </summary>
    public void SetAsKillerPill()
    {
        _isKillerPill.Value = true;
    }

    public void SetAsHealthPill()
    {
        _isHealthPill.Value = true;
    }

    /// <summary>
    /// StartCoroutine runs the routine synchronously up to its first yield. That first step already
    /// sets AnimationPlaying and PillHasBeenChosenThisRound, so a second click in the same round
    /// fails this guard.
    /// </summary>
    public void ChoosePill()
    {
        if (!RoundManager.ActiveParticipant.AssociatedUnit.PillHasBeenChosenThisRound && !RoundManager.Instance.AnimationPlaying)
        {
            StartCoroutine(ChoosePillRoutine());
            RemovePillFromKnownKillerOrSafePills();
        }
    }
    IEnumerator ChoosePillRoutine()
    {
        RoundManager.Instance.SetAnimationPlaying(true);

        _pickUpPillSound.Play(transform.position);
        Unit unit = RoundManager.ActiveParticipant.AssociatedUnit;
        unit.PillHasBeenChosenThisRound = true;
        // Stats are counted only on the machine of the participant who swallowed, so each player's
        // totals reflect their own pills.
        if (unit.AssociatedRoundParticipant.IsLocalParticipant)
        {
            PlayerRunStats.PillsTaken++;

            GameSaveDataController.GetMainData().TotalPillsEaten += 1;
        }
        // Kinematic so physics cannot pull the pill away from the grab position it is snapped to.
        _rb.isKinematic = true;

        transform.position = unit.GrabPosition.position;

        // Waits 0.3 s on the local player's turn and 0.5 s otherwise before the eating animation
        // starts.
        if (RoundManager.IsLocalParticipantsTurn)
        {
            yield return new WaitForSeconds(0.3f);
        }
        else
        {
            yield return new WaitForSeconds(0.5f);
        }
        //Wait untill pill animation is complete

        unit.SetEating(true);

        // Only a local turn in single-player gets the short 0.25 s; multiplayer and remote turns
        // wait 0.75 s.
        if (RoundManager.IsLocalParticipantsTurn && !RoundManager.IsMultiplayer)
        {
            yield return new WaitForSeconds(0.25f);
        }
        else
        {
            yield return new WaitForSeconds(0.75f);
        }

        // The RPC goes to everyone, so the pill disappears on every peer and not just the one
        // running this routine.
        HidePillMeshRPC();

        unit.SetEating(false);
        
        yield return new WaitForSeconds(0.25f);

        // Effects run to completion, including health, tolerance and quest waits, before the final
        // one-second pause.
        yield return PerformPillEffectsLocally(unit);

        yield return new WaitForSeconds(1f);

        // Clearing the flag reopens the hover and click guards before the pill is handed to
        // PillManager.
        RoundManager.Instance.SetAnimationPlaying(false);

        PillManager.Instance.DestroyPill(this, true);
    }

    /// <summary>
    /// Applies the outcome in a fixed order: killer, else health, else tolerance. A pill flagged as
    /// both killer and health is therefore treated as a killer. Sounds reach all peers through
    /// RPCs, while post-processing and full-screen effects run only where this coroutine runs.
    /// </summary>
    public IEnumerator PerformPillEffectsLocally(Unit targetUnit)
    {
        if (AssignedPillData.influenceBumps)
        {
            targetUnit.CharacterMorphs.IncreaseRandomBump(0.4f);
        }

        targetUnit.GetComponent<CharacterMorphs>().RandomlyChangeCharacters();

        bool isLocalPlayer = targetUnit.AssociatedRoundParticipant.IsLocalParticipant;

        // Wraps the unit in a network reference so each receiving peer can resolve its own
        // instance of the unit.
        var unitRef = new NetworkBehaviourReference(targetUnit);

        PlaySwallowSoundRPC(unitRef);

        yield return new WaitForSeconds(0.5f);

        // Two heartbeats one second apart, each paired with the local heartbeat volume.
        PlaySingleHeartBeatRPC(unitRef);
        PostProcessingManager.Instance.HeartbeatVolume(isLocalPlayer);

        yield return new WaitForSeconds(1.0f);

        PlaySingleHeartBeatRPC(unitRef);
        PostProcessingManager.Instance.HeartbeatVolume(isLocalPlayer);

        yield return new WaitForSeconds(1.0f);

        // Full-screen effects apply only when the swallowing unit belongs to this machine's
        // participant.
        if (isLocalPlayer)
        {
            foreach (var effect in AssignedPillData.fullScreenEffects)
            {
                PostProcessingManager.Instance.AffectFullScreenEffect(effect.fullScreenEffectName, effect.increaseEffect, effect.rampUpEffect, effect.decayEffect);
            }
        }

        if (_isKillerPill.Value)
        {
            var willCompleteQuest = targetUnit.WouldTakingPillCompleteQuest(_pillData);
            // The loop below waits frame by frame until the unit reports that its health update
            // has finished.
            targetUnit.UpdateHealth(-1, true, true, willCompleteQuest);
            while (targetUnit.HealthIsUpdating)
            {
                yield return null;
            }

            // Takes a snapshot copy so later changes to PillManager's list do not affect the loops
            // below.
            var currentPills = new List<Pill>(PillManager.Instance.CurrentPills);
            // Example: this killer pill A of type X, plus pills B (type X) and C (type Y), with
            // neither B nor C a killer. Then B becomes a known safe pill for every unit, and C
            // does not because its type differs.
            if (RemainingPillsOfTypeAreSafe(currentPills))
            {
                foreach (var pill in currentPills)
                {
                    if(pill.AssignedPillData == _pillData && pill != this)
                    {
                        foreach (var unit in UnitManager.Instance.AllUnits)
                        {
                            unit.AddKnownSafePill(pill);
                        }
                    }
                }
            }
        }
        else if (_isHealthPill.Value)
        {
            targetUnit.UpdateHealth(1, true, true, false);
            while (targetUnit.HealthIsUpdating)
            {
                yield return null;
            }
        }
        else
        {
            // Uses the same product as ToleranceInfluence, so doubled multipliers scale the
            // effect.
            targetUnit.InfluenceTolerance(_pillData.toleranceInfluence * _toleranceMultiplier.Value, true);
            while (targetUnit.ToleranceIsUpdating)
            {
                yield return null;
            }
        }


        // Runs after whichever outcome branch was taken.
        targetUnit.EvaluatePillQuestAndRestartIfNeeded(AssignedPillData);
        while (targetUnit.PillQuestIsUpdating)
        {
            yield return null;
        }

        // When the unit has no passives, the null-conditional yields null, which waits a single
        // frame.
        yield return targetUnit.AssignedUnitPassives?.TryUseUnitPassives(PassiveData.ETriggerType.OnPillSwallow);
    }
    [Rpc(SendTo.Everyone)]
    void PlaySwallowSoundRPC(NetworkBehaviourReference unitRef)
    {
        if (unitRef.TryGet(out Unit targetUnit))
        {
            Debug.Log("Playing swallow sound for unit: " + targetUnit.name);
            // The swallowing unit's own player hears full volume; everyone else hears 0.75 of the
            // base volume. Nothing plays if the reference cannot be resolved on this peer.
            float volumeMult = targetUnit.AssociatedRoundParticipant.IsLocalParticipant ? 1f : 0.75f;
            var soundInstance = _swallowPillSound.Play(transform.position);

            if(soundInstance != null)
            {
                soundInstance.BaseVolume *= volumeMult;
            }
        }
    }

    [Rpc(SendTo.Everyone)]
    void PlaySingleHeartBeatRPC(NetworkBehaviourReference unitRef)
    {
        if (unitRef.TryGet(out Unit targetUnit))
        {
            float volumeMult = targetUnit.AssociatedRoundParticipant.IsLocalParticipant ? 1f : 0.75f;
            var soundInstance = _heartBeat.Play(transform.position);

            if(soundInstance != null)
            {
                soundInstance.BaseVolume *= volumeMult;
            }
        }
    }

    /// <summary>
    /// Checks every pill except this one for the killer flag, whatever its type. Returns true for
    /// an empty list.
    /// </summary>
    bool RemainingPillsOfTypeAreSafe(List<Pill> currentPills)
    {
        bool safe = true;
        foreach (var pill in currentPills)
        {
            if (pill.IsKillerPill && pill != this)
            {
                safe = false;
            }
        }
        return safe;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (!_hasPlayedMusicalPillSound)
        {
            _musicalPillImpactSound.Play(transform.position);
            _hasPlayedMusicalPillSound = true;
        }
        else
        {
            _pillImpactSound.Play(transform.position);
        }
    }

    public void ShowPillMeshLocally()
    {
        MeshRenderer.gameObject.SetActive(true);
    }

    public void HidePillMeshLocally()
    {
        MeshRenderer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reads the synced flag at call time, so it must be called after any killer-flag change to
    /// show the matching material.
    /// </summary>
    public void ChangeMaterial()
    {
        if (_isKillerPill.Value)
        {
            MeshRenderer.material = _sadPillMaterial;
        }
        else
        {
            MeshRenderer.material = _happyPillMaterial;
        }
    }

    /// <summary>
    /// Removes this pill from every unit's known killer and known safe lists, checking membership
    /// first.
    /// </summary>
    public void RemovePillFromKnownKillerOrSafePills()
    {
        foreach (var unit in UnitManager.Instance.AllUnits)
        {
            if (unit.KnownKillerPills.Contains(this))
            {
                unit.RemoveKnownKillerPill(this);
            }

            if (unit.KnownSafePills.Contains(this))
            {
                unit.RemoveKnownSafePill(this);
            }
        }
    }

    [Rpc(SendTo.Everyone)]
    public void HidePillMeshRPC()
    {
        HidePillMeshLocally();
    }


    /// <summary>
    /// Flips killer to non-killer or back. Only the owner may write the flag, so calls elsewhere do
    /// nothing.
    /// </summary>
    public void ChangePill()
    {
        if (IsOwner)
        {
            _isKillerPill.Value = !_isKillerPill.Value;
        }
    }

    public void IncreaseToleranceMultiplier()
    {
        if (IsOwner)
        {
            _toleranceMultiplier.Value = _toleranceMultiplier.Value*2;
        }
    }




    /// <summary>
    /// Uses the same guards as exit and click-up. Making the pill kinematic lifts it out of
    /// physics, and neighbours within 0.5 units get an explosion force of 2 with an upward modifier
    /// of 1. GetComponentInParent reaches rigidbodies whose colliders sit on child objects, and the
    /// pill's own body is skipped.
    /// </summary>
    void ICursorReceiver.OnCursorEntered(Vector3 cursorPosition)
    {
        if (RoundManager.HasInstance && RoundManager.IsLocalParticipantsTurn && !RoundManager.Instance.AnimationPlaying && !UnitManager.Instance.AnyoneIsChoosingEnemy())
        {
            if (RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingForCopyItem || RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingSwapItem)
            {
                return;
            }

            _mouseEnterFeedback.PlayFeedbacks();
            _rb.isKinematic = true;

            Vector3 entryForceVector = transform.position;
            var colliders = Physics.OverlapSphere(entryForceVector, 0.5f);

            foreach (var col in colliders)
            {
                var rb = col.GetComponentInParent<Rigidbody>();
                if(rb != null && rb != _rb)
                {
                    rb.AddExplosionForce(2f, entryForceVector, 0.5f, 1f);
                }
            }
        }
    }

    void ICursorReceiver.OnCursorHovered(Vector3 cursorPosition)
    {
    }

    void ICursorReceiver.OnCursorExited()
    {
        if (RoundManager.HasInstance && RoundManager.IsLocalParticipantsTurn && !RoundManager.Instance.AnimationPlaying && !UnitManager.Instance.AnyoneIsChoosingEnemy())
        {
            if (RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingSwapItem || RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingForCopyItem)
            {
                return;
            }

            // These checks skip the call when the rigidbody or feedback player is already gone.
            if (!_rb.SafeIsUnityNull())
            {
                _rb.isKinematic = false;
            }

            if (!_mouseExitFeedback.SafeIsUnityNull())
            {
                _mouseExitFeedback.PlayFeedbacks();
            }
        }
    }

    void ICursorReceiver.OnCursorClickDown(Vector3 cursorPosition)
    {
    }

    void ICursorReceiver.OnCursorClickHold(Vector3 cursorPosition)
    {
    }

    /// <summary>
    /// When an item is in use, the click goes to the unit method for that item's data. Item data
    /// not listed here does nothing. With no item, the pill is swallowed. The drone starts after
    /// every click that passes both guards.
    /// </summary>
    void ICursorReceiver.OnCursorClickUp(Vector3 cursorPosition)
    {
        if (RoundManager.HasInstance && RoundManager.IsLocalParticipantsTurn && !RoundManager.Instance.AnimationPlaying && !UnitManager.Instance.AnyoneIsChoosingEnemy())
        {
            if (RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingSwapItem || RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingForCopyItem)
            {
                return;
            }

            if(RoundManager.ActiveParticipant.AssociatedUnit.CurrentlyUsingItem != null)
            {
                if(RoundManager.ActiveParticipant.AssociatedUnit.CurrentlyUsingItemData == ItemData.Hammer)
                {
                    RoundManager.ActiveParticipant.AssociatedUnit.DestroyPillWithHammer(this, RoundManager.ActiveParticipant.AssociatedUnit.CurrentlyUsingItem);
                }
                else if(RoundManager.ActiveParticipant.AssociatedUnit.CurrentlyUsingItemData == ItemData.DrugTest)
                {
                    RoundManager.ActiveParticipant.AssociatedUnit.IdentifyPill(this, RoundManager.ActiveParticipant.AssociatedUnit.CurrentlyUsingItem);
                }
                else if (RoundManager.ActiveParticipant.AssociatedUnit.CurrentlyUsingItemData == ItemData.ForceFeed)
                {
                    RoundManager.ActiveParticipant.AssociatedUnit.ForceFeedPill(this, RoundManager.ActiveParticipant.AssociatedUnit.CurrentlyUsingItem, RoundManager.ActiveParticipant.AssociatedUnit.CurrentUnitTarget);
                }
                else if (RoundManager.ActiveParticipant.AssociatedUnit.CurrentlyUsingItemData == ItemData.Centrifuge)
                {
                    RoundManager.ActiveParticipant.AssociatedUnit.ChangePill(this, RoundManager.ActiveParticipant.AssociatedUnit.CurrentlyUsingItem);
                }
                else if (RoundManager.ActiveParticipant.AssociatedUnit.CurrentlyUsingItemData == ItemData.DoublePillEffects)
                {
                    RoundManager.ActiveParticipant.AssociatedUnit.DoublePillEffects(this, RoundManager.ActiveParticipant.AssociatedUnit.CurrentlyUsingItem);
                }
            }
            else if(RoundManager.ActiveParticipant.AssociatedUnit.CurrentlyUsingItem == null)
            {
                ChoosePill();
            }


            MusicManager.Instance.StartDrone();
        }
    }

    /// <summary>
    /// Hover and hold both fall back to Point outside the local turn, during animation, while an
    /// enemy is being chosen, or during copy or swap selection.
    /// </summary>
    CursorController.ECursorTextureMode ICursorReceiver.GetCursorTextureModeOnHover()
    {
        if (RoundManager.IsLocalParticipantsTurn && !RoundManager.Instance.AnimationPlaying && !UnitManager.Instance.AnyoneIsChoosingEnemy())
        {
            if (RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingForCopyItem || RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingSwapItem)
            {
                return CursorController.ECursorTextureMode.Point;
            }
            return CursorController.ECursorTextureMode.Hover;
        }
        else
        {
            return CursorController.ECursorTextureMode.Point;
        }
    }

    CursorController.ECursorTextureMode ICursorReceiver.GetCursorTextureModeOnHold()
    {
        if (RoundManager.IsLocalParticipantsTurn && !RoundManager.Instance.AnimationPlaying && !UnitManager.Instance.AnyoneIsChoosingEnemy())
        {
            if (RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingForCopyItem || RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingSwapItem)
            {
                return CursorController.ECursorTextureMode.Point;
            }
            return CursorController.ECursorTextureMode.Grab;
        }
        else
        {
            return CursorController.ECursorTextureMode.Point;
        }
    }
}
