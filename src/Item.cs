/*
 * Represents one item, first as an option a unit can pick during the item offer and then as an
 * inventory item used on the unit's turn. Cursor callbacks read the round state, whose turn it is
 * and whether anyone is animating or choosing an enemy to pick the feedback, the cursor mode and
 * what a click does: choose, swap or use. A use is handed to the item manager's coroutine, UseItem
 * applies the item's own effect, and OnFinishedUsingItem removes the item once its use feedback
 * ends. SetUpUnit must run before any member that reads the assigned unit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Framework;
using MoreMountains.Feedbacks;
using Sirenix.Utilities;
using SoundManager;
using UnityEngine;
using UtilityModule;
using Object = UnityEngine.Object;

public class Item : MonoBehaviour, ICursorReceiver
{
	[SerializeField] private ItemData _assignedItemData;
	private Unit _assignedUnit;

	/// <summary>
	/// One entry per life slot; SetLives shows the has-life object for entries below the current
	/// lives and the no-life object for the rest.
	/// </summary>
	[SerializeField] private List<ItemLifeObjects> _itemLifeObjects = new();

	[Serializable]
	private struct ItemLifeObjects
	{
		public GameObject hasLifeObject;
		public GameObject noLifeObject;

		/// <summary>
		/// Either object may be unassigned; when both are assigned, exactly one of the pair is
		/// active.
		/// </summary>
		public void SetActiveLifeObject(bool hasLife)
		{
			if (hasLifeObject != null)
				hasLifeObject.SetActive(hasLife);
			if (noLifeObject != null)
				noLifeObject.SetActive(!hasLife);
		}
	}

	[SerializeField] private MMF_Player _mouseEnterFeedback;
	[SerializeField] private MMF_Player _mouseExitFeedback;
	
	[SerializeField] private Transform _itemMeshParent;
	[SerializeField] private MMF_Player _useFeedback;
	
	private Pill _assignedPill;
	[SerializeField] private Transform _itemOrPillSpawnPosition;
	[SerializeField] private SoundManager.EffectSoundBank _chooseItemSound;

	/// <summary>
	/// Holds the removal coroutine started by OnFinishedUsingItem.
	/// </summary>
	private IEnumerator _removeSelfRoutine;
	
	[SerializeField] private SoundManager.EffectSoundBank _loseLifeSound;
	[SerializeField] private SoundManager.EffectSoundBank _destroyedSound;
	
	public ItemData AssignedItemData => _assignedItemData;
	public Unit AssignedUnit => _assignedUnit;
	public Transform ItemMeshParent => _itemMeshParent;
	/// <summary>
	/// Set when a click hands this item to the item manager; while true, every cursor callback with
	/// a body returns early and both cursor queries return Point.
	/// </summary>
	public bool BeingUsed { get; private set; }
	public MMF_Player UseFeedback => _useFeedback;
	public Pill AssignedPill => _assignedPill;
	public Transform ItemOrPillSpawnPosition => _itemOrPillSpawnPosition;

	public SoundManager.EffectSoundBank ChooseItemSound => _chooseItemSound;
	/// <summary>
	/// Position among the offered options, set by SetUpUnit.
	/// </summary>
	public int ItemIndex { get; private set; }
	
	public int ItemLives { get; private set; }

	public bool ItemCanBeUsed
	{
		get
		{
			// Copying needs at least one item held by the other units whose data allows copying;
			// with none, the item reports that it can't be used.
			if (_assignedItemData == ItemData.CopyCat)
			{
				// If there are no items from other players that have canBeCopied set to true, return false.
				List<Item> allOtherPlayersItems = UnitManager.Instance.GetUnitsExcluding(_assignedUnit, true).SelectMany(u => u.ItemsInInventory).ToList();
				allOtherPlayersItems.RemoveAll(i => !i.AssignedItemData.canBeCopied);
				if (allOtherPlayersItems.Count == 0)
				{
					return false;
				}
			}
			
			// The same test for swapping, counting only items whose data allows swapping.
			if (_assignedItemData == ItemData.SwapItems)
			{
				List<Item> allOtherPlayersItems = UnitManager.Instance.GetUnitsExcluding(_assignedUnit, true).SelectMany(u => u.ItemsInInventory).ToList();
				allOtherPlayersItems.RemoveAll(i => !i.AssignedItemData.canBeSwapped);
				if (allOtherPlayersItems.Count == 0)
				{
					return false;
				}
			}
			
			// Each required item data must match some other item in this unit's inventory, and
			// this item itself never counts. One matching item satisfies every entry of its kind,
			// so a list of [A, A] passes with a single other A held.
			if (_assignedItemData.itemsNeededForUse != null && _assignedItemData.itemsNeededForUse.Count > 0)
			{
				foreach (ItemData neededItemData in _assignedItemData.itemsNeededForUse)
				{
					bool hasNeededItem = false;
					foreach (Item item in _assignedUnit.ItemsInInventory)
					{
						if (item == this)
						{
							continue;
						}

						if (item.AssignedItemData == neededItemData)
						{
							hasNeededItem = true;
							break;
						}
					}

					if (!hasNeededItem)
					{
						return false;
					}
				}
			}
			return true;
		}
	}

	private void Awake()
	{
		// Subscribing here and unsubscribing in OnDestroy keeps the static event from calling into
		// a destroyed item.
		I2.Loc.LocalizationManager.OnLocalizeEvent += OnLocalise;
	}

	private void OnDestroy()
	{
		I2.Loc.LocalizationManager.OnLocalizeEvent -= OnLocalise;
	}

	private void OnLocalise()
	{
		// Reads only the serialized item data, so it refreshes the popup text on a language change
		// even before SetUpUnit.
		GetComponent<UIPopUp>().AssignStrings(_assignedItemData.itemNameKey.Localise(),
			_assignedItemData.descriptionKey.Localise());
	}
	
	/// <summary>
	/// Binds the item to its unit and option index and fills the popup in the current language.
	/// </summary>
	public void SetUpUnit(Unit assignedUnit, int indexInOptions)
	{
		_assignedUnit = assignedUnit;
		ItemIndex = indexInOptions;
		GetComponent<UIPopUp>().AssignStrings(_assignedItemData.itemNameKey.Localise(), _assignedItemData.descriptionKey.Localise());
	}

	public void ChooseItem()
	{
		_assignedUnit.AddItemFromOptionTray(this);
		if (_assignedItemData == ItemData.EyeSpider)
		{
			// Remove choice to be able to swap as this character.
			_assignedUnit.SetHasChosenEyeSpider();
		}
	}

	public void UseItem()
	{
		// Each branch applies one item's effect. Several return early, while PrescribedPill and
		// Skip on a non-host unit reach the end with nothing more to do.
		if (AssignedItemData == ItemData.Skip)
		{
			// Only the host advances the turn; elsewhere Skip does nothing here.
			if (_assignedUnit.IsHost)
			{
				RoundManager.Instance.StartNextTurnAsHost();
				return;
			}
		}
		else if (AssignedItemData == ItemData.Vaccine)
		{
			AssignedUnit.SetVaccine();
			return;
		}
		else if (AssignedItemData == ItemData.HealVaccine)
		{
			AssignedUnit.SetHealVaccine();
			return;
		}
		else if (AssignedItemData == ItemData.Hammer)
		{
			// Hammer starts its removal coroutine first, then hides the assigned pill's mesh on
			// this machine only.
			OnFinishedUsingItem();
			_assignedPill.HidePillMeshLocally();
			return;
		}
		else if (AssignedItemData == ItemData.DrugTest)
		{
			// The drug test changes the pill's material only in the choose-or-use state and on the
			// local participant's turn.
			if (RoundManager.Instance.CurrentRoundState ==
					  RoundManager.RoundStates.ChoosingPillOrUsingItem &&
				  RoundManager.IsLocalParticipantsTurn)
			{
				_assignedPill.ChangeMaterial();
			}
			return;
		}
		else if (AssignedItemData == ItemData.ForceFeed)
		{
			OnFinishedUsingItem();
			return;
		}
		else if (AssignedItemData == ItemData.PrescribedPill)
		{
			if (AssignedUnit.IsOwner)
			{
				// Only the owning unit spawns a pill: the last entry of its current pill quest, at
				// this item's spawn point. With three entries it takes index 2.
				int pillQuestIndex = AssignedUnit.CurrentPillQuest.Count - 1;
				PillManager.Instance.SpawnPrescribedPill(AssignedUnit.CurrentPillQuest[pillQuestIndex], _itemOrPillSpawnPosition);
			}
		}
	}
	
	public void OnFinishedUsingItem()
	{
		// The routine is stored in _removeSelfRoutine through the Assign helper before it is
		// started.
		this.Assign(ref _removeSelfRoutine, WaitUntilCurrentItemIsFinishedAnimatingBeforeRemoving());
		StartCoroutine(_removeSelfRoutine);
	}

	private IEnumerator WaitUntilCurrentItemIsFinishedAnimatingBeforeRemoving()
	{
		// Polls once per frame until the use feedback, if any, stops, so the item stays present
		// while it animates.
		while (UseFeedback != null && UseFeedback.IsPlaying)
		{
			yield return null;
		}
		// Only the owner clears the unit's current item and removes this item from the inventory;
		// other instances just finish waiting.
		if (_assignedUnit.IsOwner)
		{
			_assignedUnit.SetCurrentlyUsingItem(null);
			_assignedUnit.TryRemoveSpecificItemFromInventory(this);
		}
	}

	public void EndAnimation()
	{
		RoundManager.Instance.SetAnimationPlaying(false);
	}

	public void AssignPill(Pill pill)
	{
		_assignedPill = pill;
	}

	public void StartEatAnimation()
	{
		_assignedUnit.SetEating(true);
	}

	public void EndEatAnimation()
	{
		_assignedUnit.SetEating(false);
	}

	public void SetLives(int livesToSet)
	{
		// Sounds play only when lives drop: the lose-life sound on every drop, plus the destroyed
		// sound when the new value is zero or below. Raising or keeping lives is silent.
		if (livesToSet < ItemLives)
		{
			if (_loseLifeSound != null)
				_loseLifeSound.Play();
			
			// Destroyed
			if (livesToSet <= 0 && _destroyedSound != null)
			{
				_destroyedSound.Play();
			}
		}
		
		ItemLives = livesToSet;
		// With three entries and 2 lives, entries 0 and 1 show has-life and entry 2 shows no-life;
		// zero or negative lives show no-life on all.
		for (int i = 0; i < _itemLifeObjects.Count; i++)
		{
			_itemLifeObjects[i].SetActiveLifeObject(i < ItemLives);
		}
	}

	#region ICursorReceiver

	void ICursorReceiver.OnCursorEntered(Vector3 cursorPosition)
	{
		if (BeingUsed)
			return;

		// Another unit's item reacts to hover only on the local participant's turn while the
		// active unit is choosing an item to copy or swap.
		if (_assignedUnit.AssociatedRoundParticipant.IsLocalParticipant == false)
		{
			if ((RoundManager.IsLocalParticipantsTurn && (RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingForCopyItem || RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingSwapItem)) == false)
				return;
		}

		// Feedback plays on the local turn or during the item offer, but never while an animation
		// plays or anyone is choosing an enemy.
		if (RoundManager.IsLocalParticipantsTurn
			|| RoundManager.Instance.CurrentRoundState == RoundManager.RoundStates.OfferItems)
		{
			if (!RoundManager.Instance.AnimationPlaying && !UnitManager.Instance.AnyoneIsChoosingEnemy())
				_mouseEnterFeedback.PlayFeedbacks();
		}
	}

	void ICursorReceiver.OnCursorHovered(Vector3 cursorPosition)
	{
	}

	void ICursorReceiver.OnCursorExited()
	{
		if (BeingUsed)
			return;

		// For another unit's item, exit feedback plays only while the local active unit is
		// choosing an item to copy or swap, as the enter feedback does.
		if (_assignedUnit.AssociatedRoundParticipant.IsLocalParticipant == false)
		{
			if ((RoundManager.HasInstance && RoundManager.IsLocalParticipantsTurn && (RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingForCopyItem || RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingSwapItem)) == false)
				return;
		}
		
		// Don't play if it's another player's turn.
		if (RoundManager.HasInstance)
		{
			if (RoundManager.IsLocalParticipantsTurn || RoundManager.Instance.CurrentRoundState == RoundManager.RoundStates.OfferItems)
			{
				// Exit feedback also needs an assigned exit player, checked with SafeIsUnityNull,
				// and the whole branch is skipped when no round manager exists.
				if (RoundManager.Instance.AnimationPlaying == false
				    && UnitManager.Instance.AnyoneIsChoosingEnemy() == false
				    && !_mouseExitFeedback.SafeIsUnityNull())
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

	void ICursorReceiver.OnCursorClickUp(Vector3 cursorPosition)
	{
		if (BeingUsed)
			return;
		
		// An animation is playing or we are choosing a unit, return.
		if (RoundManager.Instance.AnimationPlaying ||
		    UnitManager.Instance.AnyoneIsChoosingEnemy())
			return;

		// During the offer, a click on an option not yet in the inventory adds it for the local
		// participant and plays the choose sound at the item.
		if (RoundManager.Instance.CurrentRoundState ==
		    RoundManager.RoundStates.OfferItems)
		{
			if (!_assignedUnit.ItemsInInventory.Contains(this) && _assignedUnit.AssociatedRoundParticipant.IsLocalParticipant)
			{
				ChooseItem();
				_chooseItemSound.Play(transform.position);
			}
		}
		
		// A separate if rather than else-if, so the round state is read again after the offer
		// branch.
		if (RoundManager.Instance.CurrentRoundState ==
		         RoundManager.RoundStates.ChoosingPillOrUsingItem)
		{
			if (RoundManager.IsLocalParticipantsTurn)
			{
				// The other player is using an item that needs another players item to be used, and I click on this item as other player.
				if (RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingSwapItem && 
				    _assignedItemData != ItemData.SwapItems &&
				    _assignedItemData != ItemData.EyeSpider &&
				    !_assignedUnit.AssociatedRoundParticipant.IsLocalParticipant)
				{
					// Passes this item to the active unit's SwapWithItem and stops; SwapItems and
					// EyeSpider can't be picked as the item to swap with.
					RoundManager.ActiveParticipant.AssociatedUnit.SwapWithItem(this);
					return;
				}

				// A local item is used only when the active unit isn't already using one and
				// ItemCanBeUsed allows it; BeingUsed then blocks further clicks and hover
				// reactions.
				if (_assignedUnit.AssociatedRoundParticipant.IsLocalParticipant && RoundManager.ActiveParticipant.AssociatedUnit.CurrentlyUsingItem == null && ItemCanBeUsed)
				{
					// Started on the item manager, the coroutine's lifetime is tied to that
					// object, not to this item.
					ItemManager.Instance.StartCoroutine(ItemManager.Instance.UseItem(this));
					BeingUsed = true;
					_chooseItemSound.Play(transform.position);
				}
			}
		}
	}

	CursorController.ECursorTextureMode ICursorReceiver.GetCursorTextureModeOnHover()
	{
		// Mirrors the click-up rules: Hover where a click would choose, swap or use the item,
		// HoverCantUse where a local item fails ItemCanBeUsed, and Point otherwise.
		if (BeingUsed)
			return CursorController.ECursorTextureMode.Point;
		
		// An animation is playing or we are choosing a unit, return.
		if (!RoundManager.Instance.AnimationPlaying &&
		    !UnitManager.Instance.AnyoneIsChoosingEnemy())
		{
			if (RoundManager.Instance.CurrentRoundState ==
			    RoundManager.RoundStates.OfferItems)
			{
				if (!_assignedUnit.ItemsInInventory.Contains(this) && _assignedUnit.AssociatedRoundParticipant.IsLocalParticipant)
				{
					return CursorController.ECursorTextureMode.Hover;
				}
			}
			else if (RoundManager.Instance.CurrentRoundState ==
			         RoundManager.RoundStates.ChoosingPillOrUsingItem)
			{
				if (RoundManager.IsLocalParticipantsTurn)
				{
					if (RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingSwapItem && 
					    _assignedItemData != ItemData.SwapItems &&
					    _assignedItemData != ItemData.EyeSpider &&
					    !_assignedUnit.AssociatedRoundParticipant.IsLocalParticipant)
					{
						return CursorController.ECursorTextureMode.Hover;
					}
					
					if (_assignedUnit.AssociatedRoundParticipant.IsLocalParticipant && RoundManager.ActiveParticipant.AssociatedUnit.CurrentlyUsingItem == null)
					{
						if (ItemCanBeUsed)
							return CursorController.ECursorTextureMode.Hover;
						else
							return CursorController.ECursorTextureMode.HoverCantUse;
					}
				}
			}
		}

		return CursorController.ECursorTextureMode.Point;
	}
	
	CursorController.ECursorTextureMode ICursorReceiver.GetCursorTextureModeOnHold()
	{
		// Same rules as the hover query, with Grab in place of Hover; an unusable local item still
		// shows HoverCantUse.
		if (BeingUsed)
			return CursorController.ECursorTextureMode.Point;
		
		// An animation is playing or we are choosing a unit, return.
		if (!RoundManager.Instance.AnimationPlaying &&
		    !UnitManager.Instance.AnyoneIsChoosingEnemy())
		{
			if (RoundManager.Instance.CurrentRoundState ==
			    RoundManager.RoundStates.OfferItems)
			{
				if (!_assignedUnit.ItemsInInventory.Contains(this) && _assignedUnit.AssociatedRoundParticipant.IsLocalParticipant)
				{
					return CursorController.ECursorTextureMode.Grab;
				}
			}
			else if (RoundManager.Instance.CurrentRoundState ==
			         RoundManager.RoundStates.ChoosingPillOrUsingItem)
			{
				if (RoundManager.IsLocalParticipantsTurn)
				{
					if (RoundManager.ActiveParticipant.AssociatedUnit.IsChoosingSwapItem && 
					    _assignedItemData != ItemData.SwapItems &&
					    _assignedItemData != ItemData.EyeSpider &&
					    !_assignedUnit.AssociatedRoundParticipant.IsLocalParticipant)
					{
						return CursorController.ECursorTextureMode.Grab;
					}
					
					if (_assignedUnit.AssociatedRoundParticipant.IsLocalParticipant && RoundManager.ActiveParticipant.AssociatedUnit.CurrentlyUsingItem == null)
					{
						if (ItemCanBeUsed)
							return CursorController.ECursorTextureMode.Grab;
						else
							return CursorController.ECursorTextureMode.HoverCantUse;
					}
				}
			}
		}

		return CursorController.ECursorTextureMode.Point;
	}

	#endregion
}
