/*
 * Replicates health and tolerance changes for a unit across the network and plays their animations
 * on every peer. The public entry points send Everyone RPCs, and each peer then runs a coroutine
 * that drives sounds, cameras and post-processing, while only the owner writes the networked
 * values. When a routine ends, each peer reports to the host. Once the host's count reaches the
 * number of connected clients, it releases everyone, and a 20 second unscaled timeout also ends
 * the wait. Tolerance reaching zero costs one health and a health loss refills tolerance; target
 * selection and tolerance icon upkeep share the same unit state.
 */
using Framework;
using SoundManager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UtilityModule;

public partial class Unit : NetworkBehaviour
{
    [Rpc(SendTo.Everyone)]
    void TellServerIveCompletedHealthAnimationRPC(RpcParams rpcParams = default)
    {
        // Returns once networking has stopped, so a late RPC after disconnect touches no state or
        // singletons.
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;
        ulong clientId = rpcParams.Receive.SenderClientId;
        Debug.Log($"[UNIT] - For Unit: {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}, Round {RoundManager.Instance.CurrentRound} , Client id: {clientId} Told server i've completed the health Animation'");
        if (IsHost)
        {
            _clientsCompletedHealthAnimation.Add(clientId);

            // The host counts itself as a connected client, so with a host and two clients the
            // third report triggers the release.
            if (_clientsCompletedHealthAnimation.Count == NetworkManager.Singleton.ConnectedClientsList.Count)
            {
                Debug.Log($"[UNIT] - For Unit: {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}, Round {RoundManager.Instance.CurrentRound}  We are no longer waiting for all players to finalise health animation As the Host I have Told everyone they can exit their health animation.");
                // Cleared before broadcasting so the next health animation starts counting from
                // zero.
                _clientsCompletedHealthAnimation.Clear();
                TellEveryoneToFinaliseTheHealthAnimationRPC();
            }
            else
            {
                Debug.Log($"[UNIT] - For Unit: {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}, Round {RoundManager.Instance.CurrentRound} , Waiting for {NetworkManager.Singleton.ConnectedClientsList.Count - _clientsCompletedHealthAnimation.Count} players to complete health animation");
            }
        }
    }

    [Rpc(SendTo.Everyone)]
    void TellEveryoneToFinaliseTheHealthAnimationRPC()
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;
        // Sets the flag that WaitForAllClientsToBeCompletedHealthAnimation polls each frame.
        _allClientsHaveCompletedTheHealthAnimation = true;

        Debug.Log($"[UNIT] - For Unit: {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}, Round {RoundManager.Instance.CurrentRound}  - I have been Have been told to by the host to proceed to exit the health animation.");
    }

    /// <summary>
    /// Yields once per frame until the release flag is set, either by the host's RPC or by the
    /// timeout. Unscaled time keeps the 20 second limit running even if the time scale is zero.
    /// </summary>
    IEnumerator WaitForAllClientsToBeCompletedHealthAnimation()
    {
        Debug.Log($"[UNIT] - For Unit: {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}, Round {RoundManager.Instance.CurrentRound}  - Waiting for all clients to completed Health animation.");

        float timeAtStart = Time.unscaledTime;
        while (!_allClientsHaveCompletedTheHealthAnimation)
        {
            if (Time.unscaledTime - timeAtStart > 20f)
            {
                Debug.LogWarning($"[UNIT] - For Unit: {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}, Round {RoundManager.Instance.CurrentRound}  WaitForAllClientsToBeCompletedHealthAnimation timed out after 20 seconds.");
                _allClientsHaveCompletedTheHealthAnimation = true;
            }

            yield return null;
        }

        Debug.Log($"[UNIT] - For Unit: {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}, Round {RoundManager.Instance.CurrentRound} - All clients have completed Health animation.");
        // Reset so the next health animation blocks again instead of passing straight through.
        _allClientsHaveCompletedTheHealthAnimation = false;

        // Early clients which have already left may have told the Host that it has completed, this would block subsequent
        // health animations until the Host has left. So we need to clear the static list every time all clients have
        // left the Animation.
        if (IsHost)
        {
            _clientsCompletedHealthAnimation.Clear();
        }
    }

    [Rpc(SendTo.Everyone)]
    void TellServerIveCompletedToleranceAnimationRPC(RpcParams rpcParams = default)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;
        ulong clientId = rpcParams.Receive.SenderClientId;
        Debug.Log($"[UNIT] - For Unit: {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}, Round {RoundManager.Instance.CurrentRound} , Client id: {clientId} Told server i've completed the tolerance Animation'");
        if (IsHost)
        {
            _clientsCompletedToleranceAnimation.Add(clientId);

            if (_clientsCompletedToleranceAnimation.Count == NetworkManager.Singleton.ConnectedClientsList.Count)
            {
                Debug.Log($"[UNIT] - For Unit: {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}, Round {RoundManager.Instance.CurrentRound}  We are no longer waiting for all players to finalise tolerance animation As the Host I have Told everyone they can exit their tolerance animation.");
                _clientsCompletedToleranceAnimation.Clear();
                TellEveryoneToFinaliseTheToleranceAnimationRPC();
            }
            else
            {
                Debug.Log($"[UNIT] - For Unit: {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}, Round {RoundManager.Instance.CurrentRound} , Waiting for {NetworkManager.Singleton.ConnectedClientsList.Count - _clientsCompletedToleranceAnimation.Count} players to complete tolerance animation");
            }
        }
    }

    [Rpc(SendTo.Everyone)]
    void TellEveryoneToFinaliseTheToleranceAnimationRPC()
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;
        _allClientsHaveCompletedTheToleranceAnimation = true;

        Debug.Log($"[UNIT] - For Unit: {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}, Round {RoundManager.Instance.CurrentRound}  - I have been Have been told to by the host to proceed to exit the tolerance animation.");
    }

    /// <summary>
    /// Tolerance counterpart of the health wait: per-frame polling, a 20 second unscaled timeout,
    /// then the flag is reset and the host clears its collection.
    /// </summary>
    IEnumerator WaitForAllClientsToBeCompletedToleranceAnimation()
    {
        Debug.Log($"[UNIT] - For Unit: {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}, Round {RoundManager.Instance.CurrentRound}  - Waiting for all clients to completed Tolerance animation.");

        float timeAtStart = Time.unscaledTime;
        while (!_allClientsHaveCompletedTheToleranceAnimation)
        {
            if (Time.unscaledTime - timeAtStart > 20f)
            {
                Debug.LogWarning($"[UNIT] - For Unit: {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}, Round {RoundManager.Instance.CurrentRound}  WaitForAllClientsToBeCompletedToleranceAnimation timed out after 20 seconds.");
                _allClientsHaveCompletedTheToleranceAnimation = true;
            }

            yield return null;
        }

        Debug.Log($"[UNIT] - For Unit: {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"}, Round {RoundManager.Instance.CurrentRound} - All clients have completed Tolerance animation.");
        _allClientsHaveCompletedTheToleranceAnimation = false;

        // Early clients which have already left may have told the Host that it has completed, this would block subsequent
        // tolerance animations until the Host has left. So we need to clear the static list every time all clients have
        // left the Animation.
        if (IsHost)
        {
            _clientsCompletedToleranceAnimation.Clear();
        }
    }

    /// <summary>
    /// Only a human participant does anything here. With two or more enemies it enters an
    /// interactive choice that waits until SetTargetUnit clears IsChoosingEnemy. With fewer enemies
    /// it picks the first or default immediately, and for an AI the coroutine ends at once.
    /// </summary>
    public IEnumerator SelectUnitTarget(Item forItem)
    {
        List<Unit> enemyUnits = UnitManager.Instance.GetUnitsExcluding(this, true);
        if (!AssociatedRoundParticipant.IsAI)
        {
            if (enemyUnits.Count > 1)
            {
                CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.ChooseEnemyView, null, false);
                IK.SetHandIKUpdateMode(UnitIK.EIKUpdateMode.LerpFollowCursor);
                SetPointing(true);

                // This flag keeps the loop below spinning, and SetTargetUnit clears it once a
                // target is chosen.
                IsChoosingEnemy = true;

                // Selection boxes appear only on other units that are alive, so dead units cannot
                // be picked.
                foreach (Unit unit in UnitManager.Instance.AllUnits)
                {
                    if (unit != this && unit.IsAlive)
                    {
                        unit.UnitSelectionBox.SetActive(true);
                    }
                }

                if (MultiplayerTableController.HasInstance)
                {
                    MultiplayerTableController.Instance.DisableAllLights();
                }

                while (IsChoosingEnemy)
                {
                    // Wait until the player has selected a target
                    yield return null;
                }

                // Pointing ends first, then a one second pause runs before the boxes are hidden
                // and the chooser's spotlight comes on.
                IK.SetHandIKUpdateMode(UnitIK.EIKUpdateMode.DecayToZero);
                SetPointing(false);
                yield return new WaitForSeconds(1f);

                foreach (Unit unit in UnitManager.Instance.AllUnits)
                {
                    if (unit != this && unit.IsAlive)
                    {
                        unit.UnitSelectionBox.SetActive(false);
                        // Every other living unit's spotlight is switched off so that only the
                        // chooser is lit after the choice.
                        unit.SetSpotLightActive(false);
                    }
                }

                SetSpotLightActive(true);

                if (MultiplayerTableController.HasInstance)
                {
                    MultiplayerTableController.Instance.SetUnitHighlighted(this);
                }

                yield return new WaitForSeconds(0.2f);
            }
            else
            {
                // With exactly one enemy it is chosen without any UI. The camera and pointing
                // state are never changed on this path.
                SetTargetUnit(enemyUnits.FirstOrDefault());
                yield break;
            }
        }
    }

    /// <summary>
    /// The Unit converts implicitly to a NetworkBehaviourReference for the RPC. Clearing
    /// IsChoosingEnemy afterwards ends the wait loop in SelectUnitTarget on this peer.
    /// </summary>
    public void SetTargetUnit(Unit targetUnit)
    {
        SetTargetUnitRPC(targetUnit);
        IsChoosingEnemy = false;
    }

    [Rpc(SendTo.Everyone)]
    private void SetTargetUnitRPC(NetworkBehaviourReference unitReference)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;
        // If the reference does not resolve on this peer, the current target is left unchanged.
        if (unitReference.TryGet(out Unit unit))
        {
            CurrentUnitTarget = unit;
            Debug.Log($"[UNIT] - " + (AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI") + " - chose new target Unit: " + (unit.AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"));
        }
    }

    public void InfluenceTolerance(int toleranceInfluence, bool affectedByVaccine = true)
    {
        // Every peer receives the RPC and runs its own InfluenceToleranceRoutine, so sounds and
        // the barrier happen everywhere.
        InfluenceToleranceRPC(toleranceInfluence, affectedByVaccine);
    }

    [Rpc(SendTo.Everyone)]
    void InfluenceToleranceRPC(int toleranceInfluence, bool affectedByVaccine = true)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;
        Debug.Log($"[UNIT] - {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"} - Tolerance changed by: {toleranceInfluence}");

        // The new routine is stored in _toleranceUpdateRoutine through RoutineUtils.Assign before
        // it is started.
        RoutineUtils.Assign(this, ref _toleranceUpdateRoutine, InfluenceToleranceRoutine(toleranceInfluence, affectedByVaccine));
        StartCoroutine(_toleranceUpdateRoutine);
    }

    /// <summary>
    /// Applies the vaccine effects and clamps the result, and only the owner commits it. If
    /// tolerance hits zero it converts this into a health loss and waits for that to finish, then
    /// joins the tolerance barrier. ToleranceIsUpdating stays true for the whole sequence.
    /// </summary>
    IEnumerator InfluenceToleranceRoutine(int toleranceInfluence, bool affectedByVaccine = true)
    {
        ToleranceIsUpdating = true;

        int multiplier = 1;

        if (affectedByVaccine)
        {
            // The purple vaccine flips the sign and is used up; for example, -2 becomes +2. The
            // heal vaccine is also used up here but leaves the value unchanged. Neither is touched
            // when affectedByVaccine is false.
            if (_hasVaccine)
            {
                if (AssociatedRoundParticipant.IsLocalParticipant)
                    PostProcessingManager.Instance.DecreasePurpleVeins();
                multiplier = -1;
                _hasVaccine = false;
            }

            if (_hasHealVaccine)
            {
                if (AssociatedRoundParticipant.IsLocalParticipant)
                    PostProcessingManager.Instance.DecreaseGreenVeins();
                // This shouldn't have an effect since it's green, but we do this anyway so the purple veins don't come back.
                _hasHealVaccine = false;
            }
        }

        toleranceInfluence *= multiplier;
        // Clamped to 0..max. For example, with current 1, max 3 and influence -2, the result is 0
        // rather than -1.
        int newTolerance = Mathf.Clamp(_currentTolerance.Value + toleranceInfluence, 0, _maxTolerance.Value);

        // Only the owner may write the NetworkVariable. The run stat counts a loss only when the
        // owner is also the local participant.
        if (IsOwner)
        {
            if(toleranceInfluence < 0 && AssociatedRoundParticipant.IsLocalParticipant)
                PlayerRunStats.ToleranceLost += -toleranceInfluence;
            _currentTolerance.Value = newTolerance;
        }

        // An influence of zero, as sent by IncreaseMaxTolerance, takes the negative sound branch.
        if(toleranceInfluence > 0)
        {
            _tolerancePositiveSound.Play();
        } else
        {
            _toleranceNegativeSound.Play();
        }

        yield return new WaitForSeconds(0.5f);

        // Only the owner triggers the health loss, which is broadcast as an RPC. The owner then
        // waits while HealthIsUpdating is true before joining the tolerance barrier.
        if (IsOwner && newTolerance <= 0)
        {
            UpdateHealth(-1, true);
            while (HealthIsUpdating)
            {
                yield return null;
            }
        }

        TellServerIveCompletedToleranceAnimationRPC();

        yield return WaitForAllClientsToBeCompletedToleranceAnimation();

        ToleranceIsUpdating = false;
    }

    /// <summary>
    /// The icon at index i is filled when i &lt; newValue and empty otherwise. Icons past max are
    /// set with both flags true. For example, with max 3, value 2 and five icons, the states are
    /// filled, filled, empty, then two past-max icons. The tray row is indexed in step, so it needs
    /// at least as many icons as the main row.
    /// </summary>
    void OnToleranceValueChanged(int oldValue, int newValue)
    {
        for (int i = 0; i < _toleranceIcons.Count; i++)
        {
            if (i > _maxTolerance.Value - 1)
            {
                _toleranceIcons[i].SetState(true, true);
                _trayToleranceIcons[i].SetState(true, true);

                continue;
            }

            if (i < newValue)
            {
                _toleranceIcons[i].SetState(true, false);
                _trayToleranceIcons[i].SetState(true, false);
            }
            else
            {
                _toleranceIcons[i].SetState(false, false);
                _trayToleranceIcons[i].SetState(false, false);
            }
        }
    }

    /// <summary>
    /// The max changes first. A zero influence with vaccines ignored then runs the tolerance
    /// routine, and therefore the barrier, on every peer without using up a vaccine.
    /// </summary>
    public void IncreaseMaxTolerance(int byAmount)
    {
        _maxTolerance.Value += byAmount;
        InfluenceTolerance(0, false);
    }

    void OnMaxToleranceValueChanged(int oldValue, int newValue)
    {
        // Icons are rebuilt only when the new max exceeds the current icon count. Lowering the max
        // keeps the extra icons and marks them as past max in the loop below.
        if (newValue > _toleranceIcons.Count)
        {
            // The list is copied before Clear so the destroy loop still has references to the old
            // icons.
            var oldToleranceIcons = _toleranceIcons.ToList();
            _toleranceIcons.Clear();
            foreach (var toleranceIcon in oldToleranceIcons)
            {
                Destroy(toleranceIcon.gameObject);
            }

            var oldTrayToleranceIcons = _trayToleranceIcons.ToList();
            _trayToleranceIcons.Clear();
            foreach (var trayToleranceIcon in oldTrayToleranceIcons)
            {
                Destroy(trayToleranceIcon.gameObject);
            }

            // Both rows are rebuilt from the same prefab with newValue icons each, which keeps
            // them equal in length for the shared index loop.
            for (int i = 0; i < newValue; i++)
            {
                var toleranceIcon = Instantiate(_toleranceIconPrefab, _toleranceIconsParent);
                _toleranceIcons.Add(toleranceIcon);
            }
            for (int i = 0; i < newValue; i++)
            {
                var trayToleranceIcon = Instantiate(_toleranceIconPrefab, _trayToleranceIconsParent);
                _trayToleranceIcons.Add(trayToleranceIcon);
            }
        }

        for (int i = 0; i < _toleranceIcons.Count; i++)
        {
            if (i > _maxTolerance.Value - 1)
            {
                _toleranceIcons[i].SetState(true, true);
                _trayToleranceIcons[i].SetState(true, true);

                continue;
            }

            // Reads the replicated current tolerance, because this callback has no tolerance value
            // of its own.
            if (i < _currentTolerance.Value)
            {
                _toleranceIcons[i].SetState(true, false);
                _trayToleranceIcons[i].SetState(true, false);
            }
            else
            {
                _toleranceIcons[i].SetState(false, false);
                _trayToleranceIcons[i].SetState(false, false);
            }
        }
    }

    /// <summary>
    /// Adds to the main row only, not to the tray row.
    /// </summary>
    public void AssignToleranceIcon(ToleranceIcon toleranceIcon)
    {
        _toleranceIcons.Add(toleranceIcon);
    }

    public void UpdateHealth(int healthAmountChange, bool shouldFallDown = true, bool switchToHealthCamera = true, bool expectingHealthFromQuest = false)
    {
        // Same pattern as InfluenceTolerance: each peer receives the RPC and runs
        // UpdateHealthRoutine locally.
        UpdateHealthRPC(healthAmountChange, shouldFallDown, switchToHealthCamera, expectingHealthFromQuest);
    }

    [Rpc(SendTo.Everyone)]
    void UpdateHealthRPC(int healthAmountChange, bool shouldFallDown, bool switchToHealthCamera = true, bool expectingHealthFromQuest = false)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;
        Debug.Log($"[UNIT] - {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"} - Health changed by: {healthAmountChange}");

        RoutineUtils.Assign(this, ref _healthUpdateRoutine, UpdateHealthRoutine(healthAmountChange, shouldFallDown, switchToHealthCamera, expectingHealthFromQuest));
        StartCoroutine(_healthUpdateRoutine);
    }

    /// <summary>
    /// Applies the vaccines, plays the loss presentation, which differs for the local unit and
    /// others, and optionally switches to a health camera. Only then does the owner commit the new
    /// health, so the replicated value changes after the visuals. It ends in the health barrier,
    /// and HealthIsUpdating is what InfluenceToleranceRoutine waits on.
    /// </summary>
    public IEnumerator UpdateHealthRoutine(int healthAmountChange, bool fallDown = true, bool switchToHealthCamera = true, bool expectingHealthFromQuest = false)
    {
        HealthIsUpdating = true;

        // The purple vaccine is simply used up here and leaves the health change as it is.
        if (_hasVaccine)
        {
            _hasVaccine = false;
            if (AssociatedRoundParticipant.IsLocalParticipant)
                PostProcessingManager.Instance.DecreasePurpleVeins();
        }

        if (_hasHealVaccine)
        {
            // The heal vaccine turns a loss into an equal gain, so -1 becomes +1; a gain stays a
            // gain.
            if(healthAmountChange < 0) 
                healthAmountChange *= -1;
            if (AssociatedRoundParticipant.IsLocalParticipant)
                PostProcessingManager.Instance.DecreaseGreenVeins();
            _hasHealVaccine = false;
        }

        int newHealth = Mathf.Clamp(_currentHealth.Value + healthAmountChange, 0, _maxHealth.Value);

        bool isFullyDead = newHealth <= 0;
        // If we are going to get healed by a quest, we don't consider the unit "dead" until they have negative HP.
        if (expectingHealthFromQuest)
        {
            // Because of the clamp, newHealth is at least 0. Under this condition a unit that
            // reaches zero is not marked dead.
            isFullyDead = newHealth < 0;
        }

        if (healthAmountChange < 0)
        {
            if (fallDown)
            {
                _deathStingSound.Play(transform.position);
            }

            if (AssociatedRoundParticipant.IsLocalParticipant)
            {
                // In multiplayer, the fall animation runs alongside the 7 second death volume and
                // is not awaited. Single player uses a 2 second volume and no fall.
                if (RoundManager.IsMultiplayer)
                {
                    if (fallDown)
                        StartCoroutine(PlayReviverAnimationForSelf());
                    yield return PostProcessingManager.Instance.DeathVolume(isFullyDead, fallDown, 7f);
                } else
                {
                    yield return PostProcessingManager.Instance.DeathVolume(isFullyDead, fallDown, 2f);
                }

                if (isFullyDead)
                {
                    SetIsDead(true);
                }
                else
                {
                    PostProcessingManager.Instance.IncreaseVeins();
                }

                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                // For a remote unit, death waits 1.25 seconds, while a non-fatal loss with
                // fallDown waits for the whole fall animation.
                if (isFullyDead)
                {
                    SetIsDead(true);
                    yield return new WaitForSeconds(1.25f);
                }
                else if (fallDown)
                {
                    yield return PlayReviverAnimationForSelf();
                }
            }
        }

        // A dead unit gets no health camera. A local unit uses the player view, and any other unit
        // is passed to the enemy view as its subject.
        if (switchToHealthCamera && !isFullyDead)
        {
            if (AssociatedRoundParticipant.IsLocalParticipant)
            {
                CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.PlayerHealthView, null, false);
            }
            else
            {
                CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.EnemyHealthView, this, false);
            }

            yield return new WaitForSeconds(1f);
        }

        // Committed only now, after the loss animations and camera change.
        if (IsOwner)
        {
            _currentHealth.Value = newHealth;
        }

        if (healthAmountChange < 0)
        {
            _loseHeartSound.Play();

            if (IsOwner)
            {
                // Any health loss refills the owner's tolerance to its maximum.
                _currentTolerance.Value = _maxTolerance.Value;
            }
        }
        else
        {
            // A zero change also plays the gain sound.
            _gainHeartSound.Play();
        }

        // Remove a level when a Unit has died
        if (isFullyDead && RoundManager.LocalParticipant != AssociatedRoundParticipant && RoundManager.LocalParticipant.IsAlive && UnitManager.Instance.AllUnits.Count(u => u != this && u.IsAlive) >= 2)
        {
            // Runs on every peer whose local participant is alive and is not the one that died. It
            // requires at least two living units other than the dead one, the local one included.
            // For example, if one of four players dies, each of the three survivors loses one max
            // level after a three second pause.
            yield return new WaitForSeconds(3f);
            yield return EditMaxHpAndToleranceOfLocalUnit(-1);
        }

        // Every peer reports and waits, so all peers leave the health animation together or when
        // the timeout expires.
        TellServerIveCompletedHealthAnimationRPC();

        yield return WaitForAllClientsToBeCompletedHealthAnimation();

        HealthIsUpdating = false;
    }

    /// <summary>
    /// Head IK is off for about 8.75 seconds in total (1 + 4.25 + 0.5 + 3). The Reviver is active
    /// in the middle, and the FallDown flag is set and then cleared before the head returns to
    /// following the cursor.
    /// </summary>
    IEnumerator PlayReviverAnimationForSelf()
    {
        IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.None);

        _characterAnimator.SetBool("FallDown", true);

        yield return new WaitForSeconds(1f);

        Reviver.Activate();

        yield return new WaitForSeconds(4.25f);

        Reviver.DeActivate();

        yield return new WaitForSeconds(0.5f);

        _characterAnimator.SetBool("FallDown", false);

        yield return new WaitForSeconds(3f);

        IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.LerpFollowCursor);
    }
}
