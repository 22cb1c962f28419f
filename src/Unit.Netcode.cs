/*
 * Keeps a unit's networked state and its visuals in step on every peer. Setters write networked
 * values, most of them only when this peer owns the unit, and the change callbacks turn those
 * values into animator parameters, health icon rows, tray animation and monitor materials. RPCs
 * carry pill quest setup and progress to every peer, and coroutines sequence camera switches
 * around health changes and quest completion. The camera-mode callback raises one of this unit's
 * child Cinemachine cameras above the rest. Item offers are built on the owner by filtering the
 * item manager's list, then written into tray slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Framework;
using SoundManager;
using Unity.Cinemachine;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public partial class Unit : NetworkBehaviour
{

	/// <summary>
	/// Sorts every icon index into one of three states, in both the monitor and tray rows. Example
	/// with max health 3, new health 2 and five icons: indices 0 and 1 get (true, false), index 2
	/// gets (false, false), and indices 3 and 4 get (true, true). The tray row is indexed by the
	/// monitor row's count, so a shorter tray list would throw.
	/// </summary>
	private void OnHealthValueChanged(int oldValue, int newValue)
	{
		for (int i = 0; i < _healthIcons.Count; i++)
		{
			// This reads the current networked max health, not the callback's arguments, so it
			// works whichever value changed last.
			if (i > (_maxHealth.Value - 1)){
				_healthIcons[i].SetState(true, true);
				_trayHealthIcons[i].SetState(true, true);
			}
			else if (i < newValue){
				_healthIcons[i].SetState(true, false);
				_trayHealthIcons[i].SetState(true, false);
			}
			else{
				_healthIcons[i].SetState(false, false);
				_trayHealthIcons[i].SetState(false, false);
			}
		}

	}

	/// <summary>
	/// Rebuilds both icon rows only when max health grows past the current icon count. When max
	/// health shrinks, the icons are kept and the extra ones get the (true, true) state in the
	/// repaint below.
	/// </summary>
	private void OnMaxHealthValueChanged(int oldValue, int newValue)
	{
		if (newValue > _healthIcons.Count){ // in case we need to spawn more; will never delete
			// this is meant to fix an issue where items reset maxhp without resetting hp
			// then these two values would be out of sync on erroneous max hp
			// just brute force destroy all icons
			List<HealthIcon> healthIconsToDestroy = _healthIcons.ToList();

			// The copy made with ToList lets the live list be emptied first, so it never holds
			// references to destroyed icons.
			_healthIcons.Clear();
			foreach (HealthIcon healthIcon in healthIconsToDestroy)
			{
				Destroy(healthIcon.gameObject);
			}

			// and do it on the tray ones, too
			List<HealthIcon> trayHealthIconsToDestroy = _trayHealthIcons.ToList();

			_trayHealthIcons.Clear();
			foreach (HealthIcon healthIcon in trayHealthIconsToDestroy)
			{
				Destroy(healthIcon.gameObject);
			}

			// and respawn all of them again
			// monitor icons
			for (int i = 0; i < newValue; i++)
			{
				// spawn a new health icon if needed
				HealthIcon healthIcon = Instantiate(_healthIconPrefab, _healthIconsParent);
				_healthIcons.Add(healthIcon);
			}


			// tray icons
			for (var j = 0; j < newValue; j++)
			{
				HealthIcon healthIcon = Instantiate(_healthIconPrefab, _trayHeealthIconsParent);
				_trayHealthIcons.Add(healthIcon);
			}

		}

		// Same three-way rule as OnHealthValueChanged, but it compares with the networked current
		// health, because this callback's newValue is the maximum.
		for (int i = 0; i < _healthIcons.Count; i++)
		{
			if (i > (_maxHealth.Value - 1)){
				_healthIcons[i].SetState(true, true);
				_trayHealthIcons[i].SetState(true, true);
			}
			else if (i < _currentHealth.Value){
				_healthIcons[i].SetState(true, false);
				_trayHealthIcons[i].SetState(true, false);
			}
			else{
				_healthIcons[i].SetState(false, false);
				_trayHealthIcons[i].SetState(false, false);
			}
		}

	}

	/// <summary>
	/// Adds to the monitor row only. The paint loops index the tray row with the same indices, so
	/// the tray row must already be at least as long.
	/// </summary>
	public void AssignHealthIcon(HealthIcon healthIcon)
	{
		_healthIcons.Add(healthIcon);
	}

	#region Dead
	/// <summary>
	/// Only the owner writes. A new death animation index is rolled on every call, including when
	/// isDead is false, and the integer overload of Random.Range excludes DeathAnimationCount.
	/// </summary>
	public void SetIsDead(bool isDead)
	{
		if (IsOwner){
			_deathAnim.Value = UnityEngine.Random.Range(0, DeathAnimationCount);
			_isDead.Value = isDead;
		}
	}

	private void OnDeathAnimValueChanged(int previousValue, int newValue)
	{
		// The integer index goes to the animator as a float parameter.
		_characterAnimator.SetFloat("Death_Anim_Select", newValue);

	}
	/// <summary>
	/// Runs on every peer. Only the host announces deaths, and only on a false-to-true change in
	/// multiplayer, but it re-evaluates the match state on any change of this value.
	/// </summary>
	private void OnIsDeadValueChanged(bool previousValue, bool newValue)
	{
		_characterAnimator.SetBool("Dead", newValue);

		if (IsHost)
		{
			if (!previousValue && newValue && RoundManager.IsMultiplayer && NetworkNotificationArea.HasInstance && AssociatedRoundParticipant.AssociatedPlayer != null)
			{
				NetworkNotificationArea.Instance.ShowMessageAsHost("LobbyUI_Status_PlayerDied", AssociatedRoundParticipant.AssociatedPlayer.PlayerName);
			}
			RoundManager.Instance.EvaluateMatchStateBasedOnUnitDeathsAsHost();
		}

		if (previousValue != newValue)
		{
			// The dead vitals material is applied only when the unit becomes dead; this callback
			// restores nothing when the value goes back to false.
			if (newValue && VitalsMonitorRenderer != null && DeadVitalsMaterial != null)
			{
				VitalsMonitorRenderer.material = DeadVitalsMaterial;
			}
		}
	}
	#endregion

	#region Post-Death effects
	private void TestPostDeathRoutine(int amount)
	{
		StartCoroutine(EditMaxHpAndToleranceOfLocalUnit(amount));
	}

	/// <summary>
	/// Shows the health view for half a second, changes the values, then waits half a second more
	/// before returning to the camera that was active at the start.
	/// </summary>
	private IEnumerator EditMaxHpAndToleranceOfLocalUnit(int amount)
	{
		// do camera switch and wait
		CameraManager.CameraType cachedCamera = CameraManager.Instance.CurrentCameraType;

		CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.PlayerHealthView);

		yield return new WaitForSeconds(0.5f);

		// wiggle hp and tolerance, play sound as well

		if (_reduceMaxHPAndToleranceAfterDeathSound != null)
		{
			_reduceMaxHPAndToleranceAfterDeathSound.Play();
		}

		// The values belong to the local participant's unit, not necessarily the unit running this
		// coroutine.
		Unit localUnit = RoundManager.LocalParticipant.AssociatedUnit;

		// The maximum never drops below 1, and the current value is clamped into the new range.
		// Example: max 3, current 3, amount -2 gives max 1 and current 1; amount -5 also gives max
		// 1.
		localUnit._maxHealth.Value = Mathf.Max(1, localUnit._maxHealth.Value + amount);
		var newHealth = Mathf.Clamp(localUnit._currentHealth.Value, 0, localUnit._maxHealth.Value);
		localUnit._currentHealth.Value = newHealth;

		localUnit._maxTolerance.Value = Mathf.Max(1, localUnit._maxTolerance.Value + amount);
		var newTolerance = Mathf.Clamp(localUnit._currentTolerance.Value, 0, localUnit._maxTolerance.Value);
		localUnit._currentTolerance.Value = newTolerance;

		yield return new WaitForSeconds(0.5f);

		// do camera switch back
		CameraManager.Instance.ChangeCameraType(cachedCamera);
	}
	#endregion

	#region Eat
	/// <summary>
	/// Only the owner writes; every peer reacts in OnIsEatingValueChanged.
	/// </summary>
	public void SetEating(bool isEating)
	{
		if (IsOwner){
			_isEating.Value = isEating;
		}
	}

	private void OnIsEatingValueChanged(bool previousValue, bool newValue)
	{
		if (newValue){
			_characterAnimator.SetBool("Eat", true);
			// Each time eating starts, a fresh random IdleOffset between 0 and 1 is sent to the
			// animator.
			_characterAnimator.SetFloat("IdleOffset", UnityEngine.Random.Range(0f, 1f));
		}
		else{
			_characterAnimator.SetBool("Eat", false);
		}
	}

	#endregion
	
	#region Point
	/// <summary>
	/// Only the owner writes the networked flag; the callback drives the hand-point override on
	/// every peer.
	/// </summary>
	public void SetPointing(bool isPointing)
	{
		if (IsOwner)
		{
			_isPointing.Value = isPointing;
		}
	}

	private void OnIsPointingValueChanged(bool previousValue, bool newValue)
	{
		_characterAnimator.SetBool("Overide_HandPoint", newValue);
	}
	#endregion

	#region Animation Generic
	/// <summary>
	/// Local only and not networked; the log falls back to "AI" when no player is attached.
	/// </summary>
	public void SetAnimationFinish(bool hasAnimationFinished)
	{
		HasAnimationFinished = hasAnimationFinished;
		Debug.Log($"[UNIT] {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"} - SetAnimationFinished \"{hasAnimationFinished}\"");
	}
	#endregion

	#region Item Spot Cameras
	/// <summary>
	/// Runs on the owner's machine. If the reference does not resolve to a Unit, nothing happens.
	/// </summary>
	[Rpc(SendTo.Owner)] // run on the owner of this unit
	private void SetEnemyViewTargetForUnitOwnerRpc(NetworkBehaviourReference unitReference, bool shouldLookAtTray)
	{
		// try get unit from network behavior ref
		if (unitReference.TryGet(out Unit unit))
		{
			CameraManager.Instance.SetEnemyViewTarget(unit, shouldLookAtTray);
		}

	}
	#endregion

	#region Camera Manager
	/// <summary>
	/// Every unit receives each mode change and resets all of its own child cameras to priority 0.
	/// At most one of them is then raised to 1, depending on whether this unit is the active
	/// participant, that participant's target, or the local participant.
	/// </summary>
	private void OnCameraModeChanged(CameraManager.CameraType cameraTypeChangedFrom, CameraManager.CameraType cameraTypeChangedTo)
	{
		// turn off all child cameras of unit first

		if (_allChildCameras == null) // caching
		{
			// Includes inactive children. The lookup is done once and cached for all later mode
			// changes.
			_allChildCameras = GetComponentsInChildren<CinemachineCamera>(true);
		}
		
		foreach (var cinemachineCamera in _allChildCameras)
		{
			cinemachineCamera.Priority = 0;
		}

		switch (cameraTypeChangedTo)
		{
			case CameraManager.CameraType.TargetCloseUpView:
				if (RoundManager.ActiveParticipant.AssociatedUnit.CurrentUnitTarget == this)
				{
					CloseUpCamera.Priority = 1;
				}
				break;

			case CameraManager.CameraType.TargetMediumView:
				if (RoundManager.ActiveParticipant.AssociatedUnit.CurrentUnitTarget == this)
				{
					MediumUpCamera.Priority = 1;
				}
				break;

			case CameraManager.CameraType.SelfCloseUpView:
				if (RoundManager.ActiveParticipant.AssociatedUnit == this)
				{
					CloseUpCamera.Priority = 1;
				}
				break;

			case CameraManager.CameraType.SelfMediumView:
				if (RoundManager.ActiveParticipant.AssociatedUnit == this)
				{
					MediumUpCamera.Priority = 1;
				}
				break;

			case CameraManager.CameraType.ItemView:
				if (AssociatedRoundParticipant.IsLocalParticipant){
					ItemViewCamera.Priority = 1;
				}
				break;
			
			case CameraManager.CameraType.SelfPillTrackerView:
				if (AssociatedRoundParticipant.IsLocalParticipant) // can't see own tracker unless UI is on this unit which is only possible for local participant
				{
					// A negative x scale means the patient is mirrored, so the composer offset is
					// pushed to -1 on z for this view.
					if (PatientTransform.localScale.x < 0)
					{
						PillTrackerViewCamera.GetComponent<CinemachinePositionComposer>().TargetOffset.z = -1f;
					}
					PillTrackerViewCamera.Priority = 1;
				}
				break;
			case CameraManager.CameraType.TargetPillTrackerView:
				// The target tracker camera is raised only while PillQuestCompleteRoutine is
				// running on this unit.
				if (PillQuestIsUpdating)
				{
					if (PatientTransform.localScale.x < 0)
					{
						TargetPillTrackerViewCamera.GetComponent<CinemachinePositionComposer>().TargetOffset.z = -1f;
					}
					TargetPillTrackerViewCamera.Priority = 1;
				}
				break;
		}
	}
	#endregion

	#region Pill Quest
	/// <summary>
	/// Needs at least three entries and sends only the first three, as GUID strings in
	/// FixedString64Bytes.
	/// </summary>
	public void AssignCurrentPillQuest(List<PillData> currentPillQuest)
	{
		SetPillQuestRPC(currentPillQuest[0].GUID, currentPillQuest[1].GUID, currentPillQuest[2].GUID);
	}
	
	[Rpc(SendTo.Everyone)]
	private void SetPillQuestRPC(FixedString64Bytes pill1, FixedString64Bytes pill2, FixedString64Bytes pill3)
	{
		// Runs on every peer, including the sender, and rebuilds the quest list by GUID.
		// FirstOrDefault puts null in the list for a GUID that matches no pill.
		_pillsToTakeForPillQuest.Clear();
		_pillsToTakeForPillQuest.Add(PillData.AllPillDatas.FirstOrDefault(p => p.GUID == pill1.ToString()));
		_pillsToTakeForPillQuest.Add(PillData.AllPillDatas.FirstOrDefault(p => p.GUID == pill2.ToString()));
		_pillsToTakeForPillQuest.Add(PillData.AllPillDatas.FirstOrDefault(p => p.GUID == pill3.ToString()));

		List<PillQuestUIObject> pillQuestUIObjectsToDestroy = _pillQuestUIObjects.ToList();
		_pillQuestUIObjects.Clear();
		foreach (PillQuestUIObject pillQuestUIObject in pillQuestUIObjectsToDestroy)
		{
			Destroy(pillQuestUIObject.gameObject);
		}

		foreach (MeshRenderer pilltrackerLight in _pilltrackerLights)
		{
			// Renderer.materials returns a copy of the array, so slot 1 is changed in the copy and
			// the whole array is written back.
			Material[] materials = pilltrackerLight.materials;
			materials[1] = _pillTrackerLightDeactiveMaterial;
			pilltrackerLight.materials = materials;
		}

		// UI objects are created in quest order, so UI index i matches quest index i and tracker
		// light i, which SetPillQuestIndexCompleteRPC relies on.
		for (int i = 0; i < _pillsToTakeForPillQuest.Count; i++)
		{
			PillQuestUIObject pillQuestUIObject = Instantiate(_pillQuestUIObjectPrefab, _pillQuestTransform);
			pillQuestUIObject.SetUp(_pillsToTakeForPillQuest[i]);
			_pillQuestUIObjects.Add(pillQuestUIObject);
		}
		
		PillManager.Instance.SetPillQuestOverlays(this, false);
		
		Debug.Log("[UNIT] - " + (AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI") + " - Pill Quest setup: " + string.Join(", ", _pillsToTakeForPillQuest.Select(p => p.name)));
	}

	/// <summary>
	/// The quest is consumed from the end of the list. For a list [A, B, C], C must be taken first
	/// (index 2), then B (index 1), then A (index 0). Any other pill leaves the list unchanged. The
	/// list shrinks only on the peer that calls this method; the RPCs update visuals everywhere.
	/// </summary>
	public void EvaluatePillQuestAndRestartIfNeeded(PillData currentPillTaken)
	{
		if (!MatchSettings.IsUnlockedAndIsInMatch(UnlockData.PillTracker, RoundManager.IsMultiplayer))
		{
			return;
		}

		if (_pillsToTakeForPillQuest.Count <= 0 || _pillsToTakeForPillQuest == null)
		{
			return;
		}

		int indexOfNextPill = _pillsToTakeForPillQuest.Count - 1;
		if (_pillsToTakeForPillQuest[indexOfNextPill] == currentPillTaken)
		{
			SetPillQuestIndexCompleteRPC(indexOfNextPill);
			
			_pillsToTakeForPillQuest.RemoveAt(indexOfNextPill);

			if (_pillsToTakeForPillQuest.Count <= 0)
			{
				if (AssociatedRoundParticipant.IsLocalParticipant)
				{
					PlayerRunStats.PillQuestsCompleted++;
				}
				PerformPillQuestCompleteAnimationRPC();
			}
		}
	}

	public bool WouldTakingPillCompleteQuest(PillData pillToEvaluate)
	{
		// Returns false whenever the pill tracker unlock is not active for this match type, so no
		// quest progress is made.
		if (!MatchSettings.IsUnlockedAndIsInMatch(UnlockData.PillTracker, RoundManager.IsMultiplayer))
		{
			return false;
		}

		if (_pillsToTakeForPillQuest.Count <= 0 || _pillsToTakeForPillQuest == null)
		{
			return false;
		}

		int indexOfNextPill = _pillsToTakeForPillQuest.Count - 1;
		// True only when a single pill remains and it is the one being evaluated.
		return _pillsToTakeForPillQuest[indexOfNextPill] == pillToEvaluate && _pillsToTakeForPillQuest.Count == 1;
	}

	[Rpc(SendTo.Everyone)]
	private void PerformPillQuestCompleteAnimationRPC()
	{
		// Every peer runs its own copy of the completion routine.
		StartCoroutine(PillQuestCompleteRoutine());
	}

	/// <summary>
	/// On the owner, this waits one second, applies UpdateHealth(1, true, true) and waits until
	/// HealthIsUpdating clears; other peers skip that wait. The reset icons, sound and completion
	/// call follow. PillQuestIsUpdating stays true for the whole sequence, which keeps the target
	/// tracker camera eligible.
	/// </summary>
	private IEnumerator PillQuestCompleteRoutine()
	{
		PillQuestIsUpdating = true;

		PillManager.Instance.SetPillQuestOverlays(this, true);

		if (AssociatedRoundParticipant.IsLocalParticipant)
		{
			CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.SelfPillTrackerView);
		}
		else
		{
			CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.TargetPillTrackerView);
		}

		yield return new WaitForSeconds(1f);
		
		if(IsOwner){
			UpdateHealth(1, true, true);
			while (HealthIsUpdating)
			{
				yield return null;
			}
		}
		
		PillManager.Instance.SetResetPillQuestIcons();
		
		yield return new WaitForSeconds(0.5f);

		_pillQuestResetSound.Play();

		if (IsOwner)
		{
			PillManager.Instance.SetPillQuestCompleteAsClient();
		}

		PillQuestIsUpdating = false;
	}

	[Rpc(SendTo.Everyone)]
	private void SetPillQuestIndexCompleteRPC(int pillIndex)
	{
		// The index comes from EvaluatePillQuestAndRestartIfNeeded and must line up with both the
		// UI object list and the tracker light list.
		_pillQuestUIObjects[pillIndex].UpdateObject();
		
		Material[] materials = _pilltrackerLights[pillIndex].materials;
		materials[1] = _pillTrackerLightActiveMaterial;
		_pilltrackerLights[pillIndex].materials = materials;
		
		_pillQuestCorrectPillSound.Play();
		
		Debug.Log($"[UNIT] - {AssociatedRoundParticipant?.AssociatedPlayer?.PlayerName ?? "AI"} - Pill quest pill {pillIndex} taken successfully");
	}

	/// <summary>
	/// Sprite index 0 is used for an achieved quest and 1 for a failed one; SetResetPillQuestIcon
	/// uses index 2, so the array needs at least three sprites.
	/// </summary>
	public void SetPillQuestOverlay(bool isVisible, bool achievedPillQuest)
	{
		_pillQuestOverlay.enabled = isVisible;
		_pillQuestIcon.enabled = isVisible;
		
		if (achievedPillQuest)
		{
			_pillQuestOverlay.color = _pillQuestOverlayAcheivedColor;
			//quest acheived icon;
			_pillQuestIcon.sprite = _pillQuestIcons[0];
		}
		else
		{
			_pillQuestOverlay.color = _pillQuestOverlayFailedColor;
			//cross icon
			_pillQuestIcon.sprite = _pillQuestIcons[1];
		}
	}

	public void SetResetPillQuestIcon()
	{
		_pillQuestIcon.sprite = _pillQuestIcons[2];
	}

	#endregion

	#region Items
	
	#region Item Camera anims
	public void SetLookingAtItems(bool isLooking)
	{
		SetLookingAtItemsRPC(isLooking);
	}
	
	/// <summary>
	/// Runs on every peer, so the head IK mode and the tray-look animation stay the same on all of
	/// them.
	/// </summary>
	[Rpc(SendTo.Everyone)]
	private void SetLookingAtItemsRPC(bool isLooking)
	{
		if (isLooking)
		{
			IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.DecayToZero); // do not move head to look at player while doctor is idle, look at item tray top instead
		}
		else
		{
			IK.SetHeadIKUpdateMode(UnitIK.EIKUpdateMode.LerpFollowCursor);
		}

		_characterAnimator.SetBool("Item_Tray_look", isLooking);
	}
	#endregion Item Camera anims
	
	/// <summary>
	/// Owner only. Offers start as a copy of the manager's list, with items removed when they lack
	/// required unlocks or fail a random roll. Random.value above chanceToOfferItem removes an
	/// item, so a chance of 0.25 keeps it about a quarter of the time. The eye spider is removed
	/// once chosen, and onlyOfferOnePerTray items leave the pool after being drawn. Items without
	/// lives get -1.
	/// </summary>
	public void SpawnItemChoices(bool resetNumberItemsChosen = true)
	{
		if(IsOwner){
			_itemsHaveBeenChosen.Value = false;
			
			if (resetNumberItemsChosen){
				_numberOfItemsChosen.Value = 0;
				// A full reset also sets the tray screen's number to 2, which
				// OnTrayMaterialIndexChanged shows.
				_trayMaterialIndex.Value = 2;
			}
			
			List<ItemData> availableItems = ItemManager.Instance.AvailableItems.ToList();

			// Iterating the manager's list while removing from the copy avoids changing the
			// collection being enumerated.
			foreach (ItemData availableItem in ItemManager.Instance.AvailableItems)
			{
				if (!availableItem.HasRequiredUnlockDatas())
				{
					availableItems.Remove(availableItem);
				}

				if (availableItems.Contains(availableItem) && UnityEngine.Random.value > availableItem.chanceToOfferItem)
				{
					availableItems.Remove(availableItem);
				}
			}

			if (_hasChosenEyeSpider)
			{
				foreach (ItemData availableItem in ItemManager.Instance.AvailableItems)
				{
					if (availableItem == ItemData.EyeSpider)
					{
						availableItems.Remove(availableItem);
					}
				}
			}

			// Slots are filled only while the inventory has room; a full inventory leaves the tray
			// unfilled and marks items as chosen below.
			if (_itemsInInventory.Count < INVENTORYSLOTCOUNT)
			{
				for (int i = 0; i < ITEMOPTIONSLOTCOUNT; i++)
				{
					var item = availableItems.ChooseRandom();

					if (item.onlyOfferOnePerTray)
					{
						availableItems.Remove(item);
					}
					
					SetItemOptionTraySlot(item, i, (item.hasLives ? item.maxLives : -1));
					SetItemOptionTraySlot(item, i, (item.hasLives ? item.maxLives : -1));
				}
			}
			
			SetTrayOpen(true);
			_rerollItemTrayButton.SetRerollActive(true);

			if (AssociatedRoundParticipant.IsLocalParticipant)
			{
				MusicManager.Instance.StopDrone();
			}
			
			if (_itemsInInventory.Count >= INVENTORYSLOTCOUNT)
			{
				_itemsHaveBeenChosen.Value = true;
				StartCoroutine(CloseTrayAndDestroyItemOptionsAfterDelay()); // prevents client from seeing empty tray in the brief moment between filling the tray and sending the filled tray to client
			}
		}
	}
	
	public void ResetItemChoices()
	{
		if (IsOwner)
		{
			_itemsHaveBeenChosen.Value = false;
		}
	}
	
	/// <summary>
	/// Each option slot is cleared with a null item and 0 lives before the tray is closed.
	/// </summary>
	public void DestroyItemTrayOptions()
	{
		for (int i = 0; i < ITEMOPTIONSLOTCOUNT; i++){
			// A null item clears the slot.
			SetItemOptionTraySlot(null, i, 0);
		}
		SetTrayOpen(false);
	}

	/// <summary>
	/// Writes the networked value directly, with no owner check; SetTrayOpenRemotelyRPC routes the
	/// same write through the owner.
	/// </summary>
	public void SetTrayOpen(bool isOpen)
	{
		_trayOpenState.Value = isOpen;
	}

	[Rpc(SendTo.Owner)]
	private void SetTrayOpenRemotelyRPC(bool open)
	{
		_trayOpenState.Value = open;
	}
	
	
		
	/// <summary>
	/// Only the owner stops looking at the tray. Only a human owner gets the delayed camera switch,
	/// and only on a false-to-true change. The host re-checks whether all players have chosen
	/// whenever the value becomes true.
	/// </summary>
	private void OnItemsHaveBeenChosenChanged(bool oldValue, bool newValue)
	{
		if (IsOwner && newValue)
		{
			SetLookingAtItems(false);
		}

		if (IsOwner && (!AssociatedRoundParticipant.IsAI) && !oldValue && newValue) // whenever a player selects the last item, delay camera after cam from showing chosen items
		{
			StartCoroutine(DelayBeforeCameraSwitchAfterChoosingItems());
		}
			
		if (IsHost)
		{
			if (newValue)
			{
				RoundManager.Instance.EvaluateWhetherAllPlayersHaveChosenItems();
			}
		}
	}


	private IEnumerator DelayBeforeCameraSwitchAfterChoosingItems()
	{
		yield return new WaitForSeconds(1.5f);
		CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.PillDispenserView); // switch back to pill dispenser camera 
	}
	

	/// <summary>
	/// A value of 0 leaves the text empty; any other value shows the localised take label followed
	/// by a colon and the number.
	/// </summary>
	private void OnTrayMaterialIndexChanged(int oldValue, int newValue)
	{
		_trayScreenMaterial.SetFloat("_Number_Display", newValue);

		_trayScreenTextElement.text = newValue == 0
			? string.Empty
			: $"{LocalisationManager.LocaliseKey("Interactables_ItemReroll_Take")}:{newValue}";
	}

	private void OnTrayOpenStateChanged(bool oldValue, bool newValue)
	{
		_trayAnim.SetBool("Open", newValue);
	}
	
	/// <summary>
	/// The tray starts closing at once, but its slots are cleared only after 1.5 seconds.
	/// </summary>
	private IEnumerator CloseTrayAndDestroyItemOptionsAfterDelay()
	{
		SetTrayOpen(false);
		yield return new WaitForSeconds(1.5f);
		DestroyItemTrayOptions();
	}
	
	#endregion Items
	
}
