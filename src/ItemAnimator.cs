/*
 * Exposes item animation hooks that forward to the parent item, its pill, its unit and the
 * post-processing manager. UseItem applies the item's effect and, for a drug test seen by its
 * local owner, shows the result by whether the pill kills. Vein effects appear only for the local
 * participant, and the mouth clamp keeps its own copy of a pill mesh until it is destroyed.
 */
using Framework;
using MoreMountains.Feedbacks;
using SoundManager;
using UnityEngine;

public class ItemAnimator : MonoBehaviour
{
	private Item _assignedItem;
	[SerializeField] private MMF_Player _secondaryFeedback;
	[SerializeField] private bool _isDrugTest;
	[SerializeField, ExposeIf("_isDrugTest")] private Material _negativeMaterial;
	[SerializeField, ExposeIf("_isDrugTest")] private Material _positiveMaterial;
	[SerializeField, ExposeIf("_isDrugTest")] private MeshRenderer _drugTestRenderer;

	[SerializeField] private bool _isMouthPlayerClamp;

	[SerializeField, ExposeIf("_isMouthPlayerClamp")] private Transform _mouthClampPillPosition;
	
	private Renderer _mouthClampPillRenderer;

	private void Start()
	{
		// The parent item is looked up in Start, so hooks called before Start find no item.
		_assignedItem = GetComponentInParent<Item>();
	}
	
	public void UseItem()
	{
		_assignedItem.UseItem();

		if (_isDrugTest && _assignedItem.AssignedUnit.AssociatedRoundParticipant.IsLocalParticipant)
		{
			Material[] materials = _drugTestRenderer.materials;
			if (_assignedItem.AssignedPill.IsKillerPill)
			{
				// Material slot 2 holds the result: the negative material for a killer pill, the
				// positive one otherwise.
				materials[2] = _negativeMaterial;
			}
			else
			{
				materials[2] = _positiveMaterial;
			}
			// Renderer.materials returns a copy, so the edited array must be assigned back to take
			// effect.
			_drugTestRenderer.materials = materials;
		}
	}
	
	public void PlaySecondaryFeedback()
	{
		_secondaryFeedback.PlayFeedbacks();
	}

	public void PlaySound(SoundManager.EffectSoundBank sound)
	{
		sound.Play(transform.position);
	}
	
	public void ShowPill()
	{
		_assignedItem.AssignedPill.ShowPillMeshLocally();
	}

	public void HidePill()
	{
		_assignedItem.AssignedPill.HidePillMeshLocally();
	}
	
	public void ShowPurpleVeins()
	{
		if (_assignedItem.AssignedUnit.AssociatedRoundParticipant.IsLocalParticipant)
		{
			PostProcessingManager.Instance.IncreasePurpleVeins();
		}
	}

	public void ShowGreenVeins()
	{
		if (_assignedItem.AssignedUnit.AssociatedRoundParticipant.IsLocalParticipant)
		{
			PostProcessingManager.Instance.IncreaseGreenVeins();
		}
	}
	
	public void ShowEyeRemoveEffect()
	{
		PostProcessingManager.Instance.EyeRemoveEffect();
	}
	
	public void StartBlackOut()
	{
		PostProcessingManager.Instance.StartBlackOutOn();
	}

	public void StopBlackOut()
	{
		PostProcessingManager.Instance.StopBlackOutOff();
	}
	
	public void SetAnimationFinish()
	{
		Unit unit = GetComponentInParent<Unit>();
		if (unit == null)
		{
			// Without a parent unit, falls back to the local participant's unit; nothing happens
			// when that is null too.
			unit = RoundManager.LocalParticipant.AssociatedUnit;
		}
		if (unit != null)
			unit.SetAnimationFinish(true);
	}

	public void AssignMouthClampPill(MeshRenderer pillRenderer)
	{
		// Spawns a copy of the given renderer under the clamp position and zeroes its local pose
		// so it sits exactly there; DestroyMouthClampPill removes that copy.
		MeshRenderer mouthClampPill = Instantiate(pillRenderer, _mouthClampPillPosition);
		mouthClampPill.transform.localPosition = Vector3.zero;
		mouthClampPill.transform.localRotation = Quaternion.identity;
		_mouthClampPillRenderer = mouthClampPill;
	}

	public void DestroyMouthClampPill()
	{
		Destroy(_mouthClampPillRenderer.gameObject);
	}
}
