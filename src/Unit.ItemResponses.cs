/*
 * Drives what a unit goes through when an item is used by it or on it, across every networked
 * peer. Local entry methods turn the chosen item into its network reference through
 * InventoryItemReferences and send an RPC. RPCs sent to everyone start coroutines that switch
 * cameras, set animator bools and change the head IK mode on each peer. The longer routines follow
 * one pattern: raise RoundManager's animation-playing flag, clear HasAnimationFinished and poll
 * it, report readiness to the server, then yield on the wait for all clients. The local
 * participant sees camera-mounted animators, while other peers watch the character animator
 * through close-up cameras.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using Framework;
using Sirenix.Utilities;
using SoundManager;
using Random = UnityEngine.Random;

public partial class Unit : NetworkBehaviour
{
    #region Extract Tooth Pliers Response
    /// <summary>
    /// Sent to every peer so each one plays the tooth pull from its own point of view; the index
    /// picks the tooth in CharacterMorphs.Teeth.
    /// </summary>
    [Rpc(SendTo.Everyone)]
    private void SetupPliersAnimationOnTargetToothRPC(int toothIndex)
    {
        // Skips the body when networking is not running, so no coroutine is started on a peer that
        // has stopped listening.
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }

        StartCoroutine(PliersCloseUpRoutine(toothIndex));
    }
    
    private IEnumerator PliersCloseUpRoutine(int toothIndex)
    {
        Debug.Log($"[UNIT] - pulling out " +
                  $"{(AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI")}'s tooth");
        
        // The finished flag is cleared before the animation starts because the wait loop below
        // blocks until it is true again; a true left over from an earlier animation would end that
        // wait at once.
        SetAnimationFinish(false);
        // Head IK is turned off while the pull animation moves the head, and set back to following
        // the cursor at the end.
        IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.None);
        
        // Assign the correct tooth to the pliers.
        var pliersMessages = GetComponentInChildren<PliersAnimationMessages>();
        
        Tooth targetTooth = null;

        // Only an index inside the teeth array assigns a tooth: with 32 teeth, 0 to 31 is taken,
        // while -1 or 32 leaves targetTooth null and the pliers unassigned.
        if (toothIndex > -1 && toothIndex < CharacterMorphs.Teeth.Length)
        {
            targetTooth = CharacterMorphs.Teeth[toothIndex];
            pliersMessages.SetUpPliers(targetTooth);
        }

        // The local participant sees the pull through a camera-mounted animator, and every other
        // peer watches the character in a close-up.
        if (AssociatedRoundParticipant.IsLocalParticipant)
        {
            CameraManager.Instance.PlayerTeethPullAnimator.SetBool("Activated", true);
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.PillDispenserView);
        }
        else
        {
            // The pliers' TargetTooth decides the clip: when it is null the repeatable pliers
            // animation plays instead of the normal one.
            if (pliersMessages.TargetTooth != null)
            {
                CharacterAnimator.SetBool("Plier", true);
            }
            else
            {
                CharacterAnimator.SetBool("Plier_Repeatable", true);
            }

            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.TargetCloseUpView);
        }
        
        // Polled once per frame until the animation reports it has finished.
        while (!HasAnimationFinished)
        {
            yield return null;
        }

        if (AssociatedRoundParticipant.IsLocalParticipant)
        {
            CameraManager.Instance.PlayerTeethPullAnimator.SetBool("Activated", false);
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.PlayerHealthView);
        }
        else
        {
            // Both pliers bools are cleared, since either one may have been set above.
            CharacterAnimator.SetBool("Plier", false);
            CharacterAnimator.SetBool("Plier_Repeatable", false);
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.EnemyHealthView, this);
        }
        
        IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.LerpFollowCursor);
        // Reports this peer as done so the server can count it towards the next state.
        TellServerImReadyForNextStateRPC();
    }
    #endregion
    
    #region Reset Cams After Extract Tooth Response
    [Rpc(SendTo.Everyone)]
    private void ResetCamerasAfterPliersAnimationRPC()
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
        
        // The local participant goes back to the table view; other peers look at the unit whose
        // turn is active.
        if (AssociatedRoundParticipant.IsLocalParticipant)
        {
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.TableView);
        }
        else
        {
            CameraManager.Instance.ChangeCameraType(CameraManager
                .CameraType.EnemyView, RoundManager.ActiveParticipant.AssociatedUnit);
        }
    }
    #endregion
    
    #region Eye Spider Response
    /// <summary>
    /// Plays first part of eye spider animation.
    /// </summary>
    public IEnumerator UseEyeSpiderRoutine(Item eyeSpider)
    {
        // The round is marked as animating and the wait flag is raised before the RPC, so the wait
        // below covers every peer's part-one close-up.
        RoundManager.Instance.SetAnimationPlaying(true);
        _isWaitingForAllClientsToBeReadyForNextState = true;
        RunEyeSpiderCloseupARPC(CurrentUnitTarget);
        yield return WaitForAllClientsToBeReadyForNextState();

        // The acting unit loses one health only after every peer has finished the extraction, and
        // the loop waits for the health change to settle.
        UpdateHealth(-1);

        while (HealthIsUpdating)
        {
            yield return null;
        }

        IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.LerpFollowCursor);
        
        // If there is more than 1 player alive, we need to 'feed' the eye to the selected target.
        if (UnitManager.Instance.AllUnits.Count(u => u.IsAlive) >= 2)
        {
            yield return new WaitForSeconds(1f);
            _isWaitingForAllClientsToBeReadyForNextState = true;
            // Part two is sent on the target unit, so its feed close-up plays on the target while
            // this unit still holds the wait.
            CurrentUnitTarget.SetupEyeSpiderCloseUpBRPC();
            yield return WaitForAllClientsToBeReadyForNextState();
            yield return new WaitForSeconds(0.25f);
            // After the feed and a short pause the target's tolerance is influenced with 0, and
            // the loop waits for that change to settle.
            CurrentUnitTarget.InfluenceTolerance(0);

            while (CurrentUnitTarget.ToleranceIsUpdating)
            {
                yield return null;
            }

            yield return new WaitForSeconds(1f);
            ResetAfterEyeSpiderRPC();
            RoundManager.Instance.SetAnimationPlaying(false);

            // If the health loss left the acting unit at zero or below, it hands the turn on.
            if (_currentHealth.Value <= 0)
            {
                RoundManager.Instance.StartNextTurnAsClient();
            }
        }
    }

    /// <summary>
    /// Part 1 of the eye spider animation routine. The acting unit rips out its own eye.
    /// </summary>
    [Rpc(SendTo.Everyone)]
    private void RunEyeSpiderCloseupARPC(NetworkBehaviourReference unitReference)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
        
        // The reference is resolved to a Unit on each receiving peer before the close-up routine
        // starts.
        StartCoroutine(EyeSpiderCloseUpARoutine(unitReference.Get<Unit>()));
    }
    
    /// <summary>
    /// Part 1 of the eye spider animation routine. The acting unit rips out its own eye.
    /// </summary>
    private IEnumerator EyeSpiderCloseUpARoutine(Unit targetUnit)
    {
        Debug.Log($"[UNIT] - " +
                  $"{(AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI")} " +
                  $"- is extracting own eye");
        
        SetAnimationFinish(false);
        IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.None);
        
        // The local participant sees the extraction through a camera animator; other peers see the
        // character animator in a self close-up.
        if (AssociatedRoundParticipant.IsLocalParticipant)
        {
            CameraManager.Instance.EyeSpiderExtractAnimator.SetBool("Activated", true);
        }
        else
        {
            _characterAnimator.SetBool("EyeSpiderExtract", true);
        }

        if (AssociatedRoundParticipant.IsLocalParticipant)
        {
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.PillDispenserView);
        }
        else
        {
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.SelfCloseUpView);
        }

        while (!HasAnimationFinished)
        {
            yield return null;
        }
        
        if (AssociatedRoundParticipant.IsLocalParticipant)
        {
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.PlayerHealthView);
        }
        else
        {
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.EnemyHealthView, this);
        }

        if (AssociatedRoundParticipant.IsLocalParticipant)
        {
            CameraManager.Instance.EyeSpiderExtractAnimator.SetBool("Activated", false);
        }
        else
        {
            _characterAnimator.SetBool("EyeSpiderExtract", false);
        }
        
        // Hide the eye mesh after the unit has seen it.
        _characterMorphs.SetEyeIndexState(1, false);
        // Reports this peer as done, which the acting unit's wait in UseEyeSpiderRoutine depends
        // on.
        TellServerImReadyForNextStateRPC();
    }
    
    /// <summary>
    /// Part 2 of the eye spider animation routine. The target unit is fed the unit's ripped out eye.
    /// </summary>
    [Rpc(SendTo.Everyone)]
    private void SetupEyeSpiderCloseUpBRPC()
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
        
        StartCoroutine(EyeSpiderCloseUpBRoutine());
    }
    
    /// <summary>
    /// Part 2 of the eye spider animation routine. The target unit is fed the unit's ripped out eye.
    /// </summary>
    private IEnumerator EyeSpiderCloseUpBRoutine()
    {
        Debug.Log($"[UNIT] - " +
                  $"{(AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI")} " +
                  $"- is being fed eye");
        
        SetAnimationFinish(false);
        IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.None);
        
        // The unit being fed sees it from the pill dispenser view; other peers see a medium shot
        // of it.
        if (AssociatedRoundParticipant.IsLocalParticipant)
        {
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.PillDispenserView);
        }
        else
        {
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.TargetMediumView);
        }

        if (AssociatedRoundParticipant.IsLocalParticipant)
        {
            CameraManager.Instance.EyeSpiderFeedAnimator.SetBool("Activated", true);
        }
        else
        {
            CharacterAnimator.SetBool("EyeSpiderFeed", true);
        }
            
        while (!HasAnimationFinished)
        {
            yield return null;
        }

        if (AssociatedRoundParticipant.IsLocalParticipant)
        {
            CameraManager.Instance.EyeSpiderFeedAnimator.SetBool("Activated", false);
        }
        else
        {
            CharacterAnimator.SetBool("EyeSpiderFeed", false);
        }
        
        if (AssociatedRoundParticipant.IsLocalParticipant)
        {
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.PlayerHealthView);
        }
        else
        {
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.EnemyHealthView, this);
        }

        // Every peer runs this routine, so only the owner changes the networked tolerance values;
        // the current value is then clamped to the new range, e.g. max 3 and current 3 become max
        // 2 and current 2, while current 1 stays 1.
        if (IsOwner)
        {
            _maxTolerance.Value--;
            _currentTolerance.Value = Mathf.Clamp(_currentTolerance.Value, 0, _maxTolerance.Value);
        }

        IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.LerpFollowCursor);
        TellServerImReadyForNextStateRPC();
    }
    
    [Rpc(SendTo.Everyone)]
    private void ResetAfterEyeSpiderRPC()
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
        
        // The local participant returns to the table view; other peers look at the unit whose turn
        // is active.
        if (AssociatedRoundParticipant.IsLocalParticipant)
        {
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.TableView);
        }
        else
        {
            CameraManager.Instance.ChangeCameraType(CameraManager
                .CameraType.EnemyView, RoundManager.ActiveParticipant.AssociatedUnit);
        }
    }
    
    /// <summary>
    /// Called locally when using eye spider.
    /// </summary>
    public void SetHasChosenEyeSpider()
    {
        _hasChosenEyeSpider = true;
    }
    #endregion
    
    #region Vaccine Response
    /// <summary>
    /// Called locally when using vaccine. Increases the unit tolerance accumulation.
    /// </summary>
    public void StartVaccineUse(Item vaccineItem)
    {
        // The item's index picks its network reference, since the RPC carries a reference rather
        // than the Item itself.
        StartVaccineUseRPC(InventoryItemReferences[vaccineItem.ItemIndex]);
    }

    /// <summary>
    /// Called by the server on everyone to set the vaccine bool for immunity on tolerance influence.
    /// </summary>
    public void SetVaccine()
    {
        // The immunity flag is set on every peer, but only the owner raises the vaccine effect
        // tracker by 0.25.
        _hasVaccine = true;

        if (IsOwner)
        {
            _characterMorphs.VaccineEffectTracker.IncreaseByValue(0.25f);
        }
    }
    #endregion
    
    #region Heal Vaccine Response
    /// <summary>
    /// Called locally when using heal vaccine. Decreases the unit tolerance accumulation.
    /// </summary>
    public void StartHealVaccineUse(Item healVaccineItem)
    {
        StartHealVaccineUseRPC(InventoryItemReferences[healVaccineItem.ItemIndex]);
    }

    /// <summary>
    /// Called by the server on everyone to set the heal vaccine bool for immunity on tolerance influence.
    /// When the player has this bool set, tolerance is healed when receiving a deadly pill, rather than damaged.
    /// </summary>
    public void SetHealVaccine()
    {
        // Same pattern as SetVaccine: the flag on every peer, the shared vaccine effect tracker
        // raised by 0.25 only on the owner.
        _hasHealVaccine = true;

        if (IsOwner)
        {
            _characterMorphs.VaccineEffectTracker.IncreaseByValue(0.25f);
        }
    }
    #endregion
    
    #region Skip Response
    /// <summary>
    /// Called locally when using skip. Receives a turn.
    /// </summary>
    public void StartUsingSkip(Item skipItem)
    {
        // Forwards the skip item's network reference to its RPC.
        StartUsingSkipRPC(InventoryItemReferences[skipItem.ItemIndex]);
    }
    #endregion
    
    #region Hammer Response

    /// <summary>
    /// Called locally when using a hammer. Destroys the highlighted pill by running animations locally, triggers
    /// a pill destroy RPC call when the animations finish.
    /// </summary>
    public void DestroyPillWithHammer(Pill pillToHit, Item hammerItem)
    {
        // Forwards the pill and the hammer's network reference to the RPC.
        DestroyPillWithHammerRPC(pillToHit, InventoryItemReferences[hammerItem.ItemIndex]);
    }
    
    private IEnumerator DestroyPillWithHammerRoutine(Pill pillToHit, Item hammerItem)
    {
        Debug.Log($"[UNIT] - {(AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI")}" +
                  $" - Uses Hammer on {pillToHit.name}");

        // HammerIsAnimating stays true until the very end, after the host has destroyed the pill.
        HammerIsAnimating = true;
        // The pill is taken off the known killer and safe lists before it is smashed.
        pillToHit.RemovePillFromKnownKillerOrSafePills();
        RoundManager.Instance.SetAnimationPlaying(true);
        IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.DecayToZero);
        CameraManager.Instance.SetUseItemCameraTarget(hammerItem.transform, hammerItem.AssignedUnit);
        // The current camera is cached before the switch to the item view so it can be restored
        // once the hammer feedback ends.
        CameraManager.CameraType cachedPreviousCameraType = CameraManager.Instance.CurrentCameraType;
        CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.ItemUseCameraView);
        // The hammer is moved onto the pill and given it, so the feedback plays at the pill's
        // spot.
        hammerItem.transform.position = pillToHit.transform.position;
        hammerItem.AssignPill(pillToHit);
        hammerItem.UseFeedback.PlayFeedbacks();

        // Stops waiting early if the hammer object is destroyed while its feedback plays.
        while (hammerItem != null && hammerItem.UseFeedback.IsPlaying)
        {
            yield return null;
        }
        
        // SafeIsUnityNull also treats a destroyed Unity object as null, so the mesh is hidden only
        // while the pill still exists.
        if (pillToHit.SafeIsUnityNull() == false)
        {
            pillToHit.HidePillMeshLocally();
        }
        
        RoundManager.Instance.SetAnimationPlaying(false);
        CameraManager.Instance.ChangeCameraType(cachedPreviousCameraType);
        // The flag is raised before the ready RPC so the wait after it blocks until every peer has
        // finished the hammer animation.
        _isWaitingForAllClientsToBeReadyForNextState = true;
        TellServerImReadyForNextStateRPC();
        yield return WaitForAllClientsToBeReadyForNextState();

        // Only the host destroys the pill, and only once all peers are ready, so no peer loses the
        // pill mid-animation.
        if (IsHost)
        {
            PillManager.Instance.DestroyPill(pillToHit);
        }

        IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.LerpFollowCursor);
        HammerIsAnimating = false;
    }
    #endregion
    
    #region Drug Test Response

    /// <summary>
    /// Called locally when the drug test is used. Identifies the pill by running local animation,
    /// triggers an identified pill RPC to know the pill
    /// </summary>
    public void IdentifyPill(Pill pillToIdentify, Item identifyItem)
    {
        IdentifyPillRPC(pillToIdentify, InventoryItemReferences[identifyItem.ItemIndex]);
    }
    
    public IEnumerator IdentifyPillRoutine(Pill pillToIdentify, Item identifyItem)
    {
        Debug.Log($"[UNIT] - {(AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI")}" +
                  $" - Uses Drug test on {pillToIdentify.name}");
        // DecayToZero fades out the head IK while the drug test plays.
        IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.DecayToZero);
        DrugTestIsAnimating = true;

        // With a null item there is no animation or identification; only the flags below are
        // reset.
        if (identifyItem != null)
        {
            RoundManager.Instance.SetAnimationPlaying(true);

            // Remove pill from play - only owner controlled pills!
            if (pillToIdentify.IsOwner)
            {
                pillToIdentify.RB.isKinematic = true;
            }

            // The position is cached before the owner moves the pill to the item's spawn point, so
            // it can be put back afterwards.
            Vector3 originalPosition = pillToIdentify.transform.position;
            identifyItem.AssignPill(pillToIdentify);

            if (pillToIdentify.IsOwner)
            {
                pillToIdentify.transform.position = identifyItem.ItemOrPillSpawnPosition.position;
            }

            // The mesh is hidden on every peer, including those that do not own the pill and so
            // never moved it.
            pillToIdentify.HidePillMeshLocally();
            CameraManager.Instance.SetUseItemCameraTarget(identifyItem.transform, identifyItem.AssignedUnit);
            identifyItem.UseFeedback.PlayFeedbacks();

            while (identifyItem.UseFeedback.IsPlaying)
            {
                yield return null;
            }

            // A killer pill goes on the known killer list and every other current pill with the
            // same pill data goes on the safe list; a safe pill only marks itself.
            if (pillToIdentify.IsKillerPill)
            {
                AddKnownKillerPill(pillToIdentify);
                // ToList takes a copy of the current pills before iterating.
                foreach (Pill pill in PillManager.Instance.CurrentPills.ToList())
                {
                    if (pill.AssignedPillData == pillToIdentify.AssignedPillData && pill != pillToIdentify)
                        AddKnownSafePill(pill);
                }
            }
            else
            {
                AddKnownSafePill(pillToIdentify);
            }

            // The popup text is set only while it is the local participant's turn.
            if (RoundManager.IsLocalParticipantsTurn)
            {
                if (pillToIdentify.IsKillerPill)
                {
                    pillToIdentify.GetComponent<UIPopUp>().AssignStrings($"{LocalisationManager.LocaliseKey("Pill_ThisPillIs")}:", 
                        $"{LocalisationManager.LocaliseKey("Pill_Death")}");
                }
                else
                {
                    pillToIdentify.GetComponent<UIPopUp>().AssignStrings($"{LocalisationManager.LocaliseKey("Pill_ThisPillIs")}:", 
                        $"{LocalisationManager.LocaliseKey("Pill_Safe")}");
                }
            }
            

            if (pillToIdentify.IsOwner)
            {
                // The owner puts the pill back 0.5 above where it stood, e.g. y 1.0 becomes 1.5;
                // physics resumes one second later.
                pillToIdentify.transform.position = originalPosition.WithY(originalPosition.y + 0.5f);
            }
            
            yield return new WaitForSeconds(1f);
            
            // Resume physics for pill
            if (pillToIdentify.IsOwner)
            {
                pillToIdentify.RB.isKinematic = false;
            }
        }

        // Reached on both paths, so the flag and head IK are restored even when no item was given.
        DrugTestIsAnimating = false;
        IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.LerpFollowCursor);
    }
    #endregion

    #region Force Feed Response
    /// <summary>
    /// Called locally when using force feed. Destroys the highlighted pill by running animations locally, triggers
    /// a pill destroy RPC call when the animations finish.
    /// </summary>
    public void ForceFeedPill(Pill pillToForceFeed, Item item, Unit toUnit)
    {
        // Forwards the pill, the item's network reference and the target unit to the RPC.
        ForceFeedPillRPC(pillToForceFeed, InventoryItemReferences[item.ItemIndex], toUnit);
    }

    /// <summary>
    /// Performed by the RPC, force feeds a pill to the target unit.
    /// </summary>
    /// <param name="pillToFeed">The selected pill</param>
    /// <param name="item">The item</param>
    /// <param name="targetUnit">The force feed target</param>
    public IEnumerator ForceFeedPillRoutine(Pill pillToFeed, Item item, Unit targetUnit)
    {
        Debug.Log($"[UNIT] - {(AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI")}" +
                  $" - Starts to force feed {pillToFeed.name} to {targetUnit.AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}");

        IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.None);
        ForceFeedIsAnimating = true;
        // The pill is taken off the known killer and safe lists before it is fed.
        pillToFeed.RemovePillFromKnownKillerOrSafePills();
        RoundManager.Instance.SetAnimationPlaying(true);

        if (pillToFeed.PickupPillSound != null)
        {
            pillToFeed.PickupPillSound.Play(pillToFeed.transform.position);
        }

        // The unit being fed sees it from the pill dispenser view; any other peer sees a close-up
        // of the target.
        if (targetUnit != RoundManager.LocalParticipant.AssociatedUnit)
        {
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.TargetCloseUpView);
        }
        else
        {
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.PillDispenserView);
        }

        item.OnFinishedUsingItem();
        // The target's finished flag is cleared here and polled below after a 0.125 second delay.
        targetUnit.SetAnimationFinish(false);
        // Passes the pill's renderer along, which the local participant's mouth clamp uses.
        targetUnit.SetForceFeeding(true, pillToFeed.MeshRenderer);
        // Remove pill from play - only owner controlled pills!
        if (pillToFeed.IsOwner)
        {
            pillToFeed.RB.isKinematic = true;
        }
        
        // The pill's mesh, not its body, is parented to the target's pill position with zeroed
        // local position and rotation, so it sits exactly there during the feed.
        pillToFeed.MeshRenderer.transform.parent = targetUnit.PillPosition;
        pillToFeed.MeshRenderer.transform.localPosition = Vector3.zero;
        pillToFeed.MeshRenderer.transform.localRotation = Quaternion.identity;
        
        yield return new WaitForSeconds(0.125f);
        
        while (!targetUnit.HasAnimationFinished)
        {
            yield return null;
        }
        
        // After the animation the mesh is hidden, and half a second later the force feed pose is
        // cleared.
        pillToFeed.HidePillMeshLocally();
        yield return new WaitForSeconds(0.5f);
        targetUnit.SetForceFeeding(false);
        CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.EnemyView, targetUnit);
        
        // Only the owner of the target unit performs the pill effects.
        if (targetUnit.IsOwner)
        {
            yield return pillToFeed.PerformPillEffectsLocally(targetUnit);
        }
        
        // The flag is raised before the ready RPC so the wait blocks until every peer has reached
        // this point.
        _isWaitingForAllClientsToBeReadyForNextState = true;
        TellServerImReadyForNextStateRPC();
        yield return WaitForAllClientsToBeReadyForNextState();

        // Waits until this unit's health, tolerance and pill quest updates have all settled.
        while (HealthIsUpdating || ToleranceIsUpdating || PillQuestIsUpdating)
        {
            yield return null;
        }

        // Callback to table view
        if (IsOwner)
        {
            // The owner of the feeding unit returns to the table; other peers go to the enemy
            // view.
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.TableView);
        }
        else
        {
            CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.EnemyView);
        }
        
        yield return new WaitForSeconds(1f);

        // Only the host destroys the pill, one second after the cameras have switched back.
        if (IsHost)
        {
            PillManager.Instance.DestroyPill(pillToFeed);
        }

        RoundManager.Instance.SetAnimationPlaying(false);
        ForceFeedIsAnimating = false;
        
        IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.LerpFollowCursor);
    }
    
    public void SetForceFeeding(bool forceFeeding, MeshRenderer pillRenderer = null)
    {
        // Fetched on every call, though only the local participant's path uses it.
        var mouthAnimator = CameraManager.Instance.PlayerMouthClampAnimator.GetComponent<ItemAnimator>();
        
        // The local participant drives the camera mouth clamp and its pill; other peers drive the
        // character's ForceFeed bool. pillRenderer is read only when starting.
        if (forceFeeding)
        {
            // Non-local players play the character animator for force feed.
            if (!AssociatedRoundParticipant.IsLocalParticipant)
            {
                CharacterAnimator.SetBool("ForceFeed", true); 
            }
            else
            {
                CameraManager.Instance.PlayerMouthClampAnimator.SetBool("Activated", true); 
                mouthAnimator.AssignMouthClampPill(pillRenderer);
            }
        }
        else
        {
            // Non-local players play the character animator for force feed.
            if (!AssociatedRoundParticipant.IsLocalParticipant)
            {
                CharacterAnimator.SetBool("ForceFeed", false); 
            }
            else
            {
                CameraManager.Instance.PlayerMouthClampAnimator.SetBool("Activated", false);
                mouthAnimator.DestroyMouthClampPill();
            }
        }
    }
    #endregion
    
    #region Shock Therapy Response
    /// <summary>
    /// Called only when using the item locally. Starts a routine which handles item animations, passes the item use action to
    /// RPCs with a passed network reference to the unit to target.
    /// </summary>
    public IEnumerator UseShockTherapy()
    {
        // The round is marked as animating and the wait flag is raised before the close-up RPC, so
        // the wait below covers every peer's close-up.
        RoundManager.Instance.SetAnimationPlaying(true);
        _isWaitingForAllClientsToBeReadyForNextState = true;
        RunShockTherapyCloseupRoutineRPC();
        yield return WaitForAllClientsToBeReadyForNextState();
        yield return new WaitForSeconds(0.25f);
        // After the close-up, tolerance is influenced with the unit's own maximum tolerance, and
        // the loop waits for that change to settle.
        InfluenceTolerance(_maxTolerance.Value);

        while (ToleranceIsUpdating)
        {
            yield return null;
        }

        yield return new WaitForSeconds(1f);
        // Cameras are reset on every peer before head IK follows the cursor again and the
        // animation flag is cleared.
        ResetAfterShockTherapyRPC();
        IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.LerpFollowCursor);
        RoundManager.Instance.SetAnimationPlaying(false);
    }

    /// <summary>
    /// Part 1 of the shock therapy animation routine.
    /// </summary>
    [Rpc(SendTo.Everyone)]
    private void RunShockTherapyCloseupRoutineRPC()
    {
        // Skips the body when networking is not running, so no close-up is started on a peer that
        // has stopped listening.
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
        
        StartCoroutine(ShockTherapyCloseUpRoutine());
    }
    #endregion
}
