/*
 * Runs one passive for a unit as a coroutine. It rolls the passive's chance plus the unit's
 * accumulated bonus, waits out a one-second trigger delay, then applies the passive's effect and
 * waits for any health or tolerance change to finish. UnitPassives drives it, yielding on each
 * call in turn.
 */
using System.Collections;
using Framework;
using UnityEngine;

public class PassiveManager : SingletonBehaviour<PassiveManager>
{
	public IEnumerator UsePassive(PassiveData passiveData, UnitPassives unitPassives)
	{
		// Only the call that raised the animation flag lowers it again, so a passive run inside an
		// ongoing animation leaves the flag to its owner.
		bool wasAlreadyPlayingAnimation = RoundManager.Instance.AnimationPlaying;

		if (!wasAlreadyPlayingAnimation)
		{
			RoundManager.Instance.SetAnimationPlaying(true);
		}

		// Random.value lies in [0, 1], so a combined chance of 1 or more always triggers. One Instant
		// increase adds .1 to the base chance, one swallow increase .05.
		if (Random.value <= passiveData.chanceToTrigger + unitPassives.BasePassiveChance)
		{
			yield return TriggerPassiveRoutine(passiveData);

			if (passiveData == PassiveData.Heal_OnReroll || passiveData == PassiveData.Heal_Instant)
			{
				unitPassives.AssignedUnit.UpdateHealth(1, true);

				while (unitPassives.AssignedUnit.HealthIsUpdating)
				{
					yield return null;
				}
			}
			if (passiveData == PassiveData.GainTolerance_OnPillSwallow)
			{
				unitPassives.AssignedUnit.InfluenceTolerance(1);

				while (unitPassives.AssignedUnit.ToleranceIsUpdating)
				{
					yield return null;
				}
			}
			if (passiveData == PassiveData.IncreasePassiveChance_Instant)
			{
				unitPassives.IncreaseBasePassiveChance(.1f);
			}
			if (passiveData == PassiveData.IncreasePassiveChance_OnPillSwallow)
			{
				unitPassives.IncreaseBasePassiveChance(.05f);
			}
		}

		if (!wasAlreadyPlayingAnimation)
		{
			RoundManager.Instance.SetAnimationPlaying(false);
		}
	}
	
	private IEnumerator TriggerPassiveRoutine(PassiveData passiveData)
	{
		yield return new WaitForSeconds(1f);
	}
}
